namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represents the statistics methods of <see cref="IJVMWrapperInternal"/> 
    /// </summary>
    public interface IJVMWrapperStatistics
    {
        /// <summary>
        /// Counts of JNI local, global and weak global references, for watching reference use.
        /// </summary>
        long LocalRefCount { get; }
        long GlobalRefCount { get; }
        long WeakGlobalRefCount { get; }
    }
}
