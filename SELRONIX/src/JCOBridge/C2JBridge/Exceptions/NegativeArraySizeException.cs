using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown if an application tries to create an array with negative size.
    /// </summary>
    public sealed class NegativeArraySizeException : JVMBridgeException<NegativeArraySizeException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must match the Java
        /// type exactly.
        /// </summary>
        private const string jniClassName = "java.lang.NegativeArraySizeException";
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
        public NegativeArraySizeException():
            base()
        {
        }
        
    }
}
