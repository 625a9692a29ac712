namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// The wrapper of a JVM as the bridge hands it out: direct access, management of globals, listeners and graphic containers, and thread detach
    /// </summary>
    public interface IJVMWrapper : IJVMWrapperDirect, IJVMWrapperManagement, IJVMWrapperLow
    {
    }
}
