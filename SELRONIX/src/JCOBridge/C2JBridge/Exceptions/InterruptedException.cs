using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// An exception that is received by a thread when it calls the interrupt() method on the Thread instance that corresponds to it. The internal system code never throws this exception. Application code can throw and catch it though.
    /// </summary>
    public sealed class InterruptedException : JVMBridgeException<InterruptedException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must keep the exact
        /// Java spelling to match.
        /// </summary>
        private const string jniClassName = "java.lang.InterruptedException";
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
        public InterruptedException():
            base()
        {
        }
        
    }
}
