package org.selronix.jcobridge;

/** Java code given to .NET as a delegate with no return value. */
public abstract class JCVoidDelegate {
    private final String delegateTypeName;
    private final JCType delegateType;

    /** @param delegateTypeName assembly-qualified name of the .NET delegate type */
    public JCVoidDelegate(String delegateTypeName) {
        this.delegateTypeName = delegateTypeName;
        this.delegateType = null;
    }

    public JCVoidDelegate(JCType delegateType) {
        this.delegateTypeName = null;
        this.delegateType = delegateType;
    }

    public String getDelegateTypeName() {
        return delegateTypeName;
    }

    public JCType getDelegateType() {
        return delegateType;
    }

    public abstract void DelegateInvoked(Object... args);
}
