/*
 * Turns a Java-side event object into a .NET delegate of a matching type that forwards each call
 * back to Java. The constructor resolves the delegate type, first from a type name string and
 * otherwise from a bridge type reference. It then binds one of the fixed-arity
 * EmitDelegateInvokedN methods of this instance to that type. Each call boxes arguments where the
 * bridge decides it is needed, converts them to JNI bridge types and invokes DelegateInvoked on
 * the Java object.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Reflection;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    class JCVoidDelegate
    {
        /// <summary>
        /// Delegate bound to this instance; created once in the constructor and exposed through
        /// MyDelegate.
        /// </summary>
        Delegate m_d;
        public Delegate MyDelegate { get => m_d; }

        /// <summary>
        /// Key looked up with J2CBridgeHelper.Get each time a bridge is needed.
        /// </summary>
        long m_bridgeRef;

        IJavaObject m_eventObjRef;

        internal JCVoidDelegate(IJavaObject eventObjRef, long bridgeRef)
        {
            m_eventObjRef = eventObjRef;
            m_bridgeRef = bridgeRef;

            Type handlerType = null;

            var retVal = m_eventObjRef.Invoke("getDelegateTypeName");
            if (retVal != null)
            {
                // the delegate type can be returned as a string
                var strRetVal = (string)((IJavaObject)(retVal)).ToPrimitive();
                if (!string.IsNullOrEmpty(strRetVal))
                {
                    // With throwOnError set, an unknown type name throws here rather than falling
                    // through to the reference lookup.
                    handlerType = Type.GetType(strRetVal, true);
                }
            }

            // Reached when the Java side returns null or an empty name; the type then comes from
            // the bridge by the reference that the getDelegateType result reports.
            if (handlerType == null)
            {
                J2CBridge handlerBridge = J2CBridgeHelper.Get(m_bridgeRef);
                var handlerTypeRef = (long)(((IJavaObject)m_eventObjRef.Invoke("getDelegateType")).Invoke("getReference"));

                handlerType = handlerBridge.GetType(handlerTypeRef).MyTypeRef;
            }
            if (handlerType==null)
                throw new InvalidOperationException("Cannot retrieve delegate type.");

            m_d = JCVoidDelegate.GetDelegate(handlerType, this);
        }

        void EmitDelegateInvokedParams(params object[] param)
        {
            try
            {
                J2CBridge bridge = J2CBridgeHelper.Get(m_bridgeRef);
                // handler can accept boxed types as child of object type (so all), this method boxes if and only if members are not serializable
                var boxedParam = bridge.BoxIfNeeded(param);
                // now call the helper to transform bridged object to JNI bridge types
                var primitiveParam = J2CBridgeHelper.ToJNIBridge(bridge, boxedParam);

                m_eventObjRef.Invoke("DelegateInvoked", primitiveParam);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a Java-side error never propagates to the .NET code
                // that raised the delegate.
                JCLogger.EmitEventLog($"JCVoidDelegate raised an Exception: {ex.ToString()}");
            }
        }

        private static string MethodFromParam(int param)
        {
            return $"EmitDelegateInvoked{param}";
        }

        private static Delegate GetDelegate(Type handlerType, object target)
        {
            var invokeHandler = handlerType.GetMethod("Invoke");

            var delegateParams = invokeHandler.GetParameters();

            // Only void delegates can be bound, since every EmitDelegateInvokedN method returns
            // void.
            if (invokeHandler.ReturnType != null && invokeHandler.ReturnType != typeof(void)) throw new InvalidOperationException($"Event {handlerType.FullName} needs a return type.");

            // Chooses the method by parameter count: a two-parameter delegate binds
            // EmitDelegateInvoked2. Past ten parameters no method matches and GetMethod returns
            // null.
            var invokeMethod = typeof(JCVoidDelegate).GetMethod(JCVoidDelegate.MethodFromParam(delegateParams.Length));

            return Delegate.CreateDelegate(handlerType, target, invokeMethod);
        }

        /// <summary>
        /// Arity overloads zero through ten; each just packs its arguments into the params array
        /// for the shared forwarding path.
        /// </summary>
        public void EmitDelegateInvoked0()
        {
            EmitDelegateInvokedParams();
        }
        public void EmitDelegateInvoked1(object p0)
        {
            EmitDelegateInvokedParams(p0);
        }
        public void EmitDelegateInvoked2(object p0, object p1)
        {
            EmitDelegateInvokedParams(p0, p1);
        }
        public void EmitDelegateInvoked3(object p0, object p1, object p2)
        {
            EmitDelegateInvokedParams(p0, p1, p2);
        }
        public void EmitDelegateInvoked4(object p0, object p1, object p2, object p3)
        {
            EmitDelegateInvokedParams(p0, p1, p2, p3);
        }
        public void EmitDelegateInvoked5(object p0, object p1, object p2, object p3, object p4)
        {
            EmitDelegateInvokedParams(p0, p1, p2, p3, p4);
        }
        public void EmitDelegateInvoked6(object p0, object p1, object p2, object p3, object p4, object p5)
        {
            EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5);
        }
        public void EmitDelegateInvoked7(object p0, object p1, object p2, object p3, object p4, object p5, object p6)
        {
            EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5, p6);
        }
        public void EmitDelegateInvoked8(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7)
        {
            EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5, p6, p7);
        }
        public void EmitDelegateInvoked9(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8)
        {
            EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5, p6, p7, p8);
        }
        public void EmitDelegateInvoked10(object p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9)
        {
            EmitDelegateInvokedParams(p0, p1, p2, p3, p4, p5, p6, p7, p8, p9);
        }
    }
}
