using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown by VM to indicate that a method has been passed an illegal or inappropriate argument.
    /// </summary>
    public sealed class IllegalArgumentException : JVMBridgeException<IllegalArgumentException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must match the Java
        /// type exactly.
        /// </summary>
        private const string jniClassName = "java.lang.IllegalArgumentException";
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
        public IllegalArgumentException():
            base()
        {
        }
        
    }
}
