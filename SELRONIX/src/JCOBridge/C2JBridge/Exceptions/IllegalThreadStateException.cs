using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown by selected methods to indicate that the thread is not in an appropriate state for the requested operation. See, for example, the suspend and resume methods in class Thread.
    /// </summary>
    public sealed class IllegalThreadStateException : JVMBridgeException<IllegalThreadStateException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must keep the exact
        /// Java spelling to match.
        /// </summary>
        private const string jniClassName = "java.lang.IllegalThreadStateException";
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
        public IllegalThreadStateException():
            base()
        {
        }
        
    }
}
