using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown when an application attempts to use null in a case where an object is required.
    /// </summary>
    public sealed class NullPointerException : JVMBridgeException<NullPointerException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must match the Java
        /// type.
        /// </summary>
        private const string jniClassName = "java.lang.NullPointerException";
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
        public NullPointerException():
            base()
        {
        }
        
    }
}
