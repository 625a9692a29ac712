/*
 * Gives the bridge a .NET exception type bound to java.lang.NoSuchMethodException, with the type
 * itself passed as the generic argument of its base.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown when a particular method cannot be found.
    /// </summary>
    public sealed class NoSuchMethodException : JVMBridgeException<NoSuchMethodException>
    {
        private const string jniClassName = "java.lang.NoSuchMethodException";
        public sealed override string ClassName
        {
            get
            {
                return jniClassName;
            }
        }    

        /// <summary>
        /// Parameterless constructor only; any state comes from the base class constructor.
        /// </summary>
        public NoSuchMethodException():
            base()
        {
        }
        
    }
}
