using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// <br>
    /// This class provides java.awt.dnd.DropTargetDragEvent wrapper in C#
    /// <br/><br/>
    /// For more information about how it is used please refer to java.awt.dnd.DropTargetDragEvent javadoc:
    /// <br/>
    /// <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.desktop/java/awt/dnd/DropTargetDragEvent.html"/>
    /// </br>
    /// </summary>
    public class CLRDropTargetDragEventData : CLRDropTargetEventData
    {

        /// <summary>
        /// The Java event reference is handed to the base class.
        /// </summary>
        public CLRDropTargetDragEventData(IJavaObject actionReference)
            : base(actionReference)
        {
        }

        /// <summary>
        ///  see Javadoc for original method here:
        ///  <br/>
        ///  <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.desktop/java/awt/dnd/DropTargetDragEvent.html#acceptDrag(int)"/>
        /// </summary>
        public void AcceptDrag(int dragOperation)
        {
            // The name acceptDrag is resolved only at run time, so a misspelling still compiles
            // and fails only when called. dragOperation goes to Java unchecked and is expected to
            // be a java.awt.dnd.DnDConstants action value.
            DynEventData.acceptDrag(dragOperation);
        }

        /// <summary>
        /// Value of javadoc getter for property CurrentDataFlavors
        /// </summary>
        public object CurrentDataFlavors { get { return DynEventData.getCurrentDataFlavors(); } }
        /// <summary>
        /// Value of javadoc getter for property CurrentDataFlavorsAsList
        /// </summary>
        public object CurrentDataFlavorsAsList { get { return DynEventData.getCurrentDataFlavorsAsList(); } }
        /// <summary>
        /// Value of javadoc getter for property DropAction
        /// </summary>
        public int DropAction { get { return DynEventData.getDropAction(); } }
        /// <summary>
        /// Value of javadoc getter for property Location
        /// </summary>
        public object Location { get { return DynEventData.getLocation(); } }
        /// <summary>
        /// Value of javadoc getter for property SourceActions
        /// </summary>
        public int SourceActions { get { return DynEventData.getSourceActions(); } }
        /// <summary>
        /// Value of javadoc getter for property Transferable
        /// </summary>
        public object Transferable { get { return DynEventData.getTransferable(); } }

        /// <summary>
        ///  see Javadoc for original method here:
        ///  <br/>
        ///  <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.desktop/java/awt/dnd/DropTargetDragEvent.html#isDataFlavorSupported(java.awt.datatransfer.DataFlavor)"/>
        /// </summary>
        public bool IsDataFlavorSupported(object df)
        {
            // df is passed through as is, so it must be a Java DataFlavor object, such as one
            // taken from CurrentDataFlavors.
            return DynEventData.isDataFlavorSupported(df);
        }

        /// <summary>
        ///  see Javadoc for original method here:
        ///  <br/>
        ///  <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.desktop/java/awt/dnd/DropTargetDragEvent.html#rejectDrag()"/>
        /// </summary>
        public void RejectDrag()
        {
            // Rejects the drag on the Java side; nothing is recorded or checked in .NET.
            DynEventData.rejectDrag();
        }

        public override string ToString()
        {
            // Returns the Java event's own toString text instead of the .NET type name.
            return DynEventData.toString();
        }
    }
}
