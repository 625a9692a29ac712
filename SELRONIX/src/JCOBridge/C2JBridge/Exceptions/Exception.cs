using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// The class {@code Exception} and its subclasses are a form of {@code Throwable} that indicates conditions that a reasonable application might want to catch.
    /// </summary>
    public sealed class Exception : JVMBridgeException<Exception>
    {
        /// <summary>
        /// This mirrors the base Java exception. Its name hides System.Exception inside this
        /// namespace.
        /// </summary>
        private const string jniClassName = "java.lang.Exception";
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
        public Exception():
            base()
        {
        }
        
    }
}
