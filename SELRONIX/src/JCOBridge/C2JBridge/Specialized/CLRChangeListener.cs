using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Class that wraps a Java object of type <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.desktop/javax/swing/event/ChangeListener.html">javax.swing.event.ChangeListener</see>.
    /// </summary>
    public sealed class CLRChangeListener : CLRListener
    {
        #region constants
        /// <summary>
        /// Fully qualified name of the Java class that backs this listener; it is returned through
        /// ClassName, so it must stay in step with the Java class name and package.
        /// </summary>
        private const string jniClassName = "org.selronix.jcobridge.specialized.JCChangeListener";
        #endregion

        #region Properties
        /// <inheritdoc/>
        public sealed override string ClassName => jniClassName;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handler"><see cref="EventHandler{CLRListenerEventArgs}"/> that handles event</param>
        public CLRChangeListener(EventHandler<CLRListenerEventArgs<CLRChangeEventData>> handler) : base()
        {
            // The name must match the Java listener method exactly, since a callback for any other
            // name would not reach this handler. Event data arrives wrapped as CLRChangeEventData.
            AddEventHandler("stateChanged", handler);
        }
    }
}
