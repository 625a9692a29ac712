using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown to indicate that the conversion of a string to a numeric type failed because the text does not contain a parsable number.
    /// </summary>
    public sealed class NumberFormatException : JVMBridgeException<NumberFormatException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must match the Java
        /// type exactly.
        /// </summary>
        private const string jniClassName = "java.lang.NumberFormatException";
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
        public NumberFormatException():
            base()
        {
        }
        
    }
}
