/*
 * Wraps a Java naming exception event for .NET callers. Each member is routed to the same-named
 * call on the inherited DynEventData, with no state or conversion of its own.
 */
using System;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    /// <summary>
    /// Wrapper class for <see href="https://docs.oracle.com/en/java/javase/11/docs/api/java.naming/javax/naming/event/NamingExceptionEvent.html">javax.naming.event.NamingExceptionEvent</see>
    /// </summary>
    public sealed class CLRNamingExceptionEventData : CLREventObjectData
    {
        public CLRNamingExceptionEventData(IJavaObject actionReference) : base(actionReference)
        {
        }

        /// <summary>
        /// The listener object is passed to the Java side untouched, and no type check is made
        /// here.
        /// </summary>
        public void Dispatch(System.Object listener) { DynEventData.dispatch(listener); }
        public System.Object EventContext { get { return DynEventData.getEventContext(); } }
        public System.Object Exception { get { return DynEventData.getException(); } }
        public override string ToString() { return DynEventData.toString(); }
    }
}
