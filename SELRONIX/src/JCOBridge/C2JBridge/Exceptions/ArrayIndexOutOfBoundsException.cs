using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown by VM when an attempt has been made to access an array element through an index that is either negative or beyond the bounds of the array. This class is a generic class to be instantiated for its sub-type which includes the description for the actual illegal access. This class itself is not to be thrown.
    /// </summary>
    public sealed class ArrayIndexOutOfBoundsException : JVMBridgeException<ArrayIndexOutOfBoundsException>
    {
        /// <summary>
        /// The fully qualified Java class name that ClassName returns. The bridge uses it to match
        /// this .NET type to the Java exception.
        /// </summary>
        private const string jniClassName = "java.lang.ArrayIndexOutOfBoundsException";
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
        public ArrayIndexOutOfBoundsException():
            base()
        {
        }
        
    }
}
