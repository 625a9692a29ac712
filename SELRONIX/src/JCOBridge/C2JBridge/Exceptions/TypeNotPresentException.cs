using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown when an application tries to access a type using a string representing the type's name, but no definition for the type with the specified name can be found.
    /// </summary>
    public sealed class TypeNotPresentException : JVMBridgeException<TypeNotPresentException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must match the Java
        /// type exactly.
        /// </summary>
        private const string jniClassName = "java.lang.TypeNotPresentException";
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
        public TypeNotPresentException():
            base()
        {
        }
        
    }
}
