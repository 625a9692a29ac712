using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown by String methods to indicate that an index is either negative or greater than the size of the string. For some methods such as the charAt method, this exception also is thrown when the index is equal to the size of the string.
    /// </summary>
    public sealed class StringIndexOutOfBoundsException : JVMBridgeException<StringIndexOutOfBoundsException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must keep the exact
        /// Java spelling to match the thrown type.
        /// </summary>
        private const string jniClassName = "java.lang.StringIndexOutOfBoundsException";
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
        public StringIndexOutOfBoundsException():
            base()
        {
        }
        
    }
}
