using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Class that wraps a Java object of type <see href="https://docs.oracle.com/javase/8/docs/api/java/awt/event/ActionListener.html">java.awt.event.ActionListener</see>.
    /// </summary>
    public sealed class CLRActionListener : CLRListener
    {
        #region constants
        /// <summary>
        /// Fully qualified name of the Java class that backs this listener; it must match a class
        /// present on the JVM side, so renaming or moving that class requires changing this string
        /// too.
        /// </summary>
        private const string jniClassName = "org.selronix.jcobridge.specialized.JCActionListener";
        #endregion

        #region Properties
        /// <inheritdoc/>
        public sealed override string ClassName => jniClassName;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handler"><see cref="EventHandler{CLRListenerEventArgs}"/> that handles event</param>
        public CLRActionListener(EventHandler<CLRListenerEventArgs<CLRActionEventData>> handler) : base()
        {
            // The name must match the Java listener method exactly, since a callback for any other
            // name would not reach this handler. Each event passes its Java object wrapped as
            // CLRActionEventData.
            AddEventHandler("actionPerformed", handler);
        }
    }
}
