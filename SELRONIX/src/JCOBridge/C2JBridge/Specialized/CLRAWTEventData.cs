using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// .NET wrapper for <see href="https://docs.oracle.com/javase/8/docs/api/java/awt/AWTEvent.html">java.awt.AWTEvent</see> that strictly binds <see cref="bridged::java.awt.AWTEvent"/>Java class.
    /// </summary>
    public class CLRAWTEventData : CLREventObjectData
    {
        /// <inheritdoc/>
        public CLRAWTEventData(IJavaObject actionReference) : base(actionReference) { }
    }
}
