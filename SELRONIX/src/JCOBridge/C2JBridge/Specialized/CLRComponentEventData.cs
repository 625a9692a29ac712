/*
 * Wraps a Java ComponentEvent by passing the reference to CLRAWTEventData and reading the source
 * component through DynEventData. The class is not sealed, and CLRFocusEventData derives from it.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// .NET wrapper for <see href="https://docs.oracle.com/javase/8/docs/api/java/awt/event/ComponentEvent.html">java.awt.event.ComponentEvent</see> that strictly binds <see cref="bridged::java.awt.event.ComponentEvent"/>Java class.
    /// </summary>
    public class CLRComponentEventData : CLRAWTEventData
    {
        public CLRComponentEventData(IJavaObject actionReference) :
            base(actionReference)
        {
        }

        /// <summary>
        /// Typed as object, so callers must cast the returned component themselves.
        /// </summary>
        public object Component => DynEventData.getComponent();

        public override string ToString()
        {
            return DynEventData.toString();
        }
    }
}
