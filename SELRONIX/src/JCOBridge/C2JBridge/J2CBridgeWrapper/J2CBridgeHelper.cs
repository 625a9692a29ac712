/*
 * Keeps the per-process set of J2CBridge instances and converts values that cross between the JVM
 * and .NET. CreateInstance stores the JVM wrapper once, and every other public method first checks
 * that wrapper's Initialized flag and throws InvalidOperationException if it is not set.
 * CreateNew, Get and Release keep bridges in a dictionary keyed by an increasing long reference,
 * and Global lazily creates one shared bridge through that same path. The FromJNINative overloads
 * turn JNI handles into .NET values, and ToJNIBridge and ToJNINative go the other way. Buildparam
 * and Unbuildparam unwrap ref/out holders before a call and write values back after it, and
 * ThrowException raises a .NET exception in the JVM as a JCNativeException.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using SELRONIX.LicenseManager.Common;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    internal class J2CBridgeHelper
    {
        /// <summary>
        /// Java class names are compared against JVMType.Name in dotted form. java.lang.Object ends
        /// the superclass walk in FromJNINative.
        /// </summary>
        private const string ObjectClass = "java.lang.Object";

        /// <summary>
        /// FromJNINative chooses a conversion by matching a value's Java type against these proxy
        /// class names. Several of them are also created through DeclaredNew by ToJNIBridge,
        /// ToJNINative and ThrowException.
        /// </summary>
        private const string JCObjectClass = "org.selronix.jcobridge.JCObject";
        private const string JCTypeClass = "org.selronix.jcobridge.JCType";
        private const string JCAssemblyClass = "org.selronix.jcobridge.JCAssembly";

        private const string JCVoidDelegateClass = "org.selronix.jcobridge.JCVoidDelegate";
        private const string JCDelegateClass = "org.selronix.jcobridge.JCDelegate";
        private const string JCNullClass = "org.selronix.jcobridge.JCNull";
        private const string JCVoidClass = "org.selronix.jcobridge.JCVoid";
        private const string JCEnumClass = "org.selronix.jcobridge.JCEnum";
        private const string JCRefOutClass = "org.selronix.jcobridge.JCRefOut";
        private const string JCExceptionClass = "org.selronix.jcobridge.JCException";
        private const string JCNativeExceptionClass = "org.selronix.jcobridge.JCNativeException";

        /// <summary>
        /// Guards the lazy creation of the shared bridge that Global returns.
        /// </summary>
        private static object sGlobalReferenceLock = new object();
        private static J2CBridge sGlobalReference = null;

        /// <summary>
        /// Guards the one-time creation of the helper instance and the assignment of Wrapper in
        /// CreateInstance.
        /// </summary>
        private static object j2CBridgeHelperLock = new object();
        private static J2CBridgeHelper j2CBridgeHelper = null;

        private static InitializedWrapper _initializedWrapper = new InitializedWrapper(false);

        /// <summary>
        /// Last issued bridge reference. Interlocked.Increment starts from zero, so the first
        /// reference is 1 and each later one is one higher.
        /// </summary>
        private static long instanceCounter = 0;
        /// <summary>
        /// Maps bridge references to J2CBridge instances. The dictionary object itself is the lock
        /// for every access to it.
        /// </summary>
        private static Dictionary<long, object> bridgesMapper = new Dictionary<long, object>();
        internal static string slicencePath = null;
        internal static J2CBridge sLastBridge = null;

        /// <summary>
        /// Set only by the first CreateInstance call that creates the helper.
        /// </summary>
        public static IJVMWrapper Wrapper { get; private set; }

        /// <summary>
        /// Both views are the same Wrapper cast with as, so each one is null when the wrapper does
        /// not implement that interface.
        /// </summary>
        public static IJVMWrapperInternal JVMWrapperInternal { get => Wrapper as IJVMWrapperInternal; }

        public static IJVMWrapperInternalJni JVMWrapperInternalJni { get => Wrapper as IJVMWrapperInternalJni; }

        /// <summary>
        /// The first call creates the helper, whose constructor starts assembly resolution through
        /// AssemblyFactoryResolverHelper, and stores wrapper. Later calls change nothing, whatever
        /// wrapper they pass.
        /// </summary>
        public static void CreateInstance(IJVMWrapper wrapper)
        {
            try
            {
                System.Threading.Monitor.Enter(j2CBridgeHelperLock);
                if (j2CBridgeHelper == null)
                {
                    j2CBridgeHelper = new J2CBridgeHelper(true);
                    Wrapper = wrapper;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(j2CBridgeHelperLock);
            }
        }

        private J2CBridgeHelper(bool initResolve)
        {
            AssemblyFactoryResolverHelper.InitResolve(initResolve);
        }

        /// <summary>
        /// Uses the process-wide wrapper from JVMWrapperHelper once it is ready. If it is not
        /// ready, this throws instead of leaving Wrapper unset.
        /// </summary>
        public static void Initialize(IntPtr env, IntPtr caller, IntPtr jlicencePath)
        {
            if (JVMWrapperHelper.IsReady)
            {
                CreateInstance(JVMWrapperHelper.GlobalWrapper);

                return;
            }

            throw new InvalidOperationException("Cannot Initialize: missing reference to a valid JVM context.");
        }

        /// <summary>
        /// Creates the shared bridge on the first read, with a zero caller handle, and returns the
        /// same instance on later reads. The lock stops two first readers from each creating one.
        /// </summary>
        public static J2CBridge Global
        {
            get
            {
                if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

                try
                {
                    System.Threading.Monitor.Enter(sGlobalReferenceLock);
                    if (sGlobalReference == null)
                    {
                        sGlobalReference = J2CBridgeHelper.Get(J2CBridgeHelper.CreateNew(IntPtr.Zero));
                    }
                    return sGlobalReference;
                }
                finally
                {
                    System.Threading.Monitor.Exit(sGlobalReferenceLock);
                }
            }
        }

        /// <summary>
        /// Issues a new reference, builds a bridge for it and registers it. It returns the
        /// reference, not the bridge, so callers such as Global pass it to Get to obtain the
        /// instance.
        /// </summary>
        public static long CreateNew(IntPtr caller)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            long iRef = System.Threading.Interlocked.Increment(ref instanceCounter);

            // sLastBridge is a plain static write outside the lock, so with concurrent callers it
            // holds whichever bridge was assigned last.
            sLastBridge = new J2CBridge(J2CBridgeHelper.Wrapper, iRef, caller);

            try
            {
                System.Threading.Monitor.Enter(bridgesMapper);
                bridgesMapper.Add(iRef, sLastBridge);
            }
            finally
            {
                System.Threading.Monitor.Exit(bridgesMapper);
            }

            return iRef;
        }

        /// <summary>
        /// Cleans up the bridge and then removes its entry. An unknown reference skips Cleanup, and
        /// Dictionary.Remove on a missing key does nothing.
        /// </summary>
        public static void Release(long reference)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            J2CBridge bridge = Get(reference);
            if (bridge != null)
            {
                bridge.Cleanup();
            }

            try
            {
                System.Threading.Monitor.Enter(bridgesMapper);
                bridgesMapper.Remove(reference);
            }
            finally
            {
                System.Threading.Monitor.Exit(bridgesMapper);
            }
        }

        /// <summary>
        /// Returns null for a reference that was never issued or has already been released.
        /// </summary>
        public static J2CBridge Get(long reference)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            object outRef = null;

            try
            {
                System.Threading.Monitor.Enter(bridgesMapper);
                bridgesMapper.TryGetValue(reference, out outRef);
            }
            finally
            {
                System.Threading.Monitor.Exit(bridgesMapper);
            }

            return outRef as J2CBridge;
        }

        /// <summary>
        /// A zero handle gives null. Any other handle is read as a Java string by the JNI wrapper.
        /// </summary>
        public static string FromJNINative(IntPtr param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");
            if (param == IntPtr.Zero) return null;

            return JVMWrapperInternalJni.JniWrapper.GetString(param);
        }

        public static string FromJNINativeString(J2CBridge bridge, IntPtr param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");
            if (param == IntPtr.Zero) return null;

            return JVMWrapperInternalJni.JniWrapper.GetString(param);
        }

        /// <summary>
        /// Reads the Java array's length and element handles, then converts each element through
        /// FromJNINative(J2CBridge, IntPtr). A zero element handle therefore becomes null in the
        /// result.
        /// </summary>
        public static object[] FromJNINativeArray(J2CBridge bridge, IntPtr param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            List<object> outArray = new List<object>();
            int length = JVMWrapperInternalJni.JniWrapper.GetArrayLength(param);
            IntPtr[] innerParam = JVMWrapperInternalJni.JniWrapper.GetArray(param);
            for (int j = 0; j < length; j++)
            {
                outArray.Add(J2CBridgeHelper.FromJNINative(bridge, innerParam[j]));
            }
            return outArray.ToArray();
        }

        /// <summary>
        /// Reports whether the handle's Java type converts to a .NET primitive. A zero handle, or
        /// one the wrapper cannot resolve to an object, gives false.
        /// </summary>
        public static bool IsPrimitive(J2CBridge bridge, IntPtr param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            if (param == IntPtr.Zero) return false;

            IJavaObjectBase bridgedObj = J2CBridgeHelper.Wrapper.GetObject(param, false);
            if (bridgedObj == null) return false;

            return bridgedObj.JVMType.IsPrimitiveConvertible;
        }

        public static bool IsPrimitive(object param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            return true;
        }

        /// <summary>
        /// Copies param, replacing each JCRefOut with the value it holds, so the call receives
        /// plain values in the same positions. hasRefOut is only ever set to true here, so callers
        /// must start it at false to learn whether any holder was present. Pass the original array,
        /// not this result, to Unbuildparam afterwards.
        /// </summary>
        public static object[] Buildparam(object[] param, ref bool hasRefOut)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            List<object> outParams = new List<object>();
            foreach (object obj in param)
            {
                JCRefOut refObj = null;
                object usedObj = obj;

                if ((refObj = obj as JCRefOut) != null)
                {
                    hasRefOut = true;
                    usedObj = refObj.MyRefOutObj;
                    // A JCObject held in a ref/out slot is unwrapped to its inner reference.
                    if (usedObj is JCObject) { usedObj = (usedObj as JCObject).MyObjectRef; }
                }

                outParams.Add(usedObj);
            }

            return outParams.ToArray();
        }

        /// <summary>
        /// Needs the original array given to Buildparam, because only that array still contains the
        /// JCRefOut holders.
        /// </summary>
        public static void Unbuildparam(object[] param, object[] results)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            // Relies on results lining up index by index with param, so results must be at least
            // as long as param. Primitives and arrays, and any value of an empty holder, are
            // written back on the Java side; a JCObject is updated in place on the .NET side;
            // other kinds are left unchanged.
            for (int j = 0; j < param.Length; j++)
            {
                if (param[j] is JCRefOut)
                {
                    JCRefOut refObj = param[j] as JCRefOut;
                    object resObj = results[j];

                    if (refObj.MyJRefOutObj == null || refObj.MyJRefOutObj.JVMType.IsPrimitiveConvertible)
                    {
                        refObj.MyJReflectedObj.Invoke("setObject", resObj);
                    }
                    else if (refObj.MyJRefOutObj.JVMType.IsArray)
                    {
                        refObj.MyJReflectedObj.Invoke("setObject", resObj);
                    }
                    else if (refObj.MyJRefOutObj.JVMType.Name == JCObjectClass)
                    {
                        (refObj.MyRefOutObj as JCObject).MyObjectRef = resObj;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the handle to a Java object through the bridge's wrapper and passes it to the
        /// IJavaObjectBase overload. A zero handle gives null.
        /// </summary>
        public static object FromJNINative(J2CBridge bridge, IntPtr param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            if (param == IntPtr.Zero) return null;

            IJavaObjectBase result = bridge.Wrapper.GetObject(param, true);

            return J2CBridgeHelper.FromJNINative(bridge, result);
        }

        /// <summary>
        /// Chooses a conversion from the Java type of result, checked in this order: primitive,
        /// array, JCObject, JCType, the two delegate classes, JCEnum, JCRefOut, and last any
        /// subclass of the delegate classes. A value that matches none of these throws
        /// InvalidOperationException. A null result returns null without the initialization check.
        /// </summary>
        public static object FromJNINative(J2CBridge bridge, IJavaObjectBase result)
        {
            if (result == null) return null;

            if (result.JVMType.IsPrimitiveConvertible)
            {
                return result.ToPrimitive();
            }
            else if (result.JVMType.IsArray)
            {
                var outRes = result.ToArray();
                var array = outRes as object[];

                // Only arrays holding a Java object are converted element by element. Primitive
                // arrays, empty arrays and arrays of nulls are returned as they are.
                if (array != null && Array.Exists(array, element => element is IJavaObjectBase))
                {
                    // Elements are converted recursively, so nested arrays of Java objects are
                    // converted one level at a time. A null element stays null.
                    object[] outArray = new object[array.Length];

                    for (int j = 0; j < array.Length; j++)
                    {
                        var innerParam = array[j] as IJavaObjectBase;
                        outArray[j] = J2CBridgeHelper.FromJNINative(bridge, innerParam);
                    }

                    return outArray; // here we should return a CLR base class array instead of a JNI one
                }
                else
                {
                    return outRes;
                }
            }
            else if (result.JVMType.Name == JCObjectClass)
            {
                // The proxy carries only a long reference into the bridge's tables. The .NET
                // object stored there is returned, not the proxy.
                long lRef = (long)((IJavaObject)result).Invoke("getReference");
                return bridge.GetObject(lRef).MyObjectRef;
            }
            else if (result.JVMType.Name == JCTypeClass)
            {
                // A JCType proxy resolves the same way, to the Type stored in the bridge.
                long lRef = (long)((IJavaObject)result).Invoke("getReference");
                return bridge.GetType(lRef).MyTypeRef;
            }
            else if (result.JVMType.Name == JCVoidDelegateClass)
            {
                // The delegate keeps the bridge reference, not the bridge, and looks the bridge up
                // again on each invocation.
                JCVoidDelegate outDel = new JCVoidDelegate((IJavaObject)result, bridge.MyRef);
                return outDel.MyDelegate;
            }
            else if (result.JVMType.Name == JCDelegateClass)
            {
                JCDelegate outDel = new JCDelegate((IJavaObject)result, bridge.MyRef);
                return outDel.MyDelegate;
            }
            else if (result.JVMType.Name == JCEnumClass)
            {
                // Type.GetType throws if the type name does not load, because throwOnError is
                // true. Enum.Parse then throws for a value name the enum does not define.
                var typeName = (string)(((IJavaObject)result).Invoke("getTypeName") as IJavaObject).ToPrimitive();
                var enumValue = (string)(((IJavaObject)result).Invoke("getValue") as IJavaObject).ToPrimitive();

                return Enum.Parse(Type.GetType(typeName, true), enumValue);
            }
            else if (result.JVMType.Name == JCRefOutClass)
            {
                // Rebuilds the holder on the .NET side, converting its current value like the
                // branches above. Both Java objects are kept so that Unbuildparam can write back
                // later.
                object outObj = null;

                var res = (((IJavaObject)result).Invoke("getObject") as IJavaObjectBase);
                if (res == null)
                {
                    outObj = null;
                }
                else if (res.JVMType.IsPrimitiveConvertible)
                {
                    outObj = res.ToPrimitive();
                }
                else if (res.JVMType.IsArray)
                {
                    outObj = res.ToArray();

                    var array = outObj as object[];
                    if (array != null && Array.Exists(array, element => element is IJavaObjectBase))
                    {
                        object[] newArray = new object[array.Length];

                        for (int j = 0; j < array.Length; j++)
                        {
                            var innerParam = array[j] as IJavaObjectBase;

                            newArray[j] = J2CBridgeHelper.FromJNINative(bridge, innerParam);
                        }

                        outObj = newArray; // here we should return a CLR base class array instead of a JNI one
                    }
                }
                else if (res.JVMType.Name == JCObjectClass)
                {
                    // Unlike the top-level JCObject branch, this keeps the JCObject itself.
                    // Buildparam later unwraps it, and Unbuildparam assigns its MyObjectRef in
                    // place.
                    long lRef = (long)((IJavaObject)res).Invoke("getReference");
                    outObj = bridge.GetObject(lRef);
                }

                return new JCRefOut(outObj, result as IJavaObject, res as IJavaObject);
            }
            else
            {
                // Walks up from the value's own class, so a Java subclass of either delegate class
                // still becomes a .NET delegate. The walk stops at java.lang.Object or when no
                // superclass remains.
                IJavaType currentClass = result.JVMType;

                do
                {
                    if (currentClass.Name == JCVoidDelegateClass)
                    {
                        JCVoidDelegate outDel = new JCVoidDelegate(result as IJavaObject, bridge.MyRef);
                        return outDel.MyDelegate;
                    }
                    else if (currentClass.Name == JCDelegateClass)
                    {
                        JCDelegate outDel = new JCDelegate(result as IJavaObject, bridge.MyRef);
                        return outDel.MyDelegate;
                    }

                    currentClass = currentClass.SuperClass;
                }
                while (currentClass != null && currentClass.Name != ObjectClass);
            }

            // Reached by any type that no branch above accepts, including classes whose superclass
            // chain contains no delegate class.
            throw new InvalidOperationException($"Cannot manage {result.JniClassName} directly.");
        }

        /// <summary>
        /// A null string becomes a zero handle. Any other string is converted by Wrapper.
        /// </summary>
        public static IntPtr ToJNINative(J2CBridge bridge, string param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");
            if (param == null) return IntPtr.Zero;

            return J2CBridgeHelper.Wrapper.ConvertObject(param);
        }

        /// <summary>
        /// Converts each element with the single-object overload, keeping the same order and
        /// length.
        /// </summary>
        public static object[] ToJNIBridge(J2CBridge bridge, object[] param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            List<object> outParams = new List<object>();
            foreach (object obj in param)
            {
                object convObj = ToJNIBridge(bridge, obj);
                outParams.Add(convObj);
            }

            return outParams.ToArray();
        }

        /// <summary>
        /// Returns values the Java invocation can take. Bridge proxies become new Java proxy
        /// objects built from the bridge reference and the object's own reference, JCVoid becomes a
        /// new java.lang.Void, and the listed primitives and string are returned unchanged.
        /// Anything else goes to the bridge wrapper's ConvertObject. For example, a boxed int 5
        /// comes back as the same boxed 5, while a decimal is passed to ConvertObject.
        /// </summary>
        public static object ToJNIBridge(J2CBridge bridge, object param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            if (param == null)
            {
                return null;
            }
            else if (param is JCObject)
            {
                var obj = param as JCObject;
                return bridge.WrapperInternal.DeclaredNew(JCObjectClass, obj.MyBridgeRef, obj.MyRef);
            }
            else if (param is JCType)
            {
                var obj = param as JCType;
                return bridge.WrapperInternal.DeclaredNew(JCTypeClass, obj.MyBridgeRef, obj.MyRef);
            }
            else if (param is JCAssembly)
            {
                var obj = param as JCAssembly;
                return bridge.WrapperInternal.DeclaredNew(JCAssemblyClass, obj.MyBridgeRef, obj.MyRef);
            }
            else if (param is JCVoid)
            {
                return bridge.WrapperInternal.DeclaredNew("java/lang/Void");
            }

            Type myType = null;

            if ((myType = param.GetType()) != null)
            {
                if (
                    myType == typeof(bool) ||
                    myType == typeof(byte) ||
                    myType == typeof(char) ||
                    myType == typeof(short) ||
                    myType == typeof(int) ||
                    myType == typeof(long) ||
                    myType == typeof(float) ||
                    myType == typeof(double) ||
                    myType == typeof(string)
                    )
                {
                    return param;
                }
            }

            return bridge.Wrapper.ConvertObject(param);
        }

        /// <summary>
        /// Converts each element to a JNI handle, packs the handles into a new java.lang.Object
        /// array and returns that array's handle. A null element becomes a zero handle.
        /// </summary>
        public static IntPtr ToJNINative(J2CBridge bridge, object[] param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            List<IntPtr> outParams = new List<IntPtr>();
            foreach (object obj in param)
            {
                var outObj = ToJNINative(bridge, obj);
                outParams.Add(outObj);
            }

            return bridge.Wrapper.NewArray("java/lang/Object", outParams.ToArray()).Pointer;
        }

        /// <summary>
        /// Handles only enums. The JCEnum proxy receives the assembly-qualified name, the first
        /// name from Enum.GetNames as its current value, and all the names. Enum.GetNames orders
        /// names by underlying value, so for enum E { B = 1, A = 0 } the first value is A. An enum
        /// with no members makes enumValues[0] throw IndexOutOfRangeException, and any non-enum
        /// type throws InvalidOperationException.
        /// </summary>
        public static IntPtr ToJNINative(J2CBridge bridge, Type param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            if (param == null)
            {
                return IntPtr.Zero;
            }
            else if (param.IsEnum)
            {
                string[] enumValues = Enum.GetNames(param);

                return
                    JVMWrapperInternal.DeclaredNew(JCEnumClass, param.AssemblyQualifiedName, enumValues[0], enumValues).Pointer;
            }
            else
            {
                throw new InvalidOperationException($"Cannot manage type {param.AssemblyQualifiedName}");
            }
        }

        /// <summary>
        /// Maps the proxy types the same way as ToJNIBridge but returns raw handles. Here JCVoid
        /// gives a zero handle instead of a java.lang.Void, and primitives and strings go through
        /// ConvertObject instead of being passed through.
        /// </summary>
        public static IntPtr ToJNINative(J2CBridge bridge, object param)
        {
            if (!JVMWrapperInternal.Initialized) throw new InvalidOperationException("Library was not initialized.");

            if (param == null)
            {
                return IntPtr.Zero;
            }
            else if (param is JCObject)
            {
                var obj = param as JCObject;
                return bridge.WrapperInternal.DeclaredNew(JCObjectClass, obj.MyBridgeRef, obj.MyRef).Pointer;
            }
            else if (param is JCType)
            {
                var obj = param as JCType;
                return bridge.WrapperInternal.DeclaredNew(JCTypeClass, obj.MyBridgeRef, obj.MyRef).Pointer;
            }
            else if (param is JCAssembly)
            {
                var obj = param as JCAssembly;
                return bridge.WrapperInternal.DeclaredNew(JCAssemblyClass, obj.MyBridgeRef, obj.MyRef).Pointer;
            }
            else if (param is JCVoid)
            {
                return IntPtr.Zero;
            }

            return bridge.Wrapper.ConvertObject(param);
        }

        /// <summary>
        /// Throws NoClassDefFoundError in the JVM with message and returns the result of JNI
        /// ThrowNew.
        /// </summary>
        private static int throwNoClassDefError(string message)
        {
            IntPtr exClass;
            string name = "java/lang/NoClassDefFoundError";
            exClass = JVMWrapperInternalJni.JniWrapper.FindClass(name, true);

            if (exClass == IntPtr.Zero) return throwNoClassDefError(name);
            return JVMWrapperInternalJni.JniWrapper.ThrowNew(exClass, message);
        }

        /// <summary>
        /// Builds the message text and hands it to the two-argument overload. For an
        /// InvalidOperationException with message x that wraps an ArgumentException with message y,
        /// the text has three lines: CLRExceptionFromJVM [System.InvalidOperationException], then
        /// x, then System.ArgumentException: y.
        /// </summary>
        public static int ThrowException(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"CLRExceptionFromJVM [{ex.GetType().FullName}]");
            sb.AppendLine(ex.Message);
            var inner = ex.InnerException;
            while (inner != null)
            {
                sb.AppendLine($"{inner.GetType().FullName}: {inner.Message}");
                inner = inner.InnerException;
            }

            return ThrowException(ex, sb.ToString());
        }

        /// <summary>
        /// Goes through Global, so the library must be initialized, and the shared bridge is
        /// created if it does not exist yet. The exception is boxed and converted like any other
        /// argument, wrapped with errorStr in a JCNativeException, and thrown with JNI Throw, whose
        /// result is returned. JNI Throw only marks the exception as pending; it surfaces in Java
        /// once the native call returns.
        /// </summary>
        public static int ThrowException(Exception ex, string errorStr)
        {
            object netEx = Global.BoxIfNeeded(ex);
            var convEx = J2CBridgeHelper.ToJNIBridge(Global, netEx);
            var exceptionObject = Global.WrapperInternal.DeclaredNew(JCNativeExceptionClass, convEx, errorStr);

            return JVMWrapperInternalJni.JniWrapper.Throw(exceptionObject.Pointer);
        }
    }
}
