/*
 * Wraps a Java naming event for CLR code. The constructor hands the Java reference to the base
 * class, and every member forwards to the matching Java method through DynEventData. No values are
 * kept in this class, so each property read is a new call into the JVM.
 */
using System;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// The CLR version of the <a href="https://docs.oracle.com/en/java/javase/16/docs/api/java.naming/javax/naming/event/NamingEvent.html">NamingEvent</a>
    /// </summary>
    public sealed class CLRNamingEventData : CLREventObjectData
    {
        /// <summary>
        /// Construct the CLRNamingEventData<br></br>
        /// The <paramref name="actionReference"/> is the class reference to <a href="https://docs.oracle.com/en/java/javase/16/docs/api/java.naming/javax/naming/event/NamingEvent.html">NamingEvent</a>
        /// </summary>
        /// <param name="actionReference">The class reference to <a href="https://docs.oracle.com/en/java/javase/16/docs/api/java.naming/javax/naming/event/NamingEvent.html">NamingEvent</a></param>
        public CLRNamingEventData(JVMInterop.IJavaObject actionReference) : base(actionReference)
        {
        }
        
        /// <summary>
        /// Passes the listener unchanged to the wrapped event's dispatch call, with no type check
        /// on the CLR side.
        /// </summary>
        public void Dispatch(object listener)
        {
            DynEventData.dispatch(listener);
        }
        public object ChangeInfo
        {
            get
            {
                return DynEventData.getChangeInfo();
            }
        }
        public object EventContext
        {
            get
            {
                return DynEventData.getEventContext();
            }
        }
        /// <summary>
        /// Returns the raw int from the Java event without mapping it to a CLR enum.
        /// </summary>
        public int Type
        {
            get
            {
                return DynEventData.getType();
            }
        }
        public object NewBinding
        {
            get
            {
                return DynEventData.getNewBinding();
            }
        }
        public object OldBinding
        {
            get
            {
                return DynEventData.getOldBinding();
            }
        }
        /// <summary>
        /// Uses the Java object's own text, so the output matches what Java code would print.
        /// </summary>
        public override string ToString()
        {
            return DynEventData.toString();
        }
    }
}
