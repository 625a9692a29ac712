package org.selronix.jcobridge;

/** Java code given to .NET as a delegate; the .NET delegate type returns object, the value of DelegateInvoked. */
public abstract class JCDelegate {
    private final String delegateTypeName;
    private final JCType delegateType;

    /** @param delegateTypeName assembly-qualified name of the .NET delegate type */
    public JCDelegate(String delegateTypeName) {
        this.delegateTypeName = delegateTypeName;
        this.delegateType = null;
    }

    public JCDelegate(JCType delegateType) {
        this.delegateTypeName = null;
        this.delegateType = delegateType;
    }

    public String getDelegateTypeName() {
        return delegateTypeName;
    }

    public JCType getDelegateType() {
        return delegateType;
    }

    public abstract Object DelegateInvoked(Object... args);
}
