/*
 * Wraps a Java FocusEvent. It inherits Component from CLRComponentEventData and adds the opposite
 * component in the focus change and the temporary flag, each read live from DynEventData.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// .NET wrapper for <see href="https://docs.oracle.com/javase/8/docs/api/java/awt/event/FocusEvent.html">java.awt.event.FocusEvent</see> that strictly binds <see cref="bridged::java.awt.event.FocusEvent"/>Java class.
    /// </summary>
    public class CLRFocusEventData : CLRComponentEventData
    {
        public CLRFocusEventData(IJavaObject actionReference) :
            base(actionReference)
        {
        }

        public object OppositeComponent => DynEventData.getOppositeComponent();

        public bool IsTemporary => DynEventData.isTemporary();

        /// <summary>
        /// Returns the Java event's own toString text, not the .NET type name.
        /// </summary>
        public override string ToString()
        {
            return DynEventData.toString();
        }
    }
}
