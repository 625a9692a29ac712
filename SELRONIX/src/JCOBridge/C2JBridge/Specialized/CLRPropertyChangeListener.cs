using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Class that wraps a Java object of type <see href="https://docs.oracle.com/javase/8/docs/api/java/beans/PropertyChangeListener.html">java.beans.PropertyChangeListener</see>.
    /// </summary>
    public sealed class CLRPropertyChangeListener : CLRListener
    {
        #region constants
        /// <summary>
        /// Fully qualified name of the Java class that backs this listener; it is returned through
        /// ClassName, so any change to the Java package or class name must be mirrored here.
        /// </summary>
        private const string jniClassName = "org.selronix.jcobridge.specialized.JCPropertyChangeListener";
        #endregion

        #region Properties
        /// <inheritdoc/>
        public sealed override string ClassName => jniClassName;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handler"><see cref="EventHandler{CLRListenerEventArgs}"/> that handles event</param>
        public CLRPropertyChangeListener(EventHandler<CLRListenerEventArgs<CLRPropertyChangeEventData>> handler) : base()
        {
            // The name must match the Java listener method exactly, since a callback for any other
            // name would not reach this handler. Event data arrives wrapped as
            // CLRPropertyChangeEventData.
            AddEventHandler("propertyChange", handler);
        }
    }
}
