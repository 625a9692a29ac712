using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// .NET wrapper for <see href="https://docs.oracle.com/javase/8/docs/api/java/awt/event/InputEvent.html">java.awt.event.InputEvent</see> that strictly binds <see cref="bridged::java.awt.event.InputEvent"/>Java class.
    /// </summary>
    public class CLRInputEventData : CLRComponentEventData
    {
        /// <inheritdoc/>
        public CLRInputEventData(IJavaObject actionReference) : base(actionReference) { }
    }
}
