/*
 * Gives the bridge a .NET exception type bound to java.lang.UnsupportedOperationException via
 * ClassName, adding nothing beyond that name and a parameterless constructor.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown to indicate that the requested operation is not supported.
    /// </summary>
    public sealed class UnsupportedOperationException : JVMBridgeException<UnsupportedOperationException>
    {
        private const string jniClassName = "java.lang.UnsupportedOperationException";
        /// <summary>
        /// Sealed override, so the Java name cannot change in a subclass.
        /// </summary>
        public sealed override string ClassName
        {
            get
            {
                return jniClassName;
            }
        }    

        public UnsupportedOperationException():
            base()
        {
        }
        
    }
}
