using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown by the security manager to indicate a security violation.
    /// </summary>
    public sealed class SecurityException : JVMBridgeException<SecurityException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must match exactly.
        /// </summary>
        private const string jniClassName = "java.lang.SecurityException";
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
        public SecurityException():
            base()
        {
        }
        
    }
}
