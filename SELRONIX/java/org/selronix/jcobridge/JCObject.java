package org.selronix.jcobridge;

import java.util.Iterator;

/** A .NET object held by a bridge. */
public class JCObject implements Iterable<Object> {
    private final long bridgeRef;
    private final long objectRef;

    public JCObject(long bridgeRef, long objectRef) {
        this.bridgeRef = bridgeRef;
        this.objectRef = objectRef;
    }

    public long getBridgeReference() {
        return bridgeRef;
    }

    public long getReference() {
        return objectRef;
    }

    @Override
    public int hashCode() {
        return hashCodeNative(bridgeRef, objectRef);
    }

    @Override
    public boolean equals(Object other) {
        return this == other || other instanceof JCObject && equalsNative(bridgeRef, objectRef, other);
    }

    @Override
    public String toString() {
        return toStringNative(bridgeRef, objectRef);
    }

    @Override
    public Iterator<Object> iterator() {
        return new JCObjectIterator(bridgeRef, objectRef);
    }

    public static native Object cloneNative(long bridgeRef, long objectRef);

    public static native boolean equalsNative(long bridgeRef, long objectRef, Object other);

    public static native int hashCodeNative(long bridgeRef, long objectRef);

    public static native String toStringNative(long bridgeRef, long objectRef);

    public static native Object invoke(long bridgeRef, long objectRef, boolean onType, String methodName, Object[] args);

    public static native Object get(long bridgeRef, long objectRef, boolean onField, boolean onType, String name);

    public static native Object set(long bridgeRef, long objectRef, boolean onField, boolean onType, String name, Object value);

    public static native void registerEventListener(long bridgeRef, long objectRef, String eventName, IJCVoidEventEmit target);

    public static native void registerEventListener(long bridgeRef, long objectRef, String eventName, IJCEventEmit target);

    public static native void unregisterEventListener(long bridgeRef, long objectRef, String eventName, IJCVoidEventEmit target);

    public static native void unregisterEventListener(long bridgeRef, long objectRef, String eventName, IJCEventEmit target);

    public static native void release(long bridgeRef, long objectRef);
}
