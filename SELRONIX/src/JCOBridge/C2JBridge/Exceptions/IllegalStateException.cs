using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Signals that a method has been invoked at an illegal or inappropriate time.  In other words, the Java environment or Java application is not in an appropriate state for the requested operation.
    /// </summary>
    public sealed class IllegalStateException : JVMBridgeException<IllegalStateException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must keep the exact
        /// Java spelling to match.
        /// </summary>
        private const string jniClassName = "java.lang.IllegalStateException";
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
        public IllegalStateException():
            base()
        {
        }
        
    }
}
