package org.selronix.jcobridge;

/** Base of the exceptions raised by the bridge. */
public class JCException extends RuntimeException {
    public JCException(String message) {
        super(message);
    }
}
