package org.selronix.jcobridge;

/** A .NET type held by a bridge. */
public class JCType {
    private final long bridgeRef;
    private final long typeRef;

    public JCType(long bridgeRef, long typeRef) {
        this.bridgeRef = bridgeRef;
        this.typeRef = typeRef;
    }

    public long getBridgeReference() {
        return bridgeRef;
    }

    public long getReference() {
        return typeRef;
    }

    @Override
    public int hashCode() {
        return hashCodeNative(bridgeRef, typeRef);
    }

    @Override
    public String toString() {
        return toStringNative(bridgeRef, typeRef);
    }

    public static native int hashCodeNative(long bridgeRef, long typeRef);

    public static native String toStringNative(long bridgeRef, long typeRef);

    public static native Object newObject(long bridgeRef, long typeRef, Object[] args);

    public static native Object invoke(long bridgeRef, long typeRef, boolean onType, String methodName, Object[] args);

    public static native Object get(long bridgeRef, long typeRef, boolean onField, boolean onType, String name);

    public static native Object set(long bridgeRef, long typeRef, boolean onField, boolean onType, String name, Object value);

    public static native void release(long bridgeRef, long typeRef);
}
