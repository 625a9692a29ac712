namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// The CLR version of the <a href="https://docs.oracle.com/en/java/javase/16/docs/api/java.desktop/javax/swing/event/ChangeEvent.html">ChangeEvent</a>
    /// </summary>
    public sealed class CLRChangeEventData : CLREventObjectData
    {
        /// <summary>
        /// Construct the CLRChangeEventData<br></br>
        /// The <paramref name="actionReference"/> is the class reference to <a href="https://docs.oracle.com/en/java/javase/16/docs/api/java.desktop/javax/swing/event/ChangeEvent.html">ChangeEvent</a>
        /// </summary>
        /// <param name="actionReference">The class reference to <a href="https://docs.oracle.com/en/java/javase/16/docs/api/java.desktop/javax/swing/event/ChangeEvent.html">ChangeEvent</a></param>
        public CLRChangeEventData(JVMInterop.IJavaObject actionReference) : base(actionReference)
        {
        }

        /// <summary>
        /// A change event carries nothing beyond its source, so the Java toString is the only extra
        /// view this wrapper adds.
        /// </summary>
        public override string ToString()
        {
            return DynEventData.toString();
        }
    }
}
