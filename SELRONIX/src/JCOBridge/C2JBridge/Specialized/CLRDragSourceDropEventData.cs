using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Provides the callback in <see cref="CLRDragSourceContextPeer"/> from <c>Java</c>
    /// </summary>
    public class CLRDragSourceDropEventData : CLRDragSourceEventData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CLRDragSourceDropEventData(IJavaObject actionReference) : base(actionReference) { }

        /// <summary>
        /// Returns the DropAction property
        /// </summary>
        /// <remarks>
        /// <para>
        /// See <a href="https://docs.oracle.com/javase/8/docs/api/java/awt/dnd/DragSourceDropEvent.html#getDropAction--">Oracle Java 8 documentation for <i>getDropAction</i> method.</a>
        /// </para>
        /// </remarks>
        /// <returns>The value of DropAction</returns>
        public int DropAction { get => DynEventData.getDropAction(); }
        /// <summary>
        /// Returns the DropSuccess property
        /// </summary>
        /// <remarks>
        /// <para>
        /// See <a href="https://docs.oracle.com/javase/8/docs/api/java/awt/dnd/DragSourceDropEvent.html#getDropSuccess--">Oracle Java 8 documentation for <i>getDropSuccess</i> method.</a>
        /// </para>
        /// </remarks>
        /// <returns>The value of DropSuccess</returns>
        public bool DropSuccess { get => DynEventData.getDropSuccess(); }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="CLRDragSourceDropEventData"/>.<br></br>
        /// <br></br>
        /// See: <a href="https://docs.oracle.com/en/java/javase/11/docs/api/java.base/java/lang/Object.html#toString()">
        /// https://docs.oracle.com/en/java/javase/11/docs/api/java.base/java/lang/Object.html#toString()</a>
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="CLRDragSourceDropEventData"/>.</returns>
        public override string ToString()
        {
            // The text comes from the Java event's own toString through the dynamic handle, so it
            // follows Java's format rather than any .NET formatting. Each call crosses into the
            // Java runtime and builds a new string, so callers that log often may want to keep the
            // result. The getters above are not cached either: every read of DropAction or
            // DropSuccess asks the Java event again, and a missing member on the Java side
            // surfaces only at run time, not at compile time.
            return DynEventData.toString();
        }
    }
}
