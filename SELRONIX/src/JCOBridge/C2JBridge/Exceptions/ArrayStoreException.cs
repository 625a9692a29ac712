using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown by VM when a program attempts to store an inappropriate element in an array.
    /// </summary>
    public sealed class ArrayStoreException : JVMBridgeException<ArrayStoreException>
    {
        /// <summary>
        /// The fully qualified Java class name this mirror reports through ClassName. It must match
        /// the Java type exactly.
        /// </summary>
        private const string jniClassName = "java.lang.ArrayStoreException";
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
        public ArrayStoreException():
            base()
        {
        }
        
    }
}
