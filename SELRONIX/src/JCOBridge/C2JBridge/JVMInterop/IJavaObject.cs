namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represent a standard Java object
    /// </summary>
    public interface IJavaObject : IJavaObjectBase
    {
        /// <summary>
        /// Check we have a null instance for the Java Object
        /// </summary>
        bool IsNull { get; }

        /// <summary>
        /// Invokes the method passed as parameter
        /// </summary>
        object Invoke(string methodName, params object[] args);

        /// <summary>
        /// Invokes the method passed as parameter
        /// </summary>
        TReturn Invoke<TReturn>(string methodName, params object[] args);

        /// <summary>
        /// Get the value of a variable from the remote type
        /// </summary>
        object GetField(string fieldName);

        /// <summary>
        /// Get the value of a variable from the remote type
        /// </summary>
        TReturn GetField<TReturn>(string fieldName);

        /// <summary>
        /// Set the value of a variable from the remote type
        /// </summary>
        void SetField(string fieldName, object val);
    }
}
