using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Class that wraps a Java object of type <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.desktop/java/awt/event/MouseWheelEvent.html">java.awt.event.MouseWheelEvent</see>.
    /// </summary>
    public class CLRMouseWheelEventData : CLRMouseEventData
    {
        /// <summary>
        /// Internal constructor. Use with caution
        /// </summary>
        /// <param name="actionReference">Wrapped <see cref="IJavaObject"/></param>
        public CLRMouseWheelEventData(IJavaObject actionReference) : base(actionReference)
        {
        }
        /// <summary>
        /// Wrapper for <c>getPreciseWheelRotation</c> method
        /// </summary>
        public double PreciseWheelRotation => DynEventData.getPreciseWheelRotation();
        /// <summary>
        /// Wrapper for <c>getScrollAmount</c> method
        /// </summary>
        public int ScrollAmount => DynEventData.getScrollAmount();
        /// <summary>
        /// Wrapper for <c>getScrollType</c> method
        /// </summary>
        public int ScrollType => DynEventData.getScrollType();
        /// <summary>
        /// Wrapper for <c>getUnitsToScroll</c> method
        /// </summary>
        public int UnitsToScroll => DynEventData.getUnitsToScroll();
        /// <summary>
        /// Wrapper for <c>getWheelRotation</c> method
        /// </summary>
        public int WheelRotation => DynEventData.getWheelRotation();
        /// <inheritdoc/>
        public override string ToString() => DynEventData.toString();
    }
}
