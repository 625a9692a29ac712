using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// .NET wrapper for <see href="https://docs.oracle.com/javase/8/docs/api/java/awt/event/TextEvent.html">java.awt.event.TextEvent</see> that strictly binds <see cref="bridged::java.awt.event.TextEvent"/>Java class.
    /// </summary>
    public sealed class CLRTextEventData : CLRAWTEventData
    {
        public CLRTextEventData(IJavaObject actionReference) :
            base(actionReference)
        {
        }

        /// <summary>
        /// Delegates to the Java toString, so the text comes from the Java event rather than any
        /// .NET formatting.
        /// </summary>
        public override string ToString()
        {
            return DynEventData.toString();
        }
    }
}
