using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Collections.Generic;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// Collection class for all extensions defined for <see cref="JCOBridge"/>
    /// </summary>
    public static class JCOBridgeExtensions
    {
        /// <summary>
        /// Returns the wrapped Java class as a <see langword="dynamic"/> type
        /// </summary>
        /// <typeparam name="TClass">Type of <see cref="IJVMBridgeBase"/></typeparam>
        /// <param name="bridgeCoreInstance">The instance of <typeparamref name="TClass"/></param>
        /// <returns>An <see langword="dynamic"/> associate with the real <see cref="IJavaObject"/></returns>
        public static dynamic Dyn<TClass>(this TClass bridgeCoreInstance) where TClass : IJVMBridgeBase { return bridgeCoreInstance.Instance; }

        /// <summary>
        /// Utility function used to remove all argument related to JCOBridge from <paramref name="args"/>
        /// </summary>
        /// <typeparam name="T">The type of the some elements of <paramref name="args"/></typeparam>
        /// <param name="args">The args</param>
        /// <returns>An array of T with removed arguments</returns>
        public static T[] FilterJCOBridgeArguments<T>(this T[] args)
        {
            // Iterates over a snapshot so argsList can be changed inside the loop. Every matching
            // occurrence is removed, including duplicates. Prefixes are compared
            // case-insensitively and non-string elements are kept. Example: {"--jdkhome:/opt/jdk",
            // "x"} becomes {"x"}.
            var argsList = new List<T>(args);

            foreach (var arg in argsList.ToArray())
            {
                if (arg is string sArg)
                {
                    // The first three prefixes have no colon, so they also match longer forms such
                    // as "--LicensePath=...".
                    if (sArg.ToLowerInvariant().StartsWith("--NotGlobalize".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--LicensePath".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--JCOBridgeHelp".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--JDKHome:".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--JVMPath:".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--JVMClassPath:".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--JNIVerbosity:".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--JNIOutputFile:".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--JVMPackages:".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--JVMKVOption:".ToLowerInvariant()))
                        argsList.Remove(arg);
                    else if (sArg.ToLowerInvariant().StartsWith("--JVMOption:".ToLowerInvariant()))
                        argsList.Remove(arg);
                }
            }

            return argsList.ToArray();
        }

        /// <summary>
        /// Init the <paramref name="listener"/> for all its <see cref="EventHandler"/> associated to actual <see cref="ICLRListener"/>
        /// </summary>
        /// <param name="listener">The instance of <see cref="ICLRListener"/> to be initialized</param>
        /// <returns>The initialized instance of <see cref="ICLRListener"/></returns>
        public static ICLRListener InitializeListener(this ICLRListener listener)
        {
            // Goes through the global bridge, which throws InvalidOperationException if nothing
            // has been globalized yet.
            JCOBridge.Global.Management.InitializeListener(listener);
            return listener;
        }

        /// <summary>
        /// Gets the listener of type <see cref="ICLRListener"/> from <see cref="JCOBridge.Global"/> from an associated <see cref="IJavaObject"/>
        /// </summary>
        /// <param name="eventListener">The <see cref="IJavaObject"/> associated to the <see cref="ICLRListener"/></param>
        /// <returns>The <see cref="ICLRListener"/> instance</returns>
        public static ICLRListener GetListener(this IJavaObject eventListener)
        {
            return JCOBridge.Global.Management.GetListener(eventListener);
        }

        /// <summary>
        /// Release the <paramref name="listener"/> and all its <see cref="EventHandler"/> associated to actual <see cref="ICLRListener"/>
        /// </summary>
        /// <param name="listener">The instance of <see cref="ICLRListener"/> to be released</param>
        /// <returns>The uninitialized instance of <see cref="ICLRListener"/></returns>
        public static ICLRListener ReleaseListener(this ICLRListener listener)
        {
            JCOBridge.Global.Management.ReleaseListener(listener);
            return listener;
        }

        /// <summary>
        /// Convert an object containing a <see cref="IJVMBridgeBase"/> instance to object containing the JVM originated object.
        /// </summary>
        /// <param name="arg">The <see langword="object"/> containg <see cref="IJVMBridgeBase"/></param>
        /// <returns>The <see cref="IJavaObject"/> of the JVM</returns>
        public static object ToNative(this object arg)
        {
            // Bridge objects are checked before listeners; anything else, including null, is
            // returned unchanged.
            if (arg is IJVMBridgeBase bridge)
            {
                return bridge.ToNative();
            }
            if (arg is ICLRListener listener)
            {
                return listener.ToNative();
            }
            return arg;
        }

        /// <summary>
        /// Convert the instance of <see cref="IJVMBridgeBase"/> to the originated <see cref="IJavaObject"/>
        /// </summary>
        /// <param name="arg">The <see cref="IJVMBridgeBase"/> instance</param>
        /// <returns>The <see cref="IJavaObject"/> instance</returns>
        public static object ToNative(this IJVMBridgeBase arg)
        {
            // Null in gives null out.
            if (arg != null) return arg.Instance;
            return arg;
        }

        /// <summary>
        /// Convert the instance of <see cref="ICLRListener"/> to the originated <see cref="IJavaObject"/>
        /// </summary>
        /// <param name="arg">The <see cref="ICLRListener"/> instance</param>
        /// <returns>The <see cref="IJavaObject"/> instance</returns>
        public static object ToNative(this ICLRListener arg)
        {
            if (arg != null) return arg.Instance;
            return arg;
        }

        /// <summary>
        /// Convert a array of objects of type <see langword="object"/> containing <see cref="IJVMBridgeBase"/>, used as Java method parameters or fields, to an array which can be used natively
        /// </summary>
        /// <param name="args">The array of <see langword="object"/> containg <see cref="IJVMBridgeBase"/> to convert</param>
        /// <returns>The native array of <see langword="object"/> instances containg <see cref="IJavaObject"/></returns>
        public static object[] ToNative(this object[] args)
        {
            // The result has the same length as args. Null elements stay null because
            // ToNative(object) passes them through.
            var tmp = new List<object>();
            foreach (var arg in args)
            {
                tmp.Add(arg.ToNative());
            }
            return tmp.ToArray();
        }

        /// <summary>
        /// Convert the <see cref="CLREventData.EventData"/> to an instance of <typeparamref name="TObject"/>
        /// </summary>
        /// <typeparam name="TObject">The type where to convert</typeparam>
        /// <param name="data">The actual <see cref="CLREventData"/> to convert</param>
        /// <returns>The instance of <typeparamref name="TObject"/></returns>
        public static TObject To<TObject>(this CLREventData data)
        {
            // Bridge types wrap the Java object; every other type goes through Convert.
            if (typeof(IJVMBridgeBase).IsAssignableFrom(typeof(TObject)))
                return JVMBridgeBase.Wraps<TObject>(data.EventData as IJavaObject);
            return Convert<TObject>(data.EventData);
        }

        /// <summary>
        /// Convert the <see cref="CLREventData.EventData"/> to an instance of <typeparamref name="TObject"/>
        /// </summary>
        /// <typeparam name="TObject">The type where to convert</typeparam>
        /// <param name="data">The actual <see cref="CLREventData"/> to convert</param>
        /// <param name="index">The index of wanted extra data element</param>
        /// <returns>The instance of <typeparamref name="TObject"/></returns>
        /// <exception cref="ArgumentException"/>
        public static TObject To<TObject>(this CLREventData data, int index)
        {
            // Throws when there is no extra data at all; a null element at index yields default.
            if (!data.HasExtraData) throw new ArgumentException("Input does not contains any extra data", nameof(data));
            var obj = data[index];
            if (obj == null) return default;
            if (typeof(IJVMBridgeBase).IsAssignableFrom(typeof(TObject)))
                return JVMBridgeBase.Wraps<TObject>(obj as IJavaObject);
            return Convert<TObject>(obj);
        }

        /// <summary>
        /// Checks if <typeparamref name="TType"/> is a primitive type.
        /// </summary>
        /// <typeparam name="TType">The type to be check</typeparam>
        /// <returns><see langword="true"/> if it is a primitive type, <see langword="false"/> otherwise</returns>
        public static bool CheckForPrimitive<TType>()
        {
            return CheckForPrimitive(typeof(TType));
        }

        /// <summary>
        /// Checks if <paramref name="type"/> is a primitive type.
        /// </summary>
        /// <param name="type">The type to be check</param>
        /// <returns><see langword="true"/> if it is a primitive type, <see langword="false"/> otherwise</returns>
        public static bool CheckForPrimitive(this Type type)
        {
            // Arrays are judged by their element type, so int[] counts but int[][] does not.
            // String counts as primitive here; decimal, sbyte, ushort, uint and ulong do not.
            if (type.IsArray) { type = type.GetElementType(); }
            return type == typeof(string) ||
                   type == typeof(bool) ||
                   type == typeof(byte) ||
                   type == typeof(char) ||
                   type == typeof(double) ||
                   type == typeof(float) ||
                   type == typeof(int) ||
                   type == typeof(long) ||
                   type == typeof(short);
        }

        /// <summary>
        /// Convert input object to <typeparamref name="TReturn"/>
        /// </summary>
        /// <typeparam name="TReturn">The type where convert the object</typeparam>
        /// <param name="obj">The origianl objec</param>
        /// <returns><paramref name="obj"/> converted to <typeparamref name="TReturn"/></returns>
        /// <exception cref="ArgumentException"/>
        public static TReturn Convert<TReturn>(this object obj)
        {
            // A managed null and a Java null both give default, which is 0 or false for value
            // types.
            if (obj == null) return default;

            Type returnType = typeof(TReturn);

            if (obj is IJavaObject)
            {
                IJavaObject iObj = obj as IJavaObject;
                if (iObj.IsNull) return default;

                // Both sides must agree: the Java type must be primitive-convertible and TReturn
                // must pass CheckForPrimitive.
                if (iObj.JVMType.IsPrimitiveConvertible && CheckForPrimitive<TReturn>())
                {
                    // the native object can be converted to primitive
                    return iObj.ToPrimitive<TReturn>();
                }
                else
                {
                    // the native object cannot be converted to primitive
                    if (returnType.IsEnum)
                        return (TReturn)Enum.Parse(returnType, iObj.Invoke<string>("name"));

                    if (returnType == typeof(IJavaObject))
                        return (TReturn)obj;

                    throw new ArgumentException($"Type {returnType} cannot be implicited managed from input type {iObj.JniClassName}");
                }
            }
            else if (obj is IJavaArray)
            {
                var jArr = obj as IJavaArray;

                // TReturn must be an array, and its element type must equal the one mapped from
                // the Java member type. For example, a Java int[] converts only to int[].
                if ((!returnType.IsArray) || (!jArr.JVMType.IsArray))
                    throw new ArgumentException($"Type mismatch between type parameter {returnType} and return type from JVM {jArr.JVMType.JniClassName}");

                var clrType = returnType.GetElementType();
                // Only primitive member types are accepted; object arrays fail the cast and are
                // rejected.
                var from = (jArr.JVMType as ArrayType).MemberType as PrimitiveType;
                if (from == null) throw new ArgumentException($"JVM type {jArr.JVMType.JniClassName} is not an array");

                if (from.ToDotNetType() != clrType)
                    throw new ArgumentException($"Type mismatch between CLR {clrType} and JVM {from.Name}");

                if (!clrType.CheckForPrimitive() || !from.IsPrimitiveConvertible)
                    throw new ArgumentException($"{returnType.GetType()} is not an array");

                return (TReturn)jArr.ToPrimitive();
            }
            else
            {
                // Unboxing needs the exact type: a boxed int requested as long throws
                // InvalidCastException.
                return (TReturn)obj;
            }
        }

        /// <summary>
        /// Convert native <see cref="JavaException"/> to a managed one.
        /// </summary>
        /// <param name="jException">The native <see cref="JavaException"/></param>
        /// <returns>The managed <see cref="JVMBridgeException"/></returns>
        public static Exception Convert(this JavaException jException) { return JCOBridge.Convert(jException); }

        /// <summary>
        /// Convert native <see cref="JavaException"/> to a managed one of type <typeparamref name="TException"/>.
        /// </summary>
        /// <typeparam name="TException">The targeted managed <see cref="JVMBridgeException{TException}"/></typeparam>
        /// <param name="jException">The native <see cref="JavaException"/></param>
        /// <returns>The managed <see cref="JVMBridgeException{TException}"/></returns>
        public static Exception Convert<TException>(this JavaException jException) where TException : JVMBridgeException<TException> { return JCOBridge.Convert<TException>(jException); }
    }
}
