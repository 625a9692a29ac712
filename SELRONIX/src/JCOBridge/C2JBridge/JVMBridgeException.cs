using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.ComponentModel;
using System.Text;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// Wrapper class for JVM <see langword="org.jcobridge.api.JVMBridgeException"/>
    /// </summary>
    public class JVMBridgeException : Exception, IJVMBridgeCore, ISetupJVMBridgeContainer
    {
        /// <summary>
        /// Stays null until SetParent runs, so DynJVM, JVM and Management throw
        /// NullReferenceException without a parent.
        /// </summary>
        private IJVMBridgeCore _parent;
        /// <summary>
        /// Empty until New fills it.
        /// </summary>
        internal string _message = string.Empty;
        /// <summary>
        /// Empty until New fills it.
        /// </summary>
        internal string _StackTrace = string.Empty;
        /// <summary>
        /// Stays null when the Java exception has no cause.
        /// </summary>
        internal Exception _InnerException;

        /// <summary>
        /// Default constructor
        /// </summary>
        public JVMBridgeException() : base() { }
        /// <summary>
        /// The full java <see langword="class"/> of the wrapper exception
        /// </summary>
        public virtual string ClassName { get; }
        /// <summary>
        /// Override of <see cref="Exception.Message"/>
        /// </summary>
        public override string Message => _message;
        /// <summary>
        /// Override of <see cref="Exception.StackTrace"/>
        /// </summary>
        public override string StackTrace => _StackTrace;
        /// <summary>
        /// Override of <see cref="Exception.InnerException"/>
        /// </summary>
        public new Exception InnerException => _InnerException;
        /// <summary>
        /// Exposes the instance of the <see cref="IJavaObject"/> class
        /// </summary>
        public dynamic DynInstance => Instance;
        /// <summary>
        /// Exposes the instance of the <see cref="IJavaObject"/> class
        /// </summary>
        public IJavaObject Instance { get; protected set; }
        /// <summary>
        /// Expose the <see cref="IJVMWrapperDirect"/> object related to the JVM where the instance is created
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public dynamic DynJVM => _parent.DynJVM;
        /// <summary>
        /// Expose the <see cref="IJVMWrapperDirect"/> object related to the JVM where the instance is created
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IJVMWrapperDirect JVM => _parent.JVM;
        /// <summary>
        /// Expose the <see cref="IJVMWrapperManagement"/> object related to the JVM where the instance is created
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IJVMWrapperManagement Management => _parent.Management;
        /// <summary>
        /// New calls this right after CreateInstance.
        /// </summary>
        void ISetupJVMBridgeContainer.SetParent(IJVMBridgeCore parent)
        {
            // New always passes the global bridge.
            _parent = parent;
        }

        /// <summary>
        /// New attaches the Java exception object here.
        /// </summary>
        void ISetupJVMBridgeContainer.SetInstance(IJavaObject instance)
        {
            // Instance is exposed through DynInstance for further Java calls.
            Instance = instance;
        }
        /// <summary>
        /// Support method to retrieve a <see cref="JVMBridgeException"/> from the supplied instance of <see cref="IJavaObject"/>
        /// </summary>
        /// <param name="javaObject">The instance of <see cref="IJavaObject"/> coming from C#</param>
        public static JVMBridgeException New(IJavaObject javaObject)
        {
            // Returns null instead of throwing for a missing or Java-null exception.
            if (javaObject == null || javaObject.IsNull) return null;

            // Looks up a registered .NET exception type by the Java class name.
            Type exceptionType = JCOBridge.GetException(javaObject.JniClassName);
            // Unknown Java classes fall back to this base type.
            if (exceptionType == null) exceptionType = typeof(JVMBridgeException);
            // A registered type must derive from JVMBridgeException and have a parameterless
            // constructor; otherwise retVal is null and the next line fails.
            JVMBridgeException retVal = Activator.CreateInstance(exceptionType) as JVMBridgeException;
            (retVal as ISetupJVMBridgeContainer).SetParent(JCOBridge.Global);
            (retVal as ISetupJVMBridgeContainer).SetInstance(javaObject);

            // A Java exception with no message leaves the message as whatever Invoke<string>
            // returns for a Java null.
            retVal._message = javaObject.Invoke<string>("getMessage");
            // One line per Java stack frame.
            StringBuilder sb = new StringBuilder();
            // A non-array result gives null and makes the loop throw.
            IJavaArray stackTrace = javaObject.Invoke("getStackTrace") as IJavaArray;
            // Frames are kept in Java order, innermost call first.
            foreach (object frame in stackTrace)
            {
                // Each frame is rendered through its .NET ToString.
                sb.AppendLine(frame.ToString());
            }
            // Replaces the .NET stack trace, because StackTrace returns this text.
            retVal._StackTrace = sb.ToString();
            // getCause may return a non-IJavaObject for Java null, which the "as" cast turns into
            // null.
            var cause = javaObject.Invoke("getCause") as IJavaObject;
            // With no cause InnerException stays null.
            if (cause != null)
            {
                // Recurses along the cause chain; each cause becomes the InnerException of the one
                // before it.
                retVal._InnerException = New(cause);
            }

            // Returned, not thrown; the caller decides whether to throw.
            return retVal;
        }
    }
}
