namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represent the <see cref="IJVMWrapperInternal"/> exposure varibles and methods 
    /// </summary>
    public interface IJVMWrapperLow
    {
        /// <summary>
        /// Release the JNI bridge connection running on the thread
        /// </summary>
        void DetachThread();
    }
}
