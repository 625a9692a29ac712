/*
 * Gives the bridge a .NET exception type bound to java.lang.NoSuchFieldException through the name
 * that ClassName returns.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown when a particular field cannot be found.
    /// </summary>
    public sealed class NoSuchFieldException : JVMBridgeException<NoSuchFieldException>
    {
        /// <summary>
        /// Fully qualified Java name with dots, returned unchanged by ClassName for every instance.
        /// </summary>
        private const string jniClassName = "java.lang.NoSuchFieldException";
        public sealed override string ClassName
        {
            get
            {
                return jniClassName;
            }
        }    

        public NoSuchFieldException():
            base()
        {
        }
        
    }
}
