namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represent the JVM <see cref="IJavaObject"/> internal exposure variables and methods 
    /// </summary>
    public interface IJVMWrapperInternal : IJVMWrapperStatistics
    {
        /// <summary>
        /// If JVM Wrapper was initialized
        /// </summary>        
        bool Initialized { get; }

        /// <summary>
        /// Set the JNI environment of the thread to the passed value
        /// </summary>
        void SetJniEnv(System.IntPtr ptr);

        /// <summary>
        /// Reset the JNI environment of the thread
        /// </summary>
        void ResetJniEnv();

        /// <summary>
        /// Create a new instance of <see cref="IDeclaredJavaObject"/> 
        /// </summary>
        IDeclaredJavaObject DeclaredNew(string className, params object[] args);

        /// <summary>
        /// Marked obsolete with error set to true, so any call to this overload fails to compile;
        /// the generic overload must be used instead.
        /// </summary>
        [System.Obsolete("Use DeclaredNewArray<TArrayType>(params TArrayType[] elements) version", true)]
        IJavaArray DeclaredNewArray(string baseClass, params object[] elements);

        /// <summary>
        /// Create a new instance of <see cref="IJavaArray"/> 
        /// </summary>
        IJavaArray DeclaredNewArray<TArrayType>(params TArrayType[] elements);
    }
}
