/*
 * Wraps a System.Type and reaches the public static members of the described type by name through
 * reflection. With onType set, it instead calls methods or reads and writes properties of the
 * System.Type object itself, such as its Name or GetMethods. Invoke first tries Type.InvokeMember;
 * on failures not raised by the target it falls back to getMethodInfo, which resolves an overload
 * by types, name and parameter count. Arguments pass through J2CBridgeHelper.Buildparam, ref or
 * out results are copied back with Unbuildparam, and every result goes through BoxIfNeeded of the
 * bridge found by MyBridgeRef.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    // Proxy class maintaining the type reference on C# side
    internal class JCType
    {
        long m_myRef;
        long m_bridgeRef;
        /// <summary>
        /// The described type. When it is null, every member call throws InvalidOperationException.
        /// </summary>
        private Type m_typeRef;

        internal JCType(long bridgeref, long myref, Type obj)
        {
            m_myRef = myref;
            m_bridgeRef = bridgeref;
            m_typeRef = obj;
        }

        internal long MyRef { get { return m_myRef; } }

        internal long MyBridgeRef { get { return m_bridgeRef; } }

        internal Type MyTypeRef { get { return m_typeRef; } }

        /// <summary>
        /// Lookup type for onType calls, where m_typeRef becomes the instance on which the members
        /// of Type run.
        /// </summary>
        private static readonly Type m_TypeType = typeof(Type);

        // Method which will invoke method on the proxy class
        public object Invoke(bool onType, string methodName, params object[] param)
        {
            if (m_typeRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            JCLogger.EmitEventLog(String.Format("Invoke {0} method {1} on {2}", onType ? "Type" : "static", methodName, m_typeRef));

            bool hasRefOut = false;
            object[] o = J2CBridgeHelper.Buildparam(param, ref hasRefOut);
            object ret = null;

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
                            // Rethrows the target's own exception unwrapped. A sibling catch
                            // clause does not catch it, so the fallback does not run for it.
                            throw e.InnerException;
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (Exception)
                    {
                        // Any other lookup failure retries through getMethodInfo over the public
                        // instance methods of Type.
                        ret = getMethodInfo(m_TypeType, BindingFlags.Public | BindingFlags.Instance, methodName, o).Invoke(m_typeRef, o);
                    }
                }
                else
                {
                    try
                    {
                        // The target is null and only public static methods are searched, so
                        // instance methods of the described type cannot be reached on this path.
                        ret = m_typeRef.InvokeMember(methodName,
                                        BindingFlags.Public |
                                        BindingFlags.Static |
                                        BindingFlags.InvokeMethod,
                                        null,
                                        null,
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
                        // The fallback also invokes with a null target, matching the static flags
                        // used for its lookup.
                        ret = getMethodInfo(m_typeRef, BindingFlags.Public | BindingFlags.Static, methodName, o).Invoke(null, o);
                    }
                }
            }
            catch (TargetInvocationException e)
            {
                // Unwraps exceptions from the fallback MethodInfo.Invoke calls, which run outside
                // the inner handlers.
                if (e.InnerException != null)
                {
                    throw e.InnerException;
                }
                else
                {
                    throw;
                }
            }

            // Writes ref and out results from o back into param, only when Buildparam flagged any.
            if (hasRefOut) J2CBridgeHelper.Unbuildparam(param, o);

            var bridge = J2CBridgeHelper.Get(this.MyBridgeRef);
            return bridge.BoxIfNeeded(ret);
        }

        // Method which will get values on public static fields of the class
        public object Get(bool onField, bool onType, string fieldName)
        {
            if (this.m_typeRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            JCLogger.EmitEventLog(String.Format("Get {0} get {1} on {2}", onType ? "Type" : "static", fieldName, m_typeRef));

            object ret;
            try
            {
                if (onType)
                {
                    ret = m_TypeType.InvokeMember(fieldName,
                                    (onField ? BindingFlags.GetField : BindingFlags.GetProperty),
                                    null,
                                    m_typeRef,
                                    null);
                }
                else
                {
                    // No lookup flags are given, so reflection adds Public, Instance and Static
                    // itself. With a null target, only a static member can be read without
                    // failing.
                    ret = m_typeRef.InvokeMember(fieldName,
                                    (onField ? BindingFlags.GetField : BindingFlags.GetProperty),
                                    null,
                                    null,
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

        // Method which will set values on public static fields of the class
        public void Set(bool onField, bool onType, string fieldName, object value)
        {
            if (m_typeRef == null) throw new InvalidOperationException("Cannot invoke methods on null object");

            JCLogger.EmitEventLog(String.Format("Set {0} set {1} on {2}", onType ? "Type" : "static", fieldName, m_typeRef));

            // The field or property setter receives the value as its sole argument.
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
                    // A null target means a static field or property of the described type.
                    m_typeRef.InvokeMember(fieldName,
                                    (onField ? BindingFlags.SetField : BindingFlags.SetProperty),
                                    null,
                                    null,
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

        // Helper method to figure out which method to call
        private static MethodInfo getMethodInfo(Type invokeType, BindingFlags flags, string method, object[] args)
        {
            MethodInfo ret = null;
            bool hasNull = false;

            // Nulls leave gaps in argTypes and set hasNull, which rules out the type-based lookup
            // below.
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
                // With no nulls, the default binder picks an overload from the runtime argument
                // types.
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

                // One method of that name is taken whatever its parameter count. A mismatched
                // count fails later, when it is invoked.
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
                        // Only the count narrows the overloads. For example, static Make(string)
                        // and Make(string, int) called with one null leave only Make(string); if
                        // Make(object) also exists, the same call throws.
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
                        // The message shows argument values when a null is present, as argTypes
                        // has gaps, and shows argument types otherwise.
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
            // Produces text such as Void Run(Int32 count,String name), used to list the overloads
            // in the ambiguity message.
            List<string> paramStrings = new List<string>();
            foreach (ParameterInfo info in mi.GetParameters())
            {
                paramStrings.Add(String.Format("{0} {1}", info.ParameterType.Name, info.Name));
            }

            return String.Format("{0} {1}({2})", mi.ReturnType.Name, mi.Name, String.Join(",", paramStrings.ToArray()));
        }
    }
}
