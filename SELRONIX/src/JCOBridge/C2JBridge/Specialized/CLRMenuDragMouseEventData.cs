using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Class that wraps a Java object of type <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.desktop/javax/swing/event/MenuDragMouseEvent.html">javax.swing.event.MenuDragMouseEvent</see>.
    /// </summary>
    public class CLRMenuDragMouseEventData : CLRMouseEventData
    {
        /// <summary>
        /// Internal constructor. Use with caution
        /// </summary>
        /// <param name="actionReference">Wrapped <see cref="IJavaObject"/></param>
        public CLRMenuDragMouseEventData(IJavaObject actionReference) : base(actionReference)
        {
        }
        /// <summary>
        /// Wrapper for <c>getMenuSelectionManager</c> method
        /// </summary>
        public object MenuSelectionManager => DynEventData.getMenuSelectionManager();
        /// <summary>
        /// Wrapper for <c>getPath</c> method
        /// </summary>
        public object Path => DynEventData.getPath();
        /// <inheritdoc/>
        public override string ToString() => DynEventData.toString();
    }
}
