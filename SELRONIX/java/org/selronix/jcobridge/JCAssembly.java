package org.selronix.jcobridge;

/** A .NET assembly held by a bridge. */
public class JCAssembly {
    private final long bridgeRef;
    private final long assemblyRef;

    public JCAssembly(long bridgeRef, long assemblyRef) {
        this.bridgeRef = bridgeRef;
        this.assemblyRef = assemblyRef;
    }

    public long getBridgeReference() {
        return bridgeRef;
    }

    public long getReference() {
        return assemblyRef;
    }
}
