/*
 * Lets a Java event object receive .NET events. GetEventHandler builds a delegate of the event's
 * handler type, bound to the EmitEventN method that matches its parameter count, with a
 * JCEventHandler as target. Each call boxes and converts the arguments, invokes EventRaised on the
 * Java object and returns the unboxed result.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Reflection;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    class JCEventHandler
    {
        /// <summary>
        /// Resolved to the bridge on every event through J2CBridgeHelper.Get, not held as a bridge
        /// instance.
        /// </summary>
        private long m_bridgeRef;

        private IJavaObject m_eventObjRef;

        internal JCEventHandler(IJavaObject eventObjRef, long bridgeRef)
        {
            m_eventObjRef = eventObjRef;
            m_bridgeRef = bridgeRef;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so the .NET code raising the event receives null
        /// instead of an exception. The same happens when the bridge reference no longer resolves,
        /// since the null bridge fails inside the try.
        /// </summary>
        private object EmitEventParams(params object[] param)
        {
            try
            {
                JCLogger.EmitEventLog($"EmitEvent for {m_eventObjRef.JniClassName}");
                J2CBridge bridge = J2CBridgeHelper.Get(m_bridgeRef);
                var boxedParams = bridge.BoxIfNeeded(param);
                var convParams = J2CBridgeHelper.ToJNIBridge(bridge, boxedParams);
                var result = m_eventObjRef.Invoke("EventRaised", convParams);
                return bridge.UnboxIfNeeded(result);
            }
            catch (Exception ex)
            {
                JCLogger.EmitEventLog($"JCEventHandler raised an Exception: {ex.ToString()}");
            }
            return null;
        }

        private static string MethodFromParam(int param)
        {
            return "EmitEvent" + param;
        }

        /// <summary>
        /// target must be a JCEventHandler, because the bound EmitEventN is an instance method of
        /// this class and CreateDelegate rejects other targets. eventName appears only in the error
        /// text. A handler type with more than ten parameters finds no EmitEventN, and
        /// CreateDelegate then throws.
        /// </summary>
        public static Delegate GetEventHandler(String eventName, Type handlerType, object target)
        {
            var mi = handlerType.GetMethod("Invoke");
            var pi = mi.GetParameters();

            // The handler returns what Java's EventRaised returns, so the event must have a return type (object binds to EmitEventN).
            if (mi.ReturnType == null || mi.ReturnType == typeof(void))
                throw new InvalidOperationException(string.Format("Event {0} needs a return type.",
                    eventName));

            var delBind = typeof(JCEventHandler).GetMethod(
                MethodFromParam(pi.Length));

            return Delegate.CreateDelegate(handlerType, target, delBind);

        }

        /// <summary>
        /// Entry points looked up by name in GetEventHandler. Each passes its arguments in order to
        /// EmitEventParams.
        /// </summary>
        public object EmitEvent0()
        {
            return EmitEventParams();
        }

        public object EmitEvent1(object p0)
        {
            return EmitEventParams(p0);
        }

        public object EmitEvent2(object p0, object p1)
        {
            return EmitEventParams(p0, p1);
        }

        public object EmitEvent3(object p0, object p1, object p2)
        {
            return EmitEventParams(p0, p1, p2);
        }

        public object EmitEvent4(object p0, object p1, object p2, object p3)
        {
            return EmitEventParams(p0, p1, p2, p3);
        }

        public object EmitEvent5(object p0, object p1, object p2, object p3, object p4)
        {
            return EmitEventParams(p0, p1, p2, p3, p4);
        }

        public object EmitEvent6(object p0, object p1, object p2, object p3, object p4, object p5)
        {
            return EmitEventParams(p0, p1, p2, p3, p4, p5);
        }

        public object EmitEvent7(object p0, object p1, object p2, object p3, object p4, object p5, object p6)
        {
            return EmitEventParams(p0, p1, p2, p3, p4, p5, p6);
        }

        public object EmitEvent8(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7)
        {
            return EmitEventParams(p0, p1, p2, p3, p4, p5, p6, p7);
        }

        public object EmitEvent9(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8)
        {
            return EmitEventParams(p0, p1, p2, p3, p4, p5, p6, p7, p8);
        }

        public object EmitEvent10(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9)
        {
            return EmitEventParams(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9);
        }
    }
}
