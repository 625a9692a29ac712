using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Exceptions
{
    /// <summary>
    /// RuntimeException is the superclass of those exceptions that can be thrown during the normal operation of the Java Virtual Machine.  RuntimeException and its subclasses are unchecked exceptions.  Unchecked exceptions do not need to be declared in a method or constructor's throws clause if they can be thrown by the execution of the method or constructor and propagate outside the method or constructor boundary.
    /// </summary>
    public sealed class RuntimeException : JVMBridgeException<RuntimeException>
    {
        /// <summary>
        /// The fully qualified Java class name reported through ClassName. The class is sealed, so
        /// Java subclasses of it get no .NET subtype here.
        /// </summary>
        private const string jniClassName = "java.lang.RuntimeException";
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
        public RuntimeException():
            base()
        {
        }
        
    }
}
