using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown by VM to indicate that the code has attempted to cast an object to a subclass of which it is not an instance.
    /// </summary>
    public sealed class ClassCastException : JVMBridgeException<ClassCastException>
    {
        /// <summary>
        /// The fully qualified Java name this mirror reports through ClassName. It must match the
        /// Java type exactly.
        /// </summary>
        private const string jniClassName = "java.lang.ClassCastException";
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
        public ClassCastException():
            base()
        {
        }
        
    }
}
