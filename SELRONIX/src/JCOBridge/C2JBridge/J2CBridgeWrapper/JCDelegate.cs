/*
 * Exposes a Java JCDelegate object as a .NET delegate of the type the Java side names. The
 * constructor resolves that type, first by name through Type.GetType and otherwise through the
 * bridge's type table. It then binds the type to the EmitDelegateInvokedN method whose N equals
 * the delegate's parameter count. Each invocation ends in EmitDelegateInvokedParams, which boxes
 * and converts the arguments, calls DelegateInvoked on the Java object and unboxes the result.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Reflection;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    class JCDelegate
    {
        /// <summary>
        /// The delegate handed out through MyDelegate. Its target is this instance, so this object
        /// and its Java reference stay reachable as long as the delegate is.
        /// </summary>
        private Delegate m_d;
        /// <summary>
        /// Bridge reference, resolved to a J2CBridge through J2CBridgeHelper.Get each time it is
        /// used.
        /// </summary>
        private long m_bridgeRef;

        private IJavaObject m_eventObjRef;

        internal JCDelegate(IJavaObject eventObjRef, long bridgeRef)
        {
            m_eventObjRef = eventObjRef;
            m_bridgeRef = bridgeRef;

            Type delType = null;
            // preferring byName instead of Reflection
            var res = m_eventObjRef.Invoke("getDelegateTypeName");
            if (res != null)
            {
                var name = (string)((IJavaObject)res).ToPrimitive();
                // A null or empty name falls through to the reference lookup below. A non-empty
                // name that does not load makes Type.GetType throw, because throwOnError is true.
                if (!string.IsNullOrEmpty(name))
                    delType = Type.GetType(name, true);
            }
            // Reached when the Java side gives no type name. getDelegateType returns a JCType
            // proxy, and its reference is looked up in the bridge.
            if (delType == null)
            {
                var bridge = J2CBridgeHelper.Get(m_bridgeRef);
                long lRef = (long)((IJavaObject)m_eventObjRef.Invoke("getDelegateType")).Invoke("getReference");
                delType = bridge.GetType(lRef).MyTypeRef;
            }

            if (delType == null) throw new InvalidOperationException("Cannot retrieve delegate type.");

            m_d = JCDelegate.GetDelegate(delType, this);

        }

        /// <summary>
        /// Any exception is logged and ends in a null return, so whoever invokes the delegate never
        /// sees it. This includes exceptions from the Java side and the failure when the bridge
        /// reference no longer resolves and the null bridge is used inside the try.
        /// </summary>
        private object EmitDelegateInvokedParams(params object[] param)
        {
            try
            {
                JCLogger.EmitEventLog($"EmitDelegateInvoked for {m_eventObjRef.JniClassName}");
                J2CBridge bridge = J2CBridgeHelper.Get(m_bridgeRef);
                var boxedParams = bridge.BoxIfNeeded(param);
                var convParams = J2CBridgeHelper.ToJNIBridge(bridge, boxedParams);
                var result = m_eventObjRef.Invoke("DelegateInvoked", convParams);
                return bridge.UnboxIfNeeded(result);
            }
            catch (Exception ex)
            {
                JCLogger.EmitEventLog($"JCDelegate raised an Exception: {ex.ToString()}");
            }
            return null;
        }

        private static string MethodFromParam(int param)
        {
            return "EmitDelegateInvoked" + param;
        }

        /// <summary>
        /// Finds EmitDelegateInvokedN by the parameter count of the delegate's Invoke method, so
        /// only delegates with zero to ten parameters find a method. With more, GetMethod returns
        /// null and CreateDelegate throws. The bound method takes and returns object, so the
        /// delegate's signature must be compatible with that for CreateDelegate to succeed.
        /// </summary>
        private static Delegate GetDelegate(Type handlerType, object target)
        {
            var mi = handlerType.GetMethod("Invoke");
            var pi = mi.GetParameters();

            // The delegate returns what Java's DelegateInvoked returns, so it must have a return type (object binds to EmitDelegateInvokedN).
            if (mi.ReturnType == null || mi.ReturnType == typeof(void))
                throw new InvalidOperationException(string.Format("Event {0} needs a return type.",
                    handlerType.FullName));

            var delBind = typeof(JCDelegate).GetMethod(
                MethodFromParam(pi.Length));

            return Delegate.CreateDelegate(handlerType, target, delBind);

        }

        /// <summary>
        /// Fixed-arity entry points that GetDelegate binds to by name. Each forwards its arguments
        /// in order to EmitDelegateInvokedParams, so their names and object parameters must stay as
        /// they are.
        /// </summary>
        public object EmitDelegateInvoked0()
        {
            return EmitDelegateInvokedParams();
        }

        public object EmitDelegateInvoked1(object p0)
        {
            return EmitDelegateInvokedParams(p0);
        }

        public object EmitDelegateInvoked2(object p0, object p1)
        {
            return EmitDelegateInvokedParams(p0, p1);
        }

        public object EmitDelegateInvoked3(object p0, object p1, object p2)
        {
            return EmitDelegateInvokedParams(p0, p1, p2);
        }

        public object EmitDelegateInvoked4(object p0, object p1, object p2, object p3)
        {
            return EmitDelegateInvokedParams(p0, p1, p2, p3);
        }

        public object EmitDelegateInvoked5(object p0, object p1, object p2, object p3, object p4)
        {
            return EmitDelegateInvokedParams(p0, p1, p2, p3, p4);
        }

        public object EmitDelegateInvoked6(object p0, object p1, object p2, object p3, object p4, object p5)
        {
            return EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5);
        }

        public object EmitDelegateInvoked7(object p0, object p1, object p2, object p3, object p4, object p5, object p6)
        {
            return EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5, p6);
        }

        public object EmitDelegateInvoked8(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7)
        {
            return EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5, p6, p7);
        }

        public object EmitDelegateInvoked9(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8)
        {
            return EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5, p6, p7, p8);
        }

        public object EmitDelegateInvoked10(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9)
        {
            return EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9);
        }

        public Delegate MyDelegate { get { return m_d; } }

    }
}
