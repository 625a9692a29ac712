using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Linq;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// CLR representation of java class awt.Component.InputMethodEvent
    /// </summary>
    public sealed class CLRInputMethodEventData : CLRAWTEventData
    {
        /// <summary>
        /// Default constructor, instances a new object <see cref="CLRInputMethodEventData"/> from a <see cref="IJavaObject"/> class
        /// </summary>
        /// <param name="actionReference">The <see cref="IJavaObject"/> to be wrapped</param>
        public CLRInputMethodEventData(IJavaObject actionReference) : base(actionReference)
        {
        }

        /// <summary>
        /// Invokes the consume method
        /// </summary>
        public void consume()
        {
            // Consumption is recorded on the Java event, not in this wrapper. IsConsumed reports
            // it only because it also reads back from the Java side. The call names the Java
            // method directly, so it must keep Java's spelling and case.
            DynEventData.consume();

        }

        /// <summary>
        /// Get the Caret
        /// </summary>
        public Object Caret { get { return (DynEventData.getCaret()); } }


        /// <summary>
        /// Get the CommittedCharacterCount
        /// </summary>
        public Int32 CommittedCharacterCount { get { return (DynEventData.getCommittedCharacterCount()); } }


        /// <summary>
        /// Get the Text
        /// </summary>
        public Object Text { get { return (DynEventData.getText()); } }


        /// <summary>
        /// Get the VisiblePosition
        /// </summary>
        public Object VisiblePosition { get { return (DynEventData.getVisiblePosition()); } }


        /// <summary>
        /// Get the When
        /// </summary>
        public Int64 When { get { return (DynEventData.getWhen()); } }


        /// <summary>
        /// Invokes the isConsumed method
        /// </summary>
        public Boolean IsConsumed { get { return (DynEventData.isConsumed()); } }


        /// <summary>
        /// Invokes the toString method
        /// </summary>
        public override System.String ToString()
        {
            // The text comes from Java's toString on the wrapped event, not from CLR state.
            // Nothing is cached, so every call crosses the bridge again.
            return (DynEventData.toString());
        }


    }

    /// <summary>
    /// CLR representation of java class awt.Component.ItemEvent
    /// </summary>
    public sealed class CLRItemEventData : CLRAWTEventData
    {
        /// <summary>
        /// Default constructor, instances a new object <see cref="CLRItemEventData"/> from a <see cref="IJavaObject"/> class
        /// </summary>
        /// <param name="actionReference">The <see cref="IJavaObject"/> to be wrapped</param>
        public CLRItemEventData(IJavaObject actionReference) : base(actionReference)
        {
        }

        /// <summary>
        /// Get the Item
        /// </summary>
        public Object Item { get { return (DynEventData.getItem()); } }


        /// <summary>
        /// Get the ItemSelectable
        /// </summary>
        public Object ItemSelectable { get { return (DynEventData.getItemSelectable()); } }


        /// <summary>
        /// Get the StateChange
        /// </summary>
        public Int32 StateChange { get { return (DynEventData.getStateChange()); } }


        /// <summary>
        /// Invokes the toString method
        /// </summary>
        public override System.String ToString()
        {
            // Like the getters above, this reads the live Java object on each call. The text can
            // differ between calls if the Java event changes.
            return (DynEventData.toString());
        }


    }

    /// <summary>
    /// CLR representation of java class awt.Component.ActionEvent
    /// </summary>
    public sealed class CLRActionEventData : CLRAWTEventData
    {
        /// <summary>
        /// Default constructor, instances a new object <see cref="CLRActionEventData"/> from a <see cref="IJavaObject"/> class
        /// </summary>
        /// <param name="actionReference">The <see cref="IJavaObject"/> to be wrapped</param>
        public CLRActionEventData(IJavaObject actionReference) : base(actionReference)
        {
        }

        /// <summary>
        /// Get the ActionCommand
        /// </summary>
        public System.String ActionCommand { get { return (DynEventData.getActionCommand()); } }


        /// <summary>
        /// Get the Modifiers
        /// </summary>
        public Int32 Modifiers { get { return (DynEventData.getModifiers()); } }


        /// <summary>
        /// Get the When
        /// </summary>
        public Int64 When { get { return (DynEventData.getWhen()); } }


        /// <summary>
        /// Invokes the toString method
        /// </summary>
        public override System.String ToString()
        {
            // The method called is the Java toString, lowercase as in Java. Renaming it to the CLR
            // ToString would make this override call itself through the wrapper instead of
            // reaching Java.
            return (DynEventData.toString());
        }


    }


}
