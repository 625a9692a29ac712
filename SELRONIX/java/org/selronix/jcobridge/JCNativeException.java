package org.selronix.jcobridge;

/** A .NET exception raised in a call from Java; the message names the .NET type. */
public class JCNativeException extends JCException {
    private final Object clrException;

    public JCNativeException(Object clrException, String message) {
        super(message);
        this.clrException = clrException;
    }

    /** Used by JNI ThrowNew when .NET raises an exception in a call from Java. */
    public JCNativeException(String message) {
        this(null, message);
    }

    public Object getCLRException() {
        return clrException;
    }
}
