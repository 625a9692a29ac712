using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// Thrown when an application tries to load in a class through its string name using the {@code forName} method, but no definition for the class with the specified name could be found.
    /// </summary>
    public sealed class ClassNotFoundException : JVMBridgeException<ClassNotFoundException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. Altering it breaks
        /// matching against the Java exception.
        /// </summary>
        private const string jniClassName = "java.lang.ClassNotFoundException";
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
        public ClassNotFoundException():
            base()
        {
        }
        
    }
}
