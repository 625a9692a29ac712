using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Provides the data of a drop target event from <c>Java</c>
    /// </summary>
    public class CLRDropTargetEventData : CLREventObjectData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CLRDropTargetEventData(IJavaObject actionReference) : base(actionReference) { }
        /// <summary>
        /// Returns the DropTargetContext property
        /// </summary>
        /// <remarks>
        /// <para>
        /// See <a href="https://docs.oracle.com/javase/8/docs/api/java/awt/dnd/DropTargetEvent.html#getDropTargetContext--">Oracle Java 8 documentation for <i>getDropTargetContext</i> method.</a>
        /// </para>
        /// </remarks>
        /// <returns>The value of DropTargetContext</returns>
        public object DropTargetContext { get => DynEventData.getDropTargetContext(); }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="CLRDropTargetEventData"/>.<br></br>
        /// <br></br>
        /// See: <a href="https://docs.oracle.com/en/java/javase/11/docs/api/java.base/java/lang/Object.html#toString()">
        /// https://docs.oracle.com/en/java/javase/11/docs/api/java.base/java/lang/Object.html#toString()</a>
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="CLRDropTargetEventData"/>.</returns>
        public override string ToString()
        {
            // The returned text is whatever Java's toString gives for the drop target event,
            // fetched fresh on each call. DropTargetContext is returned as object because the
            // dynamic call gives back whatever the bridge produces for the Java context, and
            // callers must cast or keep using it dynamically.
            return DynEventData.toString();
        }
    }
}
