package org.selronix.jcobridge;

import java.util.Iterator;
import java.util.NoSuchElementException;

/** Enumerates a .NET IEnumerable; the .NET enumerator is released when it is exhausted. */
public class JCObjectIterator implements Iterator<Object> {
    private final long bridgeRef;
    private final long objectRef;
    private final long iteratorRef;
    private Boolean hasNext;

    public JCObjectIterator(long bridgeRef, long objectRef) {
        this.bridgeRef = bridgeRef;
        this.objectRef = objectRef;
        this.iteratorRef = createIterator(bridgeRef, objectRef);
    }

    /** hasNextNative moves the .NET enumerator, so its result is kept until next(). */
    @Override
    public boolean hasNext() {
        if (hasNext == null) {
            hasNext = hasNextNative(bridgeRef, objectRef, iteratorRef);
            if (!hasNext) {
                release(bridgeRef, objectRef, iteratorRef);
            }
        }
        return hasNext;
    }

    @Override
    public Object next() {
        if (!hasNext()) {
            throw new NoSuchElementException();
        }
        hasNext = null;
        return nextNative(bridgeRef, objectRef, iteratorRef);
    }

    @Override
    public int hashCode() {
        return hashCodeNative(bridgeRef, objectRef, iteratorRef);
    }

    @Override
    public String toString() {
        return toStringNative(bridgeRef, objectRef, iteratorRef);
    }

    public static native int hashCodeNative(long bridgeRef, long objectRef, long iteratorRef);

    public static native String toStringNative(long bridgeRef, long objectRef, long iteratorRef);

    public static native long createIterator(long bridgeRef, long objectRef);

    public static native boolean hasNextNative(long bridgeRef, long objectRef, long iteratorRef);

    public static native Object nextNative(long bridgeRef, long objectRef, long iteratorRef);

    public static native void release(long bridgeRef, long objectRef, long iteratorRef);
}
