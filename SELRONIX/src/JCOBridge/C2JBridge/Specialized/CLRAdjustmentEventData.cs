/*
 * Exposes a Java AdjustmentEvent to .NET as read-only properties. Each getter calls the matching
 * Java method on DynEventData, inherited from CLRAWTEventData, on every read, so nothing is
 * cached.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// .NET wrapper for <see href="https://docs.oracle.com/javase/8/docs/api/java/awt/event/AdjustmentEvent.html">java.awt.event.AdjustmentEvent</see> that strictly binds <see cref="bridged::java.awt.event.AdjustmentEvent"/>Java class.
    /// </summary>
    public sealed class CLRAdjustmentEventData : CLRAWTEventData
    {
        public CLRAdjustmentEventData(IJavaObject actionReference) :
            base(actionReference)
        {
        }

        public object Adjustable => DynEventData.getAdjustable();

        /// <summary>
        /// This is the raw Java type code, such as UNIT_INCREMENT or TRACK, not a .NET enum.
        /// </summary>
        public int AdjustmentType => DynEventData.getAdjustmentType();

        public int Value => DynEventData.getValue();

        public bool ValueIsAdjusting => DynEventData.getValueIsAdjusting();

        public override string ToString()
        {
            return DynEventData.toString();
        }
    }
}
