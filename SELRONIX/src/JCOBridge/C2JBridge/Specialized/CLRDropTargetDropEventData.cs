/*
 * Exposes a Java drop-target drop event to .NET code. Each method and property forwards to the
 * same-named Java-style member on the inherited DynEventData and returns its result unconverted,
 * so object-typed values stay as whatever the bridge returns. The class adds no state, and the
 * Java event passed to the constructor backs every call.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Wrapper class for <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.desktop/java/awt/dnd/DropTargetDropEvent.html">java.awt.dnd.DropTargetDropEvent</see>
    /// </summary>
    public class CLRDropTargetDropEventData : CLRDropTargetEventData
    {
        /// <summary>
        /// Hands the Java event reference to the base class and keeps nothing of its own.
        /// </summary>
        public CLRDropTargetDropEventData(IJavaObject actionReference) : base(actionReference)
        {
        }

        /// <summary>
        /// The drop action code is passed straight through to the Java side, with no range check
        /// made here.
        /// </summary>
        public void AcceptDrop(System.Int32 dropAction) { DynEventData.acceptDrop(dropAction); }
        public void DropComplete(System.Boolean success) { DynEventData.dropComplete(success); }
        public System.Object CurrentDataFlavors { get { return DynEventData.getCurrentDataFlavors(); } }
        public System.Object CurrentDataFlavorsAsList { get { return DynEventData.getCurrentDataFlavorsAsList(); } }
        public System.Int32 DropAction { get { return DynEventData.getDropAction(); } }
        public System.Object Location { get { return DynEventData.getLocation(); } }
        public System.Int32 SourceActions { get { return DynEventData.getSourceActions(); } }
        public System.Object Transferable { get { return DynEventData.getTransferable(); } }
        public System.Boolean IsDataFlavorSupported(System.Object df) { return DynEventData.isDataFlavorSupported(df); }
        public System.Boolean IsLocalTransfer { get { return DynEventData.isLocalTransfer(); } }
        public void RejectDrop() { DynEventData.rejectDrop(); }
        public override string ToString() { return DynEventData.toString(); }
    }
}
