/*
 * Wraps Java drag-and-drop event objects for .NET callers. Each class passes the IJavaObject it
 * receives to the CLREventObjectData base. Every property and method then forwards one call to the
 * base's DynEventData, passing arguments through unchanged and returning its result. Nothing is
 * cached here, so each property access makes a new call.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;


namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Class <see cref="CLRDragGestureEventData"/> handles the real instance `java.awt.dnd.DragGestureEvent`
    /// </summary>
    public class CLRDragGestureEventData : CLREventObjectData
    {
        /// <summary>
        /// Constructor of CLRDragGestureEventData
        /// </summary>
        /// <param name="actionReference"></param>
        public CLRDragGestureEventData(IJavaObject actionReference) : base(actionReference)
        {
        }
        /// <summary>
        /// Properties typed object return whatever DynEventData yields without conversion, while
        /// DragAction needs that result to convert to int.
        /// </summary>
        public object Component => DynEventData.getComponent(); 
        public int DragAction => DynEventData.getDragAction(); 
        public object DragOrigin => DynEventData.getDragOrigin(); 
        public object DragSource => DynEventData.getDragSource(); 
        public object SourceAsDragGestureRecognizer => DynEventData.getSourceAsDragGestureRecognizer(); 
        public object TriggerEvent => DynEventData.getTriggerEvent(); 
        public object Iterator => DynEventData.iterator(); 
        /// <summary>
        /// Each StartDrag overload forwards to startDrag with the same arguments in the same order,
        /// so the number of arguments decides which overload is reached on the other side.
        /// </summary>
        public void StartDrag(global::System.Object dragCursor, global::System.Object dragImage, global::System.Object imageOffset, global::System.Object transferable, global::System.Object dsl) 
         => DynEventData.startDrag(dragCursor, dragImage, imageOffset, transferable, dsl); 
        public void StartDrag(global::System.Object dragCursor, global::System.Object transferable) 
         => DynEventData.startDrag(dragCursor, transferable); 
        public void StartDrag(global::System.Object dragCursor, global::System.Object transferable, global::System.Object dsl) 
         => DynEventData.startDrag(dragCursor, transferable, dsl); 
        public object ToArray() 
         => DynEventData.toArray(); 
        /// <summary>
        /// The array is passed as given, with no null or length check here.
        /// </summary>
        public object ToArray(global::System.Object[] array) 
         => DynEventData.toArray(array);
        public override System.String ToString() 
         => DynEventData.toString();
    }

    /// <summary>
    /// Class <see cref="CLRDragSourceEventData"/> handles the real instance `java.awt.dnd.DragSourceEvent`
    /// </summary>
    public class CLRDragSourceEventData : CLREventObjectData
    {
        /// <summary>
        /// Constructor of CLRDragSourceEventData
        /// </summary>
        /// <param name="actionReference"></param>
        public CLRDragSourceEventData(IJavaObject actionReference) : base(actionReference)
        {
        }
        public object DragSourceContext => DynEventData.getDragSourceContext(); 
        public object Location => DynEventData.getLocation(); 
        /// <summary>
        /// X and Y are fetched separately from Location, each through its own call on DynEventData.
        /// </summary>
        public int X => DynEventData.getX(); 
        public int Y => DynEventData.getY();
        /// <summary>
        /// Returns the text produced through DynEventData instead of the default CLR type name.
        /// </summary>
        public override System.String ToString() => DynEventData.toString();
    }
}
