using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown when the clone method in class {@code Object} is called to clone an object, but the object's class does not implement the {@code Cloneable} interface.
    /// Applications that override the {@code clone} method can also throw this exception to indicate that an object could not or should not be cloned.
    /// </summary>
    public sealed class CloneNotSupportedException : JVMBridgeException<CloneNotSupportedException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. It must keep the exact
        /// Java spelling to match the thrown type.
        /// </summary>
        private const string jniClassName = "java.lang.CloneNotSupportedException";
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
        public CloneNotSupportedException():
            base()
        {
        }
        
    }
}
