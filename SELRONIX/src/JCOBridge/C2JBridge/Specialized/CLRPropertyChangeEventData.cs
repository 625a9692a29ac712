using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// .NET wrapper for <see href="https://docs.oracle.com/javase/8/docs/api/java/beans/PropertyChangeEvent.html">java.beans.PropertyChangeEvent</see> that strictly binds <see cref="bridged::java.beans.PropertyChangeEvent"/>Java class.
    /// </summary>
    public class CLRPropertyChangeEventData : CLREventObjectData
    {
        /// <inheritdoc/>
        public CLRPropertyChangeEventData(IJavaObject actionReference) : base(actionReference) { }
    }
}
