using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown when application tries to access an enum constant by name and the enum type contains no constant with the specified name.
    /// </summary>
    public sealed class EnumConstantNotPresentException : JVMBridgeException<EnumConstantNotPresentException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must match the Java
        /// type exactly.
        /// </summary>
        private const string jniClassName = "java.lang.EnumConstantNotPresentException";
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
        public EnumConstantNotPresentException():
            base()
        {
        }
        
    }
}
