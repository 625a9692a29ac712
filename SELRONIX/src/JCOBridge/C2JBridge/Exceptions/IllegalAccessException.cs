using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// An IllegalAccessException is thrown when an application tries to reflectively create an instance (other than an array), set or get a field, or invoke a method, but the currently executing method does not have access to the definition of the specified class, field, method or constructor.
    /// </summary>
    public sealed class IllegalAccessException : JVMBridgeException<IllegalAccessException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must keep the exact
        /// Java spelling to match the thrown type.
        /// </summary>
        private const string jniClassName = "java.lang.IllegalAccessException";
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
        public IllegalAccessException():
            base()
        {
        }
        
    }
}
