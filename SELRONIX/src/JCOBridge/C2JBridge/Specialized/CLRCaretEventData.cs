namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// The CLR version of the <a href="https://docs.oracle.com/en/java/javase/16/docs/api/java.desktop/javax/swing/event/CaretEvent.html">CaretEvent</a>
    /// </summary>
    public sealed class CLRCaretEventData : CLREventObjectData
    {
        /// <summary>
        /// Construct the CLRCaretEventData<br></br>
        /// The <paramref name="actionReference"/> is the class reference to <a href="https://docs.oracle.com/en/java/javase/16/docs/api/java.desktop/javax/swing/event/CaretEvent.html">CaretEvent</a>
        /// </summary>
        /// <param name="actionReference">The class reference to <a href="https://docs.oracle.com/en/java/javase/16/docs/api/java.desktop/javax/swing/event/CaretEvent.html">CaretEvent</a></param>
        public CLRCaretEventData(JVMInterop.IJavaObject actionReference) : base(actionReference)
        {
        }

        /// <summary>
        /// Dot is the caret position and Mark is the other end of the selection. Equal values mean
        /// no text is selected.
        /// </summary>
        public int Dot
        {
            get
            {
                return DynEventData.getDot();
            }
        }
        public int Mark
        {
            get
            {
                return DynEventData.getMark();
            }
        }
        /// <summary>
        /// The text comes from the Java object's toString, not from the Dot and Mark values read
        /// here.
        /// </summary>
        public override string ToString()
        {
            return DynEventData.toString();
        }
    }
}
