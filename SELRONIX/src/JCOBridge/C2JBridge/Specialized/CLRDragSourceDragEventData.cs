using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Provides the callback in <see cref="CLRDragSourceContextPeer"/> from <c>Java</c>
    /// </summary>
    public class CLRDragSourceDragEventData : CLRDragSourceEventData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CLRDragSourceDragEventData(IJavaObject actionReference) : base(actionReference) { }
        /// <summary>
        /// Returns the DropAction property
        /// </summary>
        /// <remarks>
        /// <para>
        /// See <a href="https://docs.oracle.com/javase/8/docs/api/java/awt/dnd/DragSourceDragEvent.html#getDropAction--">Oracle Java 8 documentation for <i>getDropAction</i> method.</a>
        /// </para>
        /// </remarks>
        /// <returns>The value of DropAction</returns>
        public int DropAction { get => DynEventData.getDropAction(); }
        /// <summary>
        /// Returns the GestureModifiers property
        /// </summary>
        /// <remarks>
        /// <para>
        /// See <a href="https://docs.oracle.com/javase/8/docs/api/java/awt/dnd/DragSourceDragEvent.html#getGestureModifiers--">Oracle Java 8 documentation for <i>getGestureModifiers</i> method.</a>
        /// </para>
        /// </remarks>
        /// <returns>The value of GestureModifiers</returns>
        public int GestureModifiers { get => DynEventData.getGestureModifiers(); }
        /// <summary>
        /// Returns the GestureModifiersEx property
        /// </summary>
        /// <remarks>
        /// <para>
        /// See <a href="https://docs.oracle.com/javase/8/docs/api/java/awt/dnd/DragSourceDragEvent.html#getGestureModifiersEx--">Oracle Java 8 documentation for <i>getGestureModifiersEx</i> method.</a>
        /// </para>
        /// </remarks>
        /// <returns>The value of GestureModifiersEx</returns>
        public int GestureModifiersEx { get => DynEventData.getGestureModifiersEx(); }
        /// <summary>
        /// Returns the TargetActions property
        /// </summary>
        /// <remarks>
        /// <para>
        /// See <a href="https://docs.oracle.com/javase/8/docs/api/java/awt/dnd/DragSourceDragEvent.html#getTargetActions--">Oracle Java 8 documentation for <i>getTargetActions</i> method.</a>
        /// </para>
        /// </remarks>
        /// <returns>The value of TargetActions</returns>
        public int TargetActions { get => DynEventData.getTargetActions(); }
        /// <summary>
        /// Returns the UserAction property
        /// </summary>
        /// <remarks>
        /// <para>
        /// See <a href="https://docs.oracle.com/javase/8/docs/api/java/awt/dnd/DragSourceDragEvent.html#getUserAction--">Oracle Java 8 documentation for <i>getUserAction</i> method.</a>
        /// </para>
        /// </remarks>
        /// <returns>The value of UserAction</returns>
        public int UserAction { get => DynEventData.getUserAction(); }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="CLRDragSourceDragEventData"/>.<br></br>
        /// <br></br>
        /// See: <a href="https://docs.oracle.com/en/java/javase/11/docs/api/java.base/java/lang/Object.html#toString()">
        /// https://docs.oracle.com/en/java/javase/11/docs/api/java.base/java/lang/Object.html#toString()</a>
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="CLRDragSourceDragEventData"/>.</returns>
        public override string ToString()
        {
            // The string is produced by Java's toString on the wrapped drag event and reflects the
            // event's state at the moment of the call. Like every property here, it is resolved
            // dynamically, so a wrong method name compiles and fails only when called. The int
            // values returned by DropAction, TargetActions and UserAction are Java action flags
            // passed through unchanged, and GestureModifiers and GestureModifiersEx are Java
            // modifier masks; none of them are mapped to .NET enums, so callers compare against
            // the Java constants. Each read is a separate call into the Java runtime, so reading
            // several properties is not one consistent snapshot if the Java event changes between
            // calls.
            return DynEventData.toString();
        }
    }
}
