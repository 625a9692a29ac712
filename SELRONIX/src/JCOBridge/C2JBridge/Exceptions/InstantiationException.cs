using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown when an application tries to create an instance of a class using the newInstance method in class Class, but the specified class object cannot be instantiated.
    /// </summary>
    public sealed class InstantiationException : JVMBridgeException<InstantiationException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must match the Java
        /// type exactly.
        /// </summary>
        private const string jniClassName = "java.lang.InstantiationException";
        public sealed override string ClassName
        {
            get
            {
                return jniClassName;
            }
        }    

        /// <summary>
        /// Parameterless constructor with no state of its own.
        /// </summary>
        public InstantiationException():
            base()
        {
        }
        
    }
}
