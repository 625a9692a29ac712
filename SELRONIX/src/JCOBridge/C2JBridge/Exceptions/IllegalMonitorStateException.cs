using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown by VM to indicate that a thread has attempted to wait on an object's monitor or to notify other threads waiting on an object's monitor without owning the specified monitor.
    /// </summary>
    public sealed class IllegalMonitorStateException : JVMBridgeException<IllegalMonitorStateException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must keep the exact
        /// Java spelling to match.
        /// </summary>
        private const string jniClassName = "java.lang.IllegalMonitorStateException";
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
        public IllegalMonitorStateException():
            base()
        {
        }
        
    }
}
