using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Specialized <see cref="CLRInputEventData"/> for MouseEvent
    /// </summary>
    public class CLRMouseEventData : CLRInputEventData
    {
        /// <inheritdoc/>
        public CLRMouseEventData(IJavaObject actionReference) : base(actionReference) { }
        /// <summary>
        /// Call to origin source <b>getButton</b>
        /// </summary>
        public int Button { get => DynEventData.getButton(); }
        /// <summary>
        /// Call to origin source <b>getClickCount</b>
        /// </summary>
        public int ClickCount { get => DynEventData.getClickCount(); }
        /// <summary>
        /// Call to origin source <b>getLocationOnScreen</b>
        /// </summary>
        public object LocationOnScreen { get => DynEventData.getLocationOnScreen(); }
        /// <summary>
        /// Call to origin source <b>getPoint</b>
        /// </summary>
        public object Point { get => DynEventData.getPoint(); }
        /// <summary>
        /// Call to origin source <b>getX</b>
        /// </summary>
        public int X { get => DynEventData.getX(); }
        /// <summary>
        /// Call to origin source <b>getXOnScreen</b>
        /// </summary>
        public int XOnScreen { get => DynEventData.getXOnScreen(); }
        /// <summary>
        /// Call to origin source <b>getY</b>
        /// </summary>
        public int Y { get => DynEventData.getY(); }
        /// <summary>
        /// Call to origin source <b>getYOnScreen</b>
        /// </summary>
        public int YOnScreen { get => DynEventData.getYOnScreen(); }
        /// <summary>
        /// Call to origin source <b>isPopupTrigger</b>
        /// </summary>
        public bool IsPopupTrigger { get => DynEventData.isPopupTrigger(); }
        /// <summary>
        /// Call to origin source <b>translatePoint</b>
        /// </summary>
        public void TranslatePoint(int x, int y) => DynEventData.translatePoint(x, y);
        /// <summary>
        /// Call to origin source <b>toString</b>
        /// </summary>
        public override string ToString() => DynEventData.toString();
    }
}
