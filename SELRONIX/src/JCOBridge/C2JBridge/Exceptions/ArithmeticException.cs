using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown when an exceptional arithmetic condition has occurred. For example, an integer "divide by zero" throws an instance of this class. Note: This class corresponds to, and may be inserted by, VM(Virtual Machine).
    /// </summary>
    public sealed class ArithmeticException : JVMBridgeException<ArithmeticException>
    {
        /// <summary>
        /// The Java class name this type mirrors. It is what ClassName reports, so it must stay the
        /// fully qualified Java name.
        /// </summary>
        private const string jniClassName = "java.lang.ArithmeticException";
        public sealed override string ClassName
        {
            get
            {
                return jniClassName;
            }
        }    

        /// <summary>
        /// Parameterless constructor, so that the generic base can create instances of this type.
        /// </summary>
        public ArithmeticException():
            base()
        {
        }
        
    }
}
