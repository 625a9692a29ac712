using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Class that wraps a Java object of type <see href="https://docs.oracle.com/javase/8/docs/api/java/awt/event/AWTEventListener.html">java.awt.event.AWTEventListener</see>.
    /// </summary>
    public sealed class CLRAWTEventListener : CLRListener
    {
        #region constants
        /// <summary>
        /// Fully qualified name of the Java class that backs this listener; it is returned through
        /// ClassName, so it must stay identical to the Java class name and package.
        /// </summary>
        private const string jniClassName = "org.selronix.jcobridge.specialized.JCAWTEventListener";
        #endregion

        #region Properties
        /// <inheritdoc/>
        public sealed override string ClassName => jniClassName;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handler"><see cref="EventHandler{CLRListenerEventArgs}"/> that handles event</param>
        public CLRAWTEventListener(EventHandler<CLRListenerEventArgs<CLRAWTEventData>> handler) : base()
        {
            // The name must match the Java listener method exactly, since a callback for any other
            // name would not reach this handler. Every dispatched event arrives wrapped as
            // CLRAWTEventData.
            AddEventHandler("eventDispatched", handler);
        }
    }
}
