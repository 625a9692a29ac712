/*
 * Wraps one .NET object and drives it by member name through reflection. Invoke, Get and Set act
 * either on the wrapped object or, when onType is set, on the System.Type that describes it, and
 * every returned value passes through BoxIfNeeded of the bridge found by MyBridgeRef. Method calls
 * first try Type.InvokeMember; on any failure not thrown by the target itself they fall back to
 * getMethodInfo, which picks an overload by argument types, then by name, then by parameter count.
 * Event registrations keep their delegates in m_events so the same instance can be removed later.
 * Enumeration uses numeric handles kept in m_enumerators under m_lock: a caller creates a handle,
 * alternates HasNext and Next, then releases it.
 */
using System;
using System.Collections;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Text;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    // Proxy class maintaining the instance reference on C# side
    internal class JCObject
    {
        /// <summary>
        /// Records what a registered event was wired with. The registration methods set one of the
        /// two handler fields and null the other, and delegateRef is the delegate actually added to
        /// the event.
        /// </summary>
        struct EventHandlerParams
        {
            public JCEventHandler pointedObject;
            public JCVoidEventHandler voidPointedObject;
            public Delegate delegateRef;
        }

        /// <summary>
        /// Source of enumerator handles. It is incremented before use, so the first handle is 1, 0
        /// is never handed out, and a released handle is not issued again.
        /// </summary>
        long m_internalCounter = 0;
        /// <summary>
        /// Guards m_enumerators only. m_events and the reflection calls run without it.
        /// </summary>
        Object m_lock = new object();
        /// <summary>
        /// Taken from the wrapped object at construction, or on first use if the object was null
        /// then.
        /// </summary>
        Type m_typeRef = null;
        long m_myRef;
        long m_bridgeRef;
        object m_objectRef = null;
        Dictionary<string, EventHandlerParams> m_events = new Dictionary<string, EventHandlerParams>();
        /// <summary>
        /// Maps handles from CreateEnumerator to live enumerators. Each enumerator keeps its own
        /// position, so several walks over the same object can run side by side.
        /// </summary>
        Dictionary<long, IEnumerator> m_enumerators = new Dictionary<long, IEnumerator>();

        internal JCObject(long bridgeref, long myref, object obj)
        {
            m_myRef = myref;
            m_bridgeRef = bridgeref;
            m_objectRef = obj;
            if (obj != null) 
            {
                m_typeRef = m_objectRef.GetType();
            }
        }

        internal long MyRef { get { return m_myRef; } }

        internal long MyBridgeRef { get { return m_bridgeRef; } }

        internal object MyObjectRef 
        {
            get { return m_objectRef; }
            // Once m_typeRef is set, replacing the object does not refresh it, so lookups keep
            // using the earlier type.
            set { m_objectRef = value; }
        }

        internal Type MyTypeRef { get { return m_typeRef; } }

        /// <summary>
        /// Used when onType is set. Members are then looked up on System.Type itself and invoked
        /// with m_typeRef as the target, for example calling GetMethods on the wrapped object's
        /// type.
        /// </summary>
        static Type m_TypeType = typeof(System.Type);
        // Method which will invoke method on the proxy class
        public object Invoke(bool onType, string methodName, params object[] param)
        {
            if (m_objectRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            // Covers an object assigned through MyObjectRef after being constructed with null.
            if (m_typeRef == null)
            {
                m_typeRef = m_objectRef.GetType();
            }

            JCLogger.EmitEventLog(String.Format("Invoke instance method {0} on {1}", methodName, this.m_typeRef));

            bool hasRefOut = false;
            // o is the argument array passed to reflection; hasRefOut tells whether
            // some entries need writing back after the call.
            object[] o = J2CBridgeHelper.Buildparam(param, ref hasRefOut);
            object ret = null;

            // The outer handler unwraps TargetInvocationException raised by the fallback
            // MethodInfo.Invoke calls. The inner handlers unwrap those raised by InvokeMember.
            try
            {
                if (onType)
                {
                    try
                    {
                        ret = m_TypeType.InvokeMember(methodName,
                                        BindingFlags.Public |
                                        BindingFlags.Instance |
                                        BindingFlags.InvokeMethod,
                                        null,
                                        m_typeRef,
                                        o);
                    }
                    catch (TargetInvocationException e)
                    {
                        if (e.InnerException != null)
                        {
                            // Rethrows what the target method itself threw, so the caller sees the
                            // real exception type. A sibling catch clause does not catch an
                            // exception thrown here, so no fallback lookup runs for it.
                            throw e.InnerException;
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (Exception)
                    {
                        // Any other InvokeMember failure, such as a missing or ambiguous match,
                        // retries with the looser matching of getMethodInfo. If that also finds
                        // nothing, it throws InvalidFilterCriteriaException.
                        ret = getMethodInfo(m_TypeType, BindingFlags.Public | BindingFlags.Instance, methodName, o).Invoke(m_typeRef, o);
                    }
                }
                else
                {
                    try
                    {
                        ret = m_typeRef.InvokeMember(methodName,
                                        BindingFlags.Public |
                                        BindingFlags.Instance |
                                        BindingFlags.InvokeMethod,
                                        null,
                                        m_objectRef,
                                        o);
                    }
                    catch (TargetInvocationException e)
                    {
                        if (e.InnerException != null)
                        {
                            throw e.InnerException;
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (Exception)
                    {
                        ret = getMethodInfo(m_typeRef, BindingFlags.Public | BindingFlags.Instance, methodName, o).Invoke(m_objectRef, o);
                    }
                }
            }
            catch (TargetInvocationException e)
            {
                if (e.InnerException != null)
                {
                    throw e.InnerException;
                }
                else
                {
                    throw;
                }
            }

            if (hasRefOut)
            {
                // Copies the values that ref or out parameters left in o back into the caller's
                // param entries. This is skipped when Buildparam reported none.
                J2CBridgeHelper.Unbuildparam(param, o);
            }

            // The bridge is looked up by its reference id on every call, and its BoxIfNeeded
            // decides the form in which the result is returned.
            var bridge = J2CBridgeHelper.Get(this.MyBridgeRef);
            return bridge.BoxIfNeeded(ret);
        }

        // Method which will get a field or property value on the proxy class
        public object Get(bool onField, bool onType, string fieldName)
        {
            if (this.m_objectRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            if (this.m_typeRef == null)
            {
                m_typeRef = m_objectRef.GetType();
            }

            JCLogger.EmitEventLog(String.Format("Get instance get {0} on {1}", fieldName, this.m_typeRef));

            object ret = null;
            try
            {
                if (onType)
                {
                    // Only GetField or GetProperty is passed, with no lookup flags. In that case
                    // reflection adds Public, Instance and Static itself, so static members of the
                    // target type are found too.
                    ret = m_TypeType.InvokeMember(fieldName,
                                    (onField ? BindingFlags.GetField : BindingFlags.GetProperty),
                                    null,
                                    m_typeRef,
                                    null);
                }
                else
                {
                    ret = this.m_typeRef.InvokeMember(fieldName,
                                    (onField ? BindingFlags.GetField : BindingFlags.GetProperty),
                                    null,
                                    m_objectRef,
                                    null);
                }
            }
            catch (TargetInvocationException e)
            {
                if (e.InnerException != null)
                {
                    throw e.InnerException;
                }
                else
                {
                    throw;
                }
            }

            var bridge = J2CBridgeHelper.Get(this.MyBridgeRef);
            return bridge.BoxIfNeeded(ret);
        }

        // Method which will set a field or property value on the proxy class
        public void Set(bool onField, bool onType, string fieldName, object value)
        {
            if (this.m_objectRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            if (this.m_typeRef == null)
            {
                m_typeRef = m_objectRef.GetType();
            }

            JCLogger.EmitEventLog(String.Format("Set instance set {0} on {1}", fieldName, this.m_typeRef));

            // A field or property setter takes the new value as its only argument.
            object[] setter = new object[] { value };

            try
            {
                if (onType)
                {
                    m_TypeType.InvokeMember(fieldName,
                                    (onField ? BindingFlags.SetField : BindingFlags.SetProperty),
                                    null,
                                    m_typeRef,
                                    setter);
                }
                else
                {
                    this.m_typeRef.InvokeMember(fieldName,
                                    (onField ? BindingFlags.SetField : BindingFlags.SetProperty),
                                    null,
                                    m_objectRef,
                                    setter);
                }
            }
            catch (TargetInvocationException e)
            {
                if (e.InnerException != null)
                {
                    throw e.InnerException;
                }
                else
                {
                    throw;
                }
            }
        }

        public void RegisterVoidEvent(string eventName, IJavaObject callbackRef)
        {
            if (this.m_objectRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            if (this.m_typeRef == null)
            {
                m_typeRef = m_objectRef.GetType();
            }

            // m_events is shared with RegisterEvent, so a name registered by either method is
            // rejected by both.
            if (m_events.ContainsKey(eventName)) throw new InvalidOperationException(String.Format("Event {0} was previously registered.", eventName));

            JCLogger.EmitEventLog(String.Format("Registering instance event {0} on {1}", eventName, this.m_typeRef));

            // Static events are included. For those, the add and remove methods ignore the target
            // passed to Invoke.
            EventInfo ei = this.m_typeRef.GetEvent(eventName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
            // Get an EventHandler for our JavaEventProxy
            JCVoidEventHandler proxy = new JCVoidEventHandler(callbackRef, MyBridgeRef);
            // The delegate is built for the event's own handler type so that the add method
            // accepts it.
            Delegate eDele = JCVoidEventHandler.GetEventHandler(eventName, ei.EventHandlerType, proxy);

            EventHandlerParams ehParam;
            ehParam.pointedObject = null;
            ehParam.voidPointedObject = proxy;
            ehParam.delegateRef = eDele;

            // The delegate is stored so that unregistering passes the same instance, because event
            // removal matches handlers by delegate equality. The entry is recorded before the add
            // call runs.
            m_events.Add(eventName, ehParam);
            // Add a listener through reflection
            ei.GetAddMethod().Invoke(m_objectRef, new object[] { eDele });
        }

        public void RegisterEvent(string eventName, IJavaObject callbackRef)
        {
            if (this.m_objectRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            if (this.m_typeRef == null)
            {
                this.m_typeRef = this.m_objectRef.GetType();
            }

            if (m_events.ContainsKey(eventName)) throw new InvalidOperationException(String.Format("Event {0} was previously registered.", eventName));

            JCLogger.EmitEventLog(String.Format("Registering instance event {0} on {1}", eventName, this.m_typeRef));

            EventInfo ei = this.m_typeRef.GetEvent(eventName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
            // Get an EventHandler for our JavaEventProxy
            JCEventHandler proxy = new JCEventHandler(callbackRef, MyBridgeRef);
            Delegate eDele = JCEventHandler.GetEventHandler(eventName, ei.EventHandlerType, proxy);

            EventHandlerParams ehParam;
            ehParam.pointedObject = proxy;
            ehParam.voidPointedObject = null;
            ehParam.delegateRef = eDele;

            m_events.Add(eventName, ehParam);
            // Add a listener through reflection
            ei.GetAddMethod().Invoke(m_objectRef, new object[] { eDele });
        }

        public void UnregisterVoidEvent(string eventName)
        {
            if (this.m_objectRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            if (this.m_typeRef == null)
            {
                m_typeRef = m_objectRef.GetType();
            }

            if (!m_events.ContainsKey(eventName)) throw new InvalidOperationException(String.Format("Event {0} was not previously registered.", eventName));

            JCLogger.EmitEventLog(String.Format("Unregistering instance event {0} on {1}", eventName, this.m_typeRef));

            EventInfo ei = this.m_typeRef.GetEvent(eventName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);

            // Remove a listener through reflection
            ei.GetRemoveMethod().Invoke(m_objectRef, new object[] { m_events[eventName].delegateRef });

            // The entry is dropped only after the remove call returns, so a remove that throws
            // leaves the name registered.
            m_events.Remove(eventName);
        }
        /// <summary>
        /// Does the same as UnregisterVoidEvent. Because both share m_events, either method removes
        /// an event registered by either kind.
        /// </summary>
        public void UnregisterEvent(string eventName)
        {
            if (this.m_objectRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            if (this.m_typeRef == null)
            {
                this.m_typeRef = this.m_objectRef.GetType();
            }

            if (!m_events.ContainsKey(eventName)) throw new InvalidOperationException(String.Format("Event {0} was not previously registered.", eventName));

            JCLogger.EmitEventLog(String.Format("Unregistering instance event {0} on {1}", eventName, this.m_typeRef));

            EventInfo ei = this.m_typeRef.GetEvent(eventName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);

            // Remove a listener through reflection
            ei.GetRemoveMethod().Invoke(m_objectRef, new object[] { m_events[eventName].delegateRef });

            m_events.Remove(eventName);
        }

        public long CreateEnumerator()
        {
            long enumRef;
            IEnumerator enumerator;
            try
            {
                Monitor.Enter(m_lock);

                // A null or non-enumerable object gets the enumerator of an empty list. The handle
                // is still valid, and HasNext on it returns false at once.
                IEnumerable enumerable = this.m_objectRef as IEnumerable;
                if (enumerable == null) enumerable = new List<object>();

                enumerator = enumerable.GetEnumerator();
                // The handle is issued and stored while the lock is held, so HasNext and Next can
                // find it as soon as this method returns.
                enumRef = Interlocked.Increment(ref m_internalCounter);
                m_enumerators.Add(enumRef, enumerator);
                // A new enumerator already stands before its first element, so one that cannot
                // Reset (an iterator method, a query) is used as it is.
                try { enumerator.Reset(); } catch (NotSupportedException) { }
            }
            finally
            {
                Monitor.Exit(m_lock);
            }
            return enumRef;
        }

        /// <summary>
        /// Removing an unknown handle does nothing; a removed enumerator is disposed.
        /// </summary>
        public void ReleaseEnumerator(long enumRef)
        {
            try
            {
                Monitor.Enter(m_lock);
                if (m_enumerators.Remove(enumRef, out IEnumerator enumerator)) (enumerator as IDisposable)?.Dispose();
            }
            finally
            {
                Monitor.Exit(m_lock);
            }
        }

        /// <summary>
        /// Returns null for an unknown or already released handle instead of throwing.
        /// </summary>
        public IEnumerator GetEnumerator(long enumRef)
        {
            IEnumerator enumerator = null;

            try
            {
                Monitor.Enter(m_lock);
                m_enumerators.TryGetValue(enumRef, out enumerator);
            }
            finally
            {
                Monitor.Exit(m_lock);
            }
            return enumerator;
        }

        /// <summary>
        /// Advances the enumerator, because MoveNext runs on every call. A caller must call HasNext
        /// exactly once before each Next, since two calls in a row skip an element. For two items
        /// the sequence is: HasNext true, Next gives the first, HasNext true, Next gives the
        /// second, HasNext false. An unknown handle returns false.
        /// </summary>
        public bool HasNext(long enumRef)
        {
            IEnumerator enumerator = null;
            try
            {
                Monitor.Enter(m_lock);
                if (m_enumerators.TryGetValue(enumRef, out enumerator))
                {
                    return enumerator.MoveNext();
                }
                return false;
            }
            finally
            {
                Monitor.Exit(m_lock);
            }
        }

        /// <summary>
        /// Reads Current without advancing, so repeated calls return the same element until HasNext
        /// moves on. An unknown handle gives null, the same as a null element.
        /// </summary>
        public object Next(long enumRef)
        {
            IEnumerator enumerator = null;
            try
            {
                Monitor.Enter(m_lock);
                m_enumerators.TryGetValue(enumRef, out enumerator);
            }
            finally
            {
                Monitor.Exit(m_lock);
            }
            // Only the handle lookup is under the lock. Current and boxing run outside it.
            if (enumerator == null) return null;

            var bridge = J2CBridgeHelper.Get(this.MyBridgeRef);
            return bridge.BoxIfNeeded(enumerator.Current);
        }
        public object Clone()
        {
            object obj = null;
            ICloneable cloneable = m_objectRef as ICloneable;
            // A null wrapped object also fails the cast and lands here. m_typeRef may then be
            // null, and the type name prints as empty.
            if (cloneable == null)
            {
                throw new InvalidCastException(String.Format("{0} does not support ICloneable", this.m_typeRef?.FullName));
            }
            obj = cloneable.Clone();
            var bridge = J2CBridgeHelper.Get(this.MyBridgeRef);
            return bridge.BoxIfNeeded(obj);
        }

        public override bool Equals(object obj)
        {
            var bridge = J2CBridgeHelper.Get(this.MyBridgeRef);
            // The argument may arrive in the bridge's boxed form, so it is unboxed before
            // comparing.
            object toCompare = bridge.UnboxIfNeeded(obj);
            // The two-argument Equals is the static object.Equals: true when both are null, false
            // when only one is, and otherwise the wrapped object's own Equals decides.
            return Equals(MyObjectRef, toCompare);
        }

        // Helper method to figure out which method to call
        private static MethodInfo getMethodInfo(Type invokeType, BindingFlags flags, string method, object[] args)
        {
            MethodInfo ret = null;
            bool hasNull = false;

            // A null argument leaves its slot in argTypes null and sets hasNull, because a null
            // has no runtime type to match on.
            Type[] argTypes = new Type[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == null)
                {
                    hasNull = true;
                }
                else
                {
                    argTypes[i] = args[i].GetType();
                }
            }

            //try to find the method directly
            if (!hasNull)
            {
                // With no null arguments, the default binder searches for an overload suited to
                // the runtime argument types.
                ret = invokeType.GetMethod(method, flags, null, argTypes, null);
            }

            if (ret == null)
            {
                //find a method with that name and same parameters count
                IList<MethodInfo> candidateByName = new List<MethodInfo>();
                foreach (MethodInfo mi in invokeType.GetMethods(flags))
                {
                    if (mi.Name == method)
                    {
                        candidateByName.Add(mi);
                    }
                }

                // A single method of that name is returned whatever its parameter count. A wrong
                // count then fails when the caller invokes it.
                if (candidateByName.Count == 0)
                {
                    //there is no valid method
                    ret = null;
                }
                else if (candidateByName.Count == 1)
                {
                    //there is a unique method with the same name
                    ret = candidateByName[0];
                }
                else
                {
                    //we need to look on number of parameters
                    IList<MethodInfo> candidateByParams = new List<MethodInfo>();
                    foreach (MethodInfo mi in candidateByName)
                    {
                        ParameterInfo[] parameters = mi.GetParameters();
                        // Overloads are narrowed only by count, not by type. For example,
                        // Foo(int), Foo(string) and Foo(int, int) called with one null argument
                        // leave two candidates and throw; called with (null, 5) they leave
                        // Foo(int, int).
                        if (args.Length == parameters.Length)
                        {
                            candidateByParams.Add(mi);
                        }
                    }

                    if (candidateByParams.Count == 0)
                    {
                        //there is no valid method
                        ret = null;
                    }
                    else if (candidateByParams.Count == 1)
                    {
                        //there is a unique method
                        ret = candidateByParams[0];
                    }
                    else
                    {
                        //We really have multiple overloads
                        StringBuilder sb = new StringBuilder();
                        // The message lists argument values when a null is present, because
                        // argTypes has gaps then, and lists argument types otherwise.
                        if (hasNull)
                        {
                            //has null
                            foreach (object o in args)
                            {
                                sb.AppendFormat("{0} ", o != null ? o : "null");
                            }
                        }
                        else
                        {
                            //all known types
                            foreach (Type t in argTypes)
                            {
                                sb.AppendFormat("{0} ", t);
                            }
                        }

                        sb.AppendLine("Found the following overloads: ");
                        foreach (MethodInfo mi in candidateByParams)
                        {
                            sb.AppendLine(MethodSignature(mi));
                        }

                        throw new InvalidFilterCriteriaException(String.Format("Unable to find a unique public instance method named {0} with args: {1}", method, sb.ToString()));
                    }
                }
            }

            //after all the searches, no method found!
            if (ret == null)
            {
                // Reached when no method has the name, or when several overloads exist and none
                // takes this many arguments.
                StringBuilder sb = new StringBuilder();
                if (hasNull)
                {
                    //has null
                    foreach (object o in args)
                    {
                        sb.AppendFormat("{0} ", o != null ? o : "null");
                    }
                }
                else
                {
                    //all known types
                    foreach (Type t in argTypes)
                    {
                        sb.AppendFormat("{0} ", t);
                    }
                }
                throw new InvalidFilterCriteriaException(String.Format("Unable to find a public instance method named {0} with args: {1}", method, sb.ToString()));
            }

            return ret;
        }

        // Helper method to get a method signature
        private static string MethodSignature(MethodInfo mi)
        {
            // Builds text such as Int32 Foo(String s,Int32 n): short type names, parameter names,
            // commas without spaces.
            List<string> paramStrings = new List<string>();
            foreach (ParameterInfo info in mi.GetParameters())
            {
                paramStrings.Add(String.Format("{0} {1}", info.ParameterType.Name, info.Name));
            }

            return String.Format("{0} {1}({2})", mi.ReturnType.Name, mi.Name, String.Join(",", paramStrings.ToArray()));
        }
    }
}
