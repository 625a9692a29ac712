/*
 * Lets a Java object receive .NET events. GetEventHandler builds a delegate of the event's handler
 * type bound to one of the EmitEventN methods of a given target, chosen by parameter count. When
 * the event fires, the bound method collects its arguments, has the bridge box and convert them to
 * JNI bridge types, and calls EventRaised on the stored Java object. Unlike the delegate wrapper,
 * the handler type is supplied by the caller rather than asked from Java.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Reflection;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    class JCVoidEventHandler
    {
        /// <summary>
        /// Bridge key resolved through J2CBridgeHelper.Get at each event, not at construction.
        /// </summary>
        long m_bridgeRef;

        IJavaObject m_eventObjRef;

        internal JCVoidEventHandler(IJavaObject eventObjRef, long bridgeRef)
        {
            m_eventObjRef = eventObjRef;
            m_bridgeRef = bridgeRef;
        }

        void EmitEventParams(params object[] param)
        {
            try
            {
                J2CBridge bridge = J2CBridgeHelper.Get(m_bridgeRef);
                // handler can accept boxed types as child of object type (so all), this method boxes if and only if members are not serializable
                var boxedParam = bridge.BoxIfNeeded(param);
                // now call the helper to transform bridged object to JNI bridge types
                var primitiveParam = J2CBridgeHelper.ToJNIBridge(bridge, boxedParam);

                m_eventObjRef.Invoke("EventRaised", primitiveParam);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failing Java listener does not break
                // the .NET event raise.
                JCLogger.EmitEventLog($"JCVoidEventHandler raised an Exception: {ex.ToString()}");
            }
        }

        private static string MethodFromParam(int param)
        {
            return $"EmitEvent{param}";
        }

        /// <summary>
        /// The target must be a JCVoidEventHandler for binding to succeed, since the chosen method
        /// is an instance method of this type; eventName is used only in the error message.
        /// </summary>
        public static Delegate GetEventHandler(string eventName, Type handlerType, object target)
        {
            var invokeHandler = handlerType.GetMethod("Invoke");

            var eventParams = invokeHandler.GetParameters();

            if (invokeHandler.ReturnType != null && invokeHandler.ReturnType != typeof(void)) throw new InvalidOperationException($"Event {eventName} needs a return type.");

            // An EventHandler-style handler with sender and args has two parameters and binds
            // EmitEvent2; handlers with more than ten parameters find no method.
            var invokeMethod = typeof(JCVoidEventHandler).GetMethod(JCVoidEventHandler.MethodFromParam(eventParams.Length));

            return Delegate.CreateDelegate(handlerType, target, invokeMethod);
        }

        /// <summary>
        /// Each overload forwards its arguments in order to EmitEventParams.
        /// </summary>
        public void EmitEvent0()
        {
            EmitEventParams();
        }
        public void EmitEvent1(object p0)
        {
            EmitEventParams(p0);
        }
        public void EmitEvent2(object p0, object p1)
        {
            EmitEventParams(p0, p1);
        }
        public void EmitEvent3(object p0, object p1, object p2)
        {
            EmitEventParams(p0, p1, p2);
        }
        public void EmitEvent4(object p0, object p1, object p2, object p3)
        {
            EmitEventParams(p0, p1, p2, p3);
        }
        public void EmitEvent5(object p0, object p1, object p2, object p3, object p4)
        {
            EmitEventParams(p0, p1, p2, p3, p4);
        }
        public void EmitEvent6(object p0, object p1, object p2, object p3, object p4, object p5)
        {
            EmitEventParams(p0, p1, p2, p3, p4, p5);
        }
        public void EmitEvent7(object p0, object p1, object p2, object p3, object p4, object p5, object p6)
        {
            EmitEventParams(p0, p1, p2, p3, p4, p5, p6);
        }
        public void EmitEvent8(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7)
        {
            EmitEventParams(p0, p1, p2, p3, p4, p5, p6, p7);
        }
        public void EmitEvent9(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8)
        {
            EmitEventParams(p0, p1, p2, p3, p4, p5, p6, p7, p8);
        }
        public void EmitEvent10(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9)
        {
            EmitEventParams(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9);
        }
    }
}
