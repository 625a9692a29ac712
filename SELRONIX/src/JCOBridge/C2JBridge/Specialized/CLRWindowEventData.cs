using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Class that wraps a Java object of type <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.desktop/java/awt/event/WindowEvent.html">java.awt.event.WindowEvent</see>.
    /// </summary>
    public sealed class CLRWindowEventData : CLRComponentEventData
    {
        /// <summary>
        /// Internal constructor. Use with caution
        /// </summary>
        /// <param name="actionReference">Wrapped <see cref="IJavaObject"/></param>
        public CLRWindowEventData(IJavaObject actionReference) : base(actionReference)
        {
        }
        /// <summary>
        /// Wrapper for <c>getNewState</c> method
        /// </summary>
        public int NewState => DynEventData.getNewState();
        /// <summary>
        /// Wrapper for <c>getOldState</c> method
        /// </summary>
        public object OldState => DynEventData.getOldState();
        /// <summary>
        /// Wrapper for <c>getOppositeWindow</c> method
        /// </summary>
        public object OppositeWindow => DynEventData.getOppositeWindow();
        /// <summary>
        /// Wrapper for <c>getWindow</c> method
        /// </summary>
        public object Window => DynEventData.getWindow();
        /// <inheritdoc/>
        public override string ToString() => DynEventData.toString();
    }
}
