/*
 * Exposes the JNI environment and reference functions to CLR code. Apart from Throw, ThrowNew and
 * ExceptionCheck, each public method that calls a JNI environment function goes through
 * ExceptionCheckedJniCall. That helper takes the current thread's environment pointer from
 * JniEnvLocal, clears any pending Java exception, and runs the delegate taken from _env. If a Java
 * exception is pending afterwards, it throws either a rebuilt CLR exception or a chained
 * JavaException. Class references from FindClass, JavaClass objects and lazily built core-class
 * proxies are cached for all threads. DetachThread releases those caches through Clear and then
 * detaches the calling thread from the VM.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Object used to write JNI functionalities
    /// </summary>
    internal partial class JniWrapper : IJniWrapper, IJniWrapperNative, IJniWrapperExtension, IDisposable
    {
        private readonly string _vmDll;
        private readonly IntPtr _envP;
        /// <summary>
        /// Native JavaVM pointer; the JavaVM property returns it, and DetachThread passes it as the
        /// first argument of DetachCurrentThread.
        /// </summary>
        private readonly IntPtr _vmP;

        /// <summary>
        /// VM function table; DetachThread takes the DetachCurrentThread delegate from it.
        /// </summary>
        private readonly JavaVM _vm;
        /// <summary>
        /// Environment function table; each wrapper method asks it for its delegate with
        /// GetDelegate&lt;T&gt; at call time, and the environment pointer passed to that delegate
        /// comes from JniEnvLocal.
        /// </summary>
        private readonly JniEnv _env;
        /// <summary>
        /// Handle of the loaded JVM library; GetDelegateFromJni resolves exported procedures from
        /// it by name.
        /// </summary>
        private readonly IntPtr _vmDllModule;
        private readonly bool _vmReuse;
        private readonly bool _useCache;

        /// <summary>
        /// When null, IsExternalEnvironment reports true; SetupJVMWrapper returns it as is.
        /// </summary>
        private readonly ISetupJVMWrapper _setupJVMWrapper;

        /// <summary>
        /// Holds one environment pointer per CLR thread; JniEnvLocal reads it when _JniEnvLocal is
        /// zero, and DetachThread sets the calling thread's value back to zero.
        /// </summary>
        private readonly ThreadLocal<IntPtr> _currentThreadEnv;

        /// <summary>
        /// JNI version 1.6 in the JNI encoding: major version in the high 16 bits, minor in the low
        /// 16.
        /// </summary>
        private const int _jniVersion = 0x00010006;

        #region Users of IJniWrapper are responsible for releasing these JNI references after using them.

        /// <summary>
        /// Raised with Interlocked.Increment by NewLocalRef for each nonzero input.
        /// </summary>
        private long _LocalRefCount;
        /// <summary>
        /// Raised by NewGlobalRef and lowered by DeleteGlobalRef, both with Interlocked; a zero
        /// pointer changes neither.
        /// </summary>
        private long _GlobalRefCount;
        /// <summary>
        /// Raised by NewWeakGlobalRef and lowered by DeleteWeakGlobalRef; a zero pointer changes
        /// neither.
        /// </summary>
        private long _WeakGlobalRefCount;

        #endregion

        #region

        /// <summary>
        /// Backing fields for the core-class proxy properties: each is built on its first read and
        /// set back to null by Clear, so the next read after Clear builds a new proxy.
        /// </summary>
        private JClassClass _JClassClass = null;
        private JClassLoaderClass _JClassLoaderClass = null;
        private JConstructorClass _JConstructorClass = null;
        private JFieldClass _JFieldClass = null;
        private JMethodClass _JMethodClass = null;
        private JObjectClass _JObjectClass = null;
        private JThrowableClass _JThrowableClass = null;

        #endregion

        /// <summary>
        /// Win32 GetModuleHandleW returns the handle of a module already loaded in the process, or
        /// zero; SetLastError lets Marshal.GetLastWin32Error read the failure code.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string moduleName);

        /// <summary>
        /// NativeLibrary.Load throws when the library cannot be found or loaded, instead of
        /// returning zero.
        /// </summary>
        internal static IntPtr WrapperLoadLibrary(String name)
        {
            return NativeLibrary.Load(name);
        }

        /// <summary>
        /// Returns true after NativeLibrary.Free whatever the outcome, so the result carries no
        /// information.
        /// </summary>
        internal static Boolean WrapperFreeLibrary(IntPtr hModule)
        {
            NativeLibrary.Free(hModule);
            return true;
        }

        internal static IntPtr WrapperGetModuleHandle(String name)
        {
            return GetModuleHandle(name);
        }

        /// <summary>
        /// NativeLibrary.GetExport throws EntryPointNotFoundException when the symbol is absent, so
        /// callers never receive a zero address from it.
        /// </summary>
        internal static IntPtr WrapperGetProcAddress(IntPtr hModule, String name)
        {
            return NativeLibrary.GetExport(hModule, name);
        }

        /// <summary>
        /// Guards classesPtr, which maps each class name exactly as passed to FindClass to the
        /// global class reference kept for it.
        /// </summary>
        private object classesPtrLock;
        private Dictionary<string, IntPtr> classesPtr;

        /// <summary>
        /// When nonzero, JniEnvLocal returns this in place of the per-thread environment pointer.
        /// </summary>
        IntPtr _JniEnvLocal;

        /// <summary>
        /// Guards both JavaClass dictionaries. javaClassDict is looked up by the class name with
        /// dots turned to slashes. javaClassDictByJniClass is keyed by JNI class pointer.
        /// </summary>
        private object javaClassDictLock;
        private Dictionary<string, JavaClass> javaClassDict;
        private Dictionary<IntPtr, JavaClass> javaClassDictByJniClass;

        public bool UseCache { get { return _useCache; } }
        public long LocalRefCount { get { return _LocalRefCount; } }
        public long GlobalRefCount { get { return _GlobalRefCount; } }
        public long WeakGlobalRefCount { get { return _WeakGlobalRefCount; } }
        /// <summary>
        /// Each proxy property here builds its object on the first read and then returns the same
        /// instance until Clear resets the backing field to null.
        /// </summary>
        public JClassClass JClassClass { get { if (_JClassClass == null) _JClassClass = new JClassClass(this); return _JClassClass; } }
        public JClassLoaderClass JClassLoaderClass { get { if (_JClassLoaderClass == null) _JClassLoaderClass = new JClassLoaderClass(this); return _JClassLoaderClass; } }
        public JConstructorClass JConstructorClass { get { if (_JConstructorClass == null) _JConstructorClass = new JConstructorClass(this); return _JConstructorClass; } }
        public JFieldClass JFieldClass { get { if (_JFieldClass == null) _JFieldClass = new JFieldClass(this); return _JFieldClass; } }
        public JMethodClass JMethodClass { get { if (_JMethodClass == null) _JMethodClass = new JMethodClass(this); return _JMethodClass; } }
        public JObjectClass JObjectClass { get { if (_JObjectClass == null) _JObjectClass = new JObjectClass(this); return _JObjectClass; } }
        public JThrowableClass JThrowableClass { get { if (_JThrowableClass == null) _JThrowableClass = new JThrowableClass(this); return _JThrowableClass; } }
        public IntPtr JavaVM { get { return _vmP; } }
        /// <summary>
        /// Every wrapped JNI call reads this at call time, checking three sources in order: the
        /// explicit value, then the thread-local value, then zero. On a thread that never stored a
        /// pointer, the delegates receive zero.
        /// </summary>
        public IntPtr JniEnvLocal
        {
            get { return _JniEnvLocal != IntPtr.Zero ? _JniEnvLocal : _currentThreadEnv != null ? _currentThreadEnv.Value : IntPtr.Zero; }
        }
        public void SetJniEnv(IntPtr ptr)
        {
        }

        public void ResetJniEnv()
        {
        }

        /// <summary>
        /// Turns a nonzero JNI status into an InvalidOperationException whose message is the
        /// operation name, a colon and a text for the code. For example, an unlisted code 7 for
        /// "Attach" gives "Attach:failed - return value obtained: 7". JNI_OK returns without
        /// throwing.
        /// </summary>
        static void ThrowOnBadResult(int ret, string operationName)
        {
            if (ret != (int)JniError.JNI_OK)
            {
                string errorMessage = null;

                switch (ret)
                {
                    case (int)JniError.JNI_ERR:
                        errorMessage = "failed - unknown error";
                        break;
                    case (int)JniError.JNI_EDETACHED:
                        errorMessage = "failed - thread detached from the VM";
                        break;
                    case (int)JniError.JNI_EVERSION:
                        errorMessage = "failed - JNI version error";
                        break;
                    case (int)JniError.JNI_ENOMEM:
                        errorMessage = "failed - not enough memory";
                        break;
                    case (int)JniError.JNI_EEXIST:
                        errorMessage = "failed - VM already created";
                        break;
                    case (int)JniError.JNI_EINVAL:
                        errorMessage = "failed - invalid arguments";
                        break;
                    default:
                        errorMessage = "failed - return value obtained: " + ret;
                        break;
                }

                throw new InvalidOperationException(operationName + ":" + errorMessage);
            }
        }

        /// <summary>
        /// Looks up procName in the JVM library and wraps the address as delegate type T; GetExport
        /// throws if the export is missing, and the as-cast gives null if T is not the marshalled
        /// delegate type.
        /// </summary>
        T GetDelegateFromJni<T>(string procName) where T : class
            => Marshal.GetDelegateForFunctionPointer(WrapperGetProcAddress(_vmDllModule, procName), typeof(T)) as T;

        #region IJniWrapper

        /// <summary>
        /// Like most methods in this region, this is a one-line forward. The
        /// ExceptionCheckedJniCall overload inserts JniEnvLocal as the delegate's first argument,
        /// so callers pass only the JNI arguments, and a Java exception raised by the call comes
        /// back as a CLR exception.
        /// </summary>
        public IntPtr GetStaticFieldID(IntPtr classP, string fieldName, string fieldSignature) => ExceptionCheckedJniCall<IntPtr, string, string, IntPtr>(_env.GetDelegate<GetStaticFieldID>().Invoke, classP, fieldName, fieldSignature);

        /// <summary>
        /// With setGlobal true, the reference from DefineClass is promoted with NewGlobalRef, which
        /// raises GlobalRefCount; with false, the reference is returned as JNI gave it. A zero
        /// result passes through unchanged.
        /// </summary>
        public IntPtr DefineClass(string className, IntPtr loader, byte[] buf, int len, bool setGlobal = true)
        {
            var retVal = ExceptionCheckedJniCall<string, IntPtr, byte[], int, IntPtr>(_env.GetDelegate<DefineClass>().Invoke, className, loader, buf, len);
            if (!setGlobal) return retVal;
            return NewGlobalRef(retVal);
        }

        /// <summary>
        /// With setGlobal false, the lookup is neither cached nor promoted, and the caller owns the
        /// returned reference. With setGlobal true, repeated calls with the same name return the
        /// same global reference, which the cache releases in Clear. Callers must therefore not
        /// delete it themselves.
        /// </summary>
        public IntPtr FindClass(string className, bool setGlobal = true)
        {
            if (!setGlobal)
            {
                return ExceptionCheckedJniCall<string, IntPtr>(_env.GetDelegate<FindClass>().Invoke, className);
            }
            lock (classesPtrLock)
            {
                IntPtr foundPtr = IntPtr.Zero;
                if (!classesPtr.TryGetValue(className, out foundPtr))
                {
                    // If the class is not found, the pending Java error makes this call throw, so
                    // nothing is added to the cache and a later call tries again.
                    IntPtr localPtr = ExceptionCheckedJniCall<string, IntPtr>(_env.GetDelegate<FindClass>().Invoke, className);
                    // Only the global reference is kept in the cache, and the local reference
                    // from FindClass is deleted. Entries live until Clear runs on DetachThread.
                    foundPtr = NewGlobalRef(localPtr);
                    // The local reference is released once its global copy exists; DeleteRef asks
                    // JNI for the reference type to choose the matching delete call.
                    DeleteRef(localPtr);
                    classesPtr.Add(className, foundPtr);
                }
                return foundPtr;
            }
        }

        /// <summary>
        /// The JNI version arrives as an int and is widened to long.
        /// </summary>
        public long GetVersion() => ExceptionCheckedJniCall<int>(_env.GetDelegate<GetVersion>().Invoke);

        public IntPtr FromReflectedField(IntPtr reflectedField) => ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<FromReflectedField>().Invoke, reflectedField);

        public IntPtr FromReflectedMethod(IntPtr reflectedMethod) => ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<FromReflectedMethod>().Invoke, reflectedMethod);

        public IntPtr ToReflectedMethod(IntPtr cls, IntPtr methodID, bool isStatic) => ExceptionCheckedJniCall<IntPtr, IntPtr, bool, IntPtr>(_env.GetDelegate<ToReflectedMethod>().Invoke, cls, methodID, isStatic);

        public bool IsAssignableFrom(IntPtr sub, IntPtr sup) => ExceptionCheckedJniCall<IntPtr, IntPtr, bool>(_env.GetDelegate<IsAssignableFrom>().Invoke, sub, sup);

        public IntPtr ToReflectedField(IntPtr cls, IntPtr fieldID, bool isStatic) => ExceptionCheckedJniCall<IntPtr, IntPtr, bool, IntPtr>(_env.GetDelegate<ToReflectedField>().Invoke, cls, fieldID, isStatic);

        // Throw and ThrowNew leave their exception pending for the Java caller, so they are the
        // two calls not checked.
        public int Throw(IntPtr obj) => _env.GetDelegate<Throw>()(JniEnvLocal, obj);

        public int ThrowNew(IntPtr clazz, string msg) => _env.GetDelegate<ThrowNew>()(JniEnvLocal, clazz, msg);

        /// <summary>
        /// ExceptionCheckedJniCall clears any pending exception before running the delegate. A Java
        /// exception pending before this call is therefore discarded, and ExceptionOccurred returns
        /// zero for it.
        /// </summary>
        public IntPtr ExceptionOccurred() => ExceptionCheckedJniCall<IntPtr>(_env.GetDelegate<ExceptionOccurred>().Invoke);

        /// <summary>
        /// Goes through the same pre-call clear, so an exception pending before the call is cleared
        /// before it can be described.
        /// </summary>
        public void ExceptionDescribe() => ExceptionCheckedJniCallA(_env.GetDelegate<ExceptionDescribe>().Invoke);

        public void ExceptionClear() => ExceptionCheckedJniCallA(_env.GetDelegate<ExceptionClear>().Invoke);

        public void FatalError(string msg) => ExceptionCheckedJniCallA(_env.GetDelegate<FatalError>().Invoke, msg);

        /// <summary>
        /// Returns the JNI status; a frame pushed here is popped with PopLocalFrame, which hands
        /// back a new local reference for result in the outer frame.
        /// </summary>
        public int PushLocalFrame(int capacity) => ExceptionCheckedJniCall<int, int>(_env.GetDelegate<PushLocalFrame>().Invoke, capacity);

        public IntPtr PopLocalFrame(IntPtr result) => ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<PopLocalFrame>().Invoke, result);

        public bool IsSameObject(IntPtr obj1, IntPtr obj2) => ExceptionCheckedJniCall<IntPtr, IntPtr, bool>(_env.GetDelegate<IsSameObject>().Invoke, obj1, obj2);

        public int EnsureLocalCapacity(int capacity) => ExceptionCheckedJniCall<int, int>(_env.GetDelegate<EnsureLocalCapacity>().Invoke, capacity);

        public IntPtr AllocObject(IntPtr clazz) => ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<AllocObject>().Invoke, clazz);

        public IntPtr NewObjectV(IntPtr clazz, IntPtr methodID, IntPtr args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, IntPtr>(_env.GetDelegate<NewObjectV>().Invoke, clazz, methodID, args);

        public IntPtr NewObjectA(IntPtr clazz, IntPtr methodID, JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], IntPtr>(_env.GetDelegate<NewObjectA>().Invoke, clazz, methodID, args);

        public IntPtr GetObjectClass(IntPtr obj) => ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<GetObjectClass>().Invoke, obj);

        public bool IsInstanceOf(IntPtr obj, IntPtr clazz) => ExceptionCheckedJniCall<IntPtr, IntPtr, bool>(_env.GetDelegate<IsInstanceOf>().Invoke, obj, clazz);

        public IntPtr GetStaticObjectField(IntPtr classP, IntPtr fieldId) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr>(_env.GetDelegate<GetStaticObjectField>().Invoke, classP, fieldId);

        public bool GetStaticBooleanField(IntPtr classP, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, bool>(_env.GetDelegate<GetStaticBooleanField>().Invoke, classP, fieldID);

        public byte GetStaticByteField(IntPtr classP, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, byte>(_env.GetDelegate<GetStaticByteField>().Invoke, classP, fieldID);

        public char GetStaticCharField(IntPtr classP, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, char>(_env.GetDelegate<GetStaticCharField>().Invoke, classP, fieldID);

        public short GetStaticShortField(IntPtr classP, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, short>(_env.GetDelegate<GetStaticShortField>().Invoke, classP, fieldID);

        public int GetStaticIntField(IntPtr classP, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, int>(_env.GetDelegate<GetStaticIntField>().Invoke, classP, fieldID);

        public long GetStaticLongField(IntPtr classP, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, long>(_env.GetDelegate<GetStaticLongField>().Invoke, classP, fieldID);

        public float GetStaticFloatField(IntPtr classP, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, float>(_env.GetDelegate<GetStaticFloatField>().Invoke, classP, fieldID);

        public double GetStaticDoubleField(IntPtr classP, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, double>(_env.GetDelegate<GetStaticDoubleField>().Invoke, classP, fieldID);

        public void SetStaticObjectField(IntPtr classP, IntPtr fieldId, IntPtr val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetStaticObjectField>().Invoke, classP, fieldId, val);

        public void SetStaticBooleanField(IntPtr classP, IntPtr fieldID, bool value) => ExceptionCheckedJniCallA(_env.GetDelegate<SetStaticBooleanField>().Invoke, classP, fieldID, value);

        public void SetStaticByteField(IntPtr classP, IntPtr fieldID, byte value) => ExceptionCheckedJniCallA(_env.GetDelegate<SetStaticByteField>().Invoke, classP, fieldID, value);

        public void SetStaticCharField(IntPtr classP, IntPtr fieldID, char value) => ExceptionCheckedJniCallA(_env.GetDelegate<SetStaticCharField>().Invoke, classP, fieldID, value);

        public void SetStaticShortField(IntPtr classP, IntPtr fieldID, short value) => ExceptionCheckedJniCallA(_env.GetDelegate<SetStaticShortField>().Invoke, classP, fieldID, value);

        public void SetStaticIntField(IntPtr classP, IntPtr fieldID, int value) => ExceptionCheckedJniCallA(_env.GetDelegate<SetStaticIntField>().Invoke, classP, fieldID, value);

        public void SetStaticLongField(IntPtr classP, IntPtr fieldID, long value) => ExceptionCheckedJniCallA(_env.GetDelegate<SetStaticLongField>().Invoke, classP, fieldID, value);

        public void SetStaticFloatField(IntPtr classP, IntPtr fieldID, float value) => ExceptionCheckedJniCallA(_env.GetDelegate<SetStaticFloatField>().Invoke, classP, fieldID, value);

        public void SetStaticDoubleField(IntPtr classP, IntPtr fieldID, double value) => ExceptionCheckedJniCallA(_env.GetDelegate<SetStaticDoubleField>().Invoke, classP, fieldID, value);

        public IntPtr GetObjectField(IntPtr obj, IntPtr fieldId) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr>(_env.GetDelegate<GetObjectField>().Invoke, obj, fieldId);

        public bool GetBooleanField(IntPtr obj, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, bool>(_env.GetDelegate<GetBooleanField>().Invoke, obj, fieldID);

        public byte GetByteField(IntPtr obj, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, byte>(_env.GetDelegate<GetByteField>().Invoke, obj, fieldID);

        public char GetCharField(IntPtr obj, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, char>(_env.GetDelegate<GetCharField>().Invoke, obj, fieldID);

        public short GetShortField(IntPtr obj, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, short>(_env.GetDelegate<GetShortField>().Invoke, obj, fieldID);

        public int GetIntField(IntPtr obj, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, int>(_env.GetDelegate<GetIntField>().Invoke, obj, fieldID);

        public long GetLongField(IntPtr obj, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, long>(_env.GetDelegate<GetLongField>().Invoke, obj, fieldID);

        public float GetFloatField(IntPtr obj, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, float>(_env.GetDelegate<GetFloatField>().Invoke, obj, fieldID);

        public double GetDoubleField(IntPtr obj, IntPtr fieldID) => ExceptionCheckedJniCall<IntPtr, IntPtr, double>(_env.GetDelegate<GetDoubleField>().Invoke, obj, fieldID);

        public void SetObjectField(IntPtr obj, IntPtr fieldId, IntPtr val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetObjectField>().Invoke, obj, fieldId, val);

        public void SetBooleanField(IntPtr obj, IntPtr fieldID, bool val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetBooleanField>().Invoke, obj, fieldID, val);

        public void SetByteField(IntPtr obj, IntPtr fieldID, byte val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetByteField>().Invoke, obj, fieldID, val);

        public void SetCharField(IntPtr obj, IntPtr fieldID, char val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetCharField>().Invoke, obj, fieldID, val);

        public void SetShortField(IntPtr obj, IntPtr fieldID, short val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetShortField>().Invoke, obj, fieldID, val);

        public void SetIntField(IntPtr obj, IntPtr fieldID, int val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetIntField>().Invoke, obj, fieldID, val);

        public void SetLongField(IntPtr obj, IntPtr fieldID, long val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetLongField>().Invoke, obj, fieldID, val);

        public void SetFloatField(IntPtr obj, IntPtr fieldID, float val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetFloatField>().Invoke, obj, fieldID, val);

        public void SetDoubleField(IntPtr obj, IntPtr fieldID, double val) => ExceptionCheckedJniCallA(_env.GetDelegate<SetDoubleField>().Invoke, obj, fieldID, val);

        public IntPtr GetMethodID(IntPtr classP, string name, string sig) => ExceptionCheckedJniCall<IntPtr, string, string, IntPtr>(_env.GetDelegate<GetMethodID>().Invoke, classP, name, sig);

        public IntPtr GetStaticMethodID(IntPtr classP, string name, string sig) => ExceptionCheckedJniCall<IntPtr, string, string, IntPtr>(_env.GetDelegate<GetStaticMethodID>().Invoke, classP, name, sig);

        public IntPtr GetSuperclass(IntPtr subClassP) => ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<GetSuperclass>().Invoke, subClassP);

        /// <summary>
        /// The Call family uses the JValue-array variants of the JNI functions; the params form
        /// lets callers list JValues directly, and calling with no arguments passes an empty array.
        /// </summary>
        public byte CallByteMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], byte>(_env.GetDelegate<CallByteMethodA>().Invoke, obj, methodId, args);

        public short CallShortMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], short>(_env.GetDelegate<CallShortMethodA>().Invoke, obj, methodId, args);

        public int CallIntMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], int>(_env.GetDelegate<CallIntMethodA>().Invoke, obj, methodId, args);

        public long CallLongMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], long>(_env.GetDelegate<CallLongMethodA>().Invoke, obj, methodId, args);

        public char CallCharMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], char>(_env.GetDelegate<CallCharMethodA>().Invoke, obj, methodId, args);

        public float CallFloatMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], float>(_env.GetDelegate<CallFloatMethodA>().Invoke, obj, methodId, args);

        public double CallDoubleMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], double>(_env.GetDelegate<CallDoubleMethodA>().Invoke, obj, methodId, args);

        public bool CallBooleanMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], bool>(_env.GetDelegate<CallBooleanMethodA>().Invoke, obj, methodId, args);

        public IntPtr CallObjectMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], IntPtr>(_env.GetDelegate<CallObjectMethodA>().Invoke, obj, methodId, args);

        public void CallVoidMethod(IntPtr obj, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCallA(_env.GetDelegate<CallVoidMethodA>().Invoke, obj, methodId, args);

        /// <summary>
        /// Same NewObjectA delegate as NewObjectA above, offered with a params argument list.
        /// </summary>
        public IntPtr NewObject(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], IntPtr>(_env.GetDelegate<NewObjectA>().Invoke, classP, methodId, args);

        /// <summary>
        /// JNI reads the text as modified UTF-8; the string is marshalled by the delegate's own
        /// declaration.
        /// </summary>
        public IntPtr NewStringUTF(string utf) => ExceptionCheckedJniCall<string, IntPtr>(_env.GetDelegate<NewStringUTF>().Invoke, utf);

        /// <summary>
        /// Builds the Java string from UTF-16 code units instead of modified UTF-8. For example,
        /// "héllo" becomes 10 bytes with Encoding.Unicode, and 10 / CharSize (2) gives the length
        /// of 5 chars passed to JNI. A null string makes GetBytes throw.
        /// </summary>
        public unsafe IntPtr NewString(string s)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(s);
            // The pointer is valid only while the array is pinned, so the JNI call stays inside
            // the fixed statement; for an empty string the pinned address is zero and the length
            // 0.
            fixed (byte* p = bytes)
                return ExceptionCheckedJniCall<IntPtr, int, IntPtr>(_env.GetDelegate<NewString>().Invoke, (IntPtr)p, bytes.Length / UnicodeEncoding.CharSize);
        }

        public byte CallStaticByteMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], byte>(_env.GetDelegate<CallStaticByteMethodA>().Invoke, classP, methodId, args);

        public short CallStaticShortMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], short>(_env.GetDelegate<CallStaticShortMethodA>().Invoke, classP, methodId, args);

        public int CallStaticIntMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], int>(_env.GetDelegate<CallStaticIntMethodA>().Invoke, classP, methodId, args);

        public long CallStaticLongMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], long>(_env.GetDelegate<CallStaticLongMethodA>().Invoke, classP, methodId, args);

        public char CallStaticCharMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], char>(_env.GetDelegate<CallStaticCharMethodA>().Invoke, classP, methodId, args);

        public float CallStaticFloatMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], float>(_env.GetDelegate<CallStaticFloatMethodA>().Invoke, classP, methodId, args);

        public double CallStaticDoubleMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], double>(_env.GetDelegate<CallStaticDoubleMethodA>().Invoke, classP, methodId, args);

        public bool CallStaticBooleanMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], bool>(_env.GetDelegate<CallStaticBooleanMethodA>().Invoke, classP, methodId, args);

        public void CallStaticVoidMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCallA(_env.GetDelegate<CallStaticVoidMethodA>().Invoke, classP, methodId, args);

        public IntPtr CallStaticObjectMethod(IntPtr classP, IntPtr methodId, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, JValue[], IntPtr>(_env.GetDelegate<CallStaticObjectMethodA>().Invoke, classP, methodId, args);

        public string GetString(IntPtr stringPointer)
        {
            // The zero second argument means the caller does not ask whether JNI copied the
            // characters.
            var stringChars = ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr>(_env.GetDelegate<GetStringChars>().Invoke, stringPointer, IntPtr.Zero);
            try
            {
                // The chars are not zero-terminated, so the Java length bounds the read.
                return Marshal.PtrToStringUni(stringChars, ExceptionCheckedJniCall<IntPtr, int>(_env.GetDelegate<GetStringLength>().Invoke, stringPointer));
            }
            finally
            {
                // Runs even if the length call or the marshalling throws, so the characters
                // obtained above are always handed back to JNI.
                ExceptionCheckedJniCallA(_env.GetDelegate<ReleaseStringChars>().Invoke, stringPointer, stringChars);
            }
        }

        /// <summary>
        /// Reads the Java array length, allocates a CLR array of that size and copies the whole
        /// region from index 0 with the given Get…ArrayRegion delegate; an empty Java array yields
        /// an empty CLR array.
        /// </summary>
        private T[] GetPrimitiveArray<T>(IntPtr arrayPtr, Action<IntPtr, IntPtr, int, int, T[]> func)
        {
            var len = ExceptionCheckedJniCall<IntPtr, int>(_env.GetDelegate<GetArrayLength>().Invoke, arrayPtr);
            var ret = new T[len];
            ExceptionCheckedJniCallA(func, arrayPtr, 0, len, ret);
            return ret;
        }

        /// <summary>
        /// Copies length elements from values[0] onward into the Java array starting at startIndex.
        /// For example, startIndex 3 and length 2 write values[0] and values[1] to Java indices 3
        /// and 4.
        /// </summary>
        private void SetPrimitiveArray<T>(IntPtr arrayPtr, Action<IntPtr, IntPtr, int, int, T[]> func, int startIndex, int length, T[] values) => ExceptionCheckedJniCallA(func, arrayPtr, startIndex, length, values);

        public int GetArrayLength(IntPtr arrayPtr) => ExceptionCheckedJniCall<IntPtr, int>(_env.GetDelegate<GetArrayLength>().Invoke, arrayPtr);

        /// <summary>
        /// Java booleans travel as bytes here; any nonzero byte reads as true.
        /// </summary>
        public bool[] GetBooleanArray(IntPtr arrayPtr) => GetPrimitiveArray<byte>(arrayPtr, _env.GetDelegate<GetBooleanArrayRegion>().Invoke).Select(b => b != 0).ToArray();

        /// <summary>
        /// Converts the whole values array, true to 1 and false to 0, before only length elements
        /// are written.
        /// </summary>
        public void SetBooleanArray(IntPtr arrayPtr, int startIndex, int length, bool[] values) => SetPrimitiveArray<byte>(arrayPtr, _env.GetDelegate<SetBooleanArrayRegion>().Invoke, startIndex, length, values.Select(b => b ? (byte)1 : (byte)0).ToArray());

        public byte[] GetByteArray(IntPtr arrayPtr) => GetPrimitiveArray<byte>(arrayPtr, _env.GetDelegate<GetByteArrayRegion>().Invoke);

        public void SetByteArray(IntPtr arrayPtr, int startIndex, int length, byte[] values) => SetPrimitiveArray<byte>(arrayPtr, _env.GetDelegate<SetByteArrayRegion>().Invoke, startIndex, length, values);

        /// <summary>
        /// Java chars are UTF-16 code units carried as ushort and cast one by one to char.
        /// </summary>
        public char[] GetCharArray(IntPtr arrayPtr) => GetPrimitiveArray<ushort>(arrayPtr, _env.GetDelegate<GetCharArrayRegion>().Invoke).Select(s => (char)s).ToArray();

        public void SetCharArray(IntPtr arrayPtr, int startIndex, int length, char[] values) => SetPrimitiveArray<ushort>(arrayPtr, _env.GetDelegate<SetCharArrayRegion>().Invoke, startIndex, length, values.Select(s => (ushort)s).ToArray());

        public short[] GetShortArray(IntPtr arrayPtr) => GetPrimitiveArray<short>(arrayPtr, _env.GetDelegate<GetShortArrayRegion>().Invoke);

        public void SetShortArray(IntPtr arrayPtr, int startIndex, int length, short[] values) => SetPrimitiveArray<short>(arrayPtr, _env.GetDelegate<SetShortArrayRegion>().Invoke, startIndex, length, values);

        public int[] GetIntArray(IntPtr arrayPtr) => GetPrimitiveArray<int>(arrayPtr, _env.GetDelegate<GetIntArrayRegion>().Invoke);

        public void SetIntArray(IntPtr arrayPtr, int startIndex, int length, int[] values) => SetPrimitiveArray<int>(arrayPtr, _env.GetDelegate<SetIntArrayRegion>().Invoke, startIndex, length, values);

        public long[] GetLongArray(IntPtr arrayPtr) => GetPrimitiveArray<long>(arrayPtr, _env.GetDelegate<GetLongArrayRegion>().Invoke);

        public void SetLongArray(IntPtr arrayPtr, int startIndex, int length, long[] values) => SetPrimitiveArray<long>(arrayPtr, _env.GetDelegate<SetLongArrayRegion>().Invoke, startIndex, length, values);

        public float[] GetFloatArray(IntPtr arrayPtr) => GetPrimitiveArray<float>(arrayPtr, _env.GetDelegate<GetFloatArrayRegion>().Invoke);

        public void SetFloatArray(IntPtr arrayPtr, int startIndex, int length, float[] values) => SetPrimitiveArray<float>(arrayPtr, _env.GetDelegate<SetFloatArrayRegion>().Invoke, startIndex, length, values);

        public double[] GetDoubleArray(IntPtr arrayPtr) => GetPrimitiveArray<double>(arrayPtr, _env.GetDelegate<GetDoubleArrayRegion>().Invoke);

        public void SetDoubleArray(IntPtr arrayPtr, int startIndex, int length, double[] values) => SetPrimitiveArray<double>(arrayPtr, _env.GetDelegate<SetDoubleArrayRegion>().Invoke, startIndex, length, values);

        /// <summary>
        /// Makes one GetObjectArrayElement call per element. Each returned entry is a new reference
        /// that the caller must release. An array of n elements creates n such references.
        /// </summary>
        public IntPtr[] GetArray(IntPtr arrayPtr)
        {
            var len = ExceptionCheckedJniCall<IntPtr, int>(_env.GetDelegate<GetArrayLength>().Invoke, arrayPtr);
            var ret = new IntPtr[len];
            for (int i = 0; i < len; i++) ret[i] = ExceptionCheckedJniCall<IntPtr, int, IntPtr>(_env.GetDelegate<GetObjectArrayElement>().Invoke, arrayPtr, i);
            return ret;
        }

        /// <summary>
        /// Stores val at index; a zero val leaves a Java null at that slot.
        /// </summary>
        public void SetArray(IntPtr arrayPtr, int index, IntPtr val) => ExceptionCheckedJniCallA<IntPtr, int, IntPtr>(_env.GetDelegate<SetObjectArrayElement>().Invoke, arrayPtr, index, val);

        /// <summary>
        /// Creates a Java array of elements.Length and fills every slot in one region write, each
        /// true stored as 1 and each false as 0; an empty input yields an empty Java array.
        /// </summary>
        public IntPtr NewBooleanArray(bool[] elements)
        {
            var ret = ExceptionCheckedJniCall<int, IntPtr>(_env.GetDelegate<NewBooleanArray>().Invoke, elements.Length);
            ExceptionCheckedJniCallA<IntPtr, int, int, byte[]>(_env.GetDelegate<SetBooleanArrayRegion>().Invoke, ret, 0, elements.Length, elements.Select(b => b ? (byte)1 : (byte)0).ToArray());
            return ret;
        }

        /// <summary>
        /// Same create-then-fill pattern as NewBooleanArray, without conversion; the returned
        /// reference belongs to the caller.
        /// </summary>
        public IntPtr NewByteArray(byte[] elements)
        {
            var ret = ExceptionCheckedJniCall<int, IntPtr>(_env.GetDelegate<NewByteArray>().Invoke, elements.Length);
            ExceptionCheckedJniCallA<IntPtr, int, int, byte[]>(_env.GetDelegate<SetByteArrayRegion>().Invoke, ret, 0, elements.Length, elements);
            return ret;
        }

        /// <summary>
        /// Chars are cast to ushort code units before the region write.
        /// </summary>
        public IntPtr NewCharArray(char[] elements)
        {
            var ret = ExceptionCheckedJniCall<int, IntPtr>(_env.GetDelegate<NewCharArray>().Invoke, elements.Length);
            ExceptionCheckedJniCallA<IntPtr, int, int, ushort[]>(_env.GetDelegate<SetCharArrayRegion>().Invoke, ret, 0, elements.Length, elements.Select(c => (ushort)c).ToArray());
            return ret;
        }

        public IntPtr NewShortArray(short[] elements)
        {
            var ret = ExceptionCheckedJniCall<int, IntPtr>(_env.GetDelegate<NewShortArray>().Invoke, elements.Length);
            ExceptionCheckedJniCallA<IntPtr, int, int, short[]>(_env.GetDelegate<SetShortArrayRegion>().Invoke, ret, 0, elements.Length, elements);
            return ret;
        }

        public IntPtr NewIntArray(int[] elements)
        {
            var ret = ExceptionCheckedJniCall<int, IntPtr>(_env.GetDelegate<NewIntArray>().Invoke, elements.Length);
            ExceptionCheckedJniCallA<IntPtr, int, int, int[]>(_env.GetDelegate<SetIntArrayRegion>().Invoke, ret, 0, elements.Length, elements);
            return ret;
        }

        public IntPtr NewLongArray(long[] elements)
        {
            var ret = ExceptionCheckedJniCall<int, IntPtr>(_env.GetDelegate<NewLongArray>().Invoke, elements.Length);
            ExceptionCheckedJniCallA<IntPtr, int, int, long[]>(_env.GetDelegate<SetLongArrayRegion>().Invoke, ret, 0, elements.Length, elements);
            return ret;
        }

        public IntPtr NewFloatArray(float[] elements)
        {
            var ret = ExceptionCheckedJniCall<int, IntPtr>(_env.GetDelegate<NewFloatArray>().Invoke, elements.Length);
            ExceptionCheckedJniCallA<IntPtr, int, int, float[]>(_env.GetDelegate<SetFloatArrayRegion>().Invoke, ret, 0, elements.Length, elements);
            return ret;
        }

        public IntPtr NewDoubleArray(double[] elements)
        {
            var ret = ExceptionCheckedJniCall<int, IntPtr>(_env.GetDelegate<NewDoubleArray>().Invoke, elements.Length);
            ExceptionCheckedJniCallA<IntPtr, int, int, double[]>(_env.GetDelegate<SetDoubleArrayRegion>().Invoke, ret, 0, elements.Length, elements);
            return ret;
        }

        /// <summary>
        /// The array is created with a null initial element.
        /// </summary>
        public IntPtr NewObjectArray(IntPtr classP, IntPtr[] elements)
        {
            // The array starts with every slot null, and the class reference sets the element type
            // Java checks on each store.
            var ret = ExceptionCheckedJniCall<int, IntPtr, IntPtr, IntPtr>(_env.GetDelegate<NewObjectArray>().Invoke, elements.Length, classP, IntPtr.Zero);
            // One JNI call per element; a zero entry in elements stays null in the Java array, and
            // an element of the wrong type makes the store throw through the exception check.
            for (int i = 0; i < elements.Length; i++) ExceptionCheckedJniCallA<IntPtr, int, IntPtr>(_env.GetDelegate<SetObjectArrayElement>().Invoke, ret, i, elements[i]);
            return ret;
        }

        /// <summary>
        /// A zero pointer is returned as is, with no JNI call and no change to LocalRefCount.
        /// </summary>
        public IntPtr NewLocalRef(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return ptr;
            Interlocked.Increment(ref _LocalRefCount);
            return ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<NewLocalRef>().Invoke, ptr);
        }

        /// <summary>
        /// A zero pointer is returned as is; otherwise GlobalRefCount rises by one and the new
        /// global reference stays valid until DeleteGlobalRef, independent of the thread.
        /// </summary>
        public IntPtr NewGlobalRef(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return ptr;
            Interlocked.Increment(ref _GlobalRefCount);
            return ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<NewGlobalRef>().Invoke, ptr);
        }

        /// <summary>
        /// A zero pointer is returned as is; otherwise WeakGlobalRefCount rises by one.
        /// </summary>
        public IntPtr NewWeakGlobalRef(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return ptr;
            Interlocked.Increment(ref _WeakGlobalRefCount);
            return ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<NewWeakGlobalRef>().Invoke, ptr);
        }

        /// <summary>
        /// A zero pointer is skipped without a JNI call.
        /// </summary>
        public void DeleteLocalRef(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return;
            ExceptionCheckedJniCallA<IntPtr>(_env.GetDelegate<DeleteLocalRef>().Invoke, ptr);
        }

        /// <summary>
        /// A zero pointer is skipped; otherwise GlobalRefCount falls by one before JNI deletes the
        /// reference.
        /// </summary>
        public void DeleteGlobalRef(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return;
            Interlocked.Decrement(ref _GlobalRefCount);
            ExceptionCheckedJniCallA<IntPtr>(_env.GetDelegate<DeleteGlobalRef>().Invoke, ptr);
        }

        /// <summary>
        /// A zero pointer is skipped; otherwise WeakGlobalRefCount falls by one before the delete.
        /// </summary>
        public void DeleteWeakGlobalRef(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return;
            Interlocked.Decrement(ref _WeakGlobalRefCount);
            ExceptionCheckedJniCallA<IntPtr>(_env.GetDelegate<DeleteWeakGlobalRef>().Invoke, ptr);
        }

        /// <summary>
        /// The Nonvirtual family runs the method body defined in clazz, not an override in the
        /// object's runtime class, and takes its arguments as a JValue array.
        /// </summary>
        public IntPtr CallNonvirtualObjectMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, JValue[], IntPtr>(_env.GetDelegate<CallNonvirtualObjectMethod>().Invoke, obj, clazz, methodID, args);

        public bool CallNonvirtualBooleanMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, JValue[], bool>(_env.GetDelegate<CallNonvirtualBooleanMethod>().Invoke, obj, clazz, methodID, args);

        public byte CallNonvirtualByteMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, JValue[], byte>(_env.GetDelegate<CallNonvirtualByteMethod>().Invoke, obj, clazz, methodID, args);

        public char CallNonvirtualCharMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, JValue[], char>(_env.GetDelegate<CallNonvirtualCharMethod>().Invoke, obj, clazz, methodID, args);

        public short CallNonvirtualShortMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, JValue[], short>(_env.GetDelegate<CallNonvirtualShortMethod>().Invoke, obj, clazz, methodID, args);

        public int CallNonvirtualIntMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, JValue[], int>(_env.GetDelegate<CallNonvirtualIntMethod>().Invoke, obj, clazz, methodID, args);

        public long CallNonvirtualLongMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, JValue[], long>(_env.GetDelegate<CallNonvirtualLongMethod>().Invoke, obj, clazz, methodID, args);

        public float CallNonvirtualFloatMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, JValue[], float>(_env.GetDelegate<CallNonvirtualFloatMethod>().Invoke, obj, clazz, methodID, args);

        public double CallNonvirtualDoubleMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCall<IntPtr, IntPtr, IntPtr, JValue[], double>(_env.GetDelegate<CallNonvirtualDoubleMethod>().Invoke, obj, clazz, methodID, args);

        public void CallNonvirtualVoidMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args) => ExceptionCheckedJniCallA<IntPtr, IntPtr, IntPtr, JValue[]>(_env.GetDelegate<CallNonvirtualVoidMethod>().Invoke, obj, clazz, methodID, args);

        public IntPtr GetFieldID(IntPtr clazz, string name, string sig) => ExceptionCheckedJniCall<IntPtr, string, string, IntPtr>(_env.GetDelegate<GetFieldID>().Invoke, clazz, name, sig);

        /// <summary>
        /// The count given to JNI is methods.Length, so the array and the count cannot disagree; a
        /// null array throws before any JNI call.
        /// </summary>
        public int RegisterNatives(IntPtr clazz, JNINativeMethod[] methods) => ExceptionCheckedJniCall<IntPtr, JNINativeMethod[], int, int>(_env.GetDelegate<RegisterNatives>().Invoke, clazz, methods, methods.Length);

        public int UnregisterNatives(IntPtr clazz) => ExceptionCheckedJniCall<IntPtr, int>(_env.GetDelegate<UnregisterNatives>().Invoke, clazz);

        /// <summary>
        /// Returns the JNI status; by the JNI rules, each successful MonitorEnter must be matched
        /// by a MonitorExit on the same thread.
        /// </summary>
        public int MonitorEnter(IntPtr obj) => ExceptionCheckedJniCall<IntPtr, int>(_env.GetDelegate<MonitorEnter>().Invoke, obj);

        public int MonitorExit(IntPtr obj) => ExceptionCheckedJniCall<IntPtr, int>(_env.GetDelegate<MonitorExit>().Invoke, obj);

        public bool ExceptionCheck() => throw new NotImplementedException("Wrapper will erase expection. Do not use it directly, added only for JNI interface compliance.");

        /// <summary>
        /// The memory at address must stay valid for as long as Java code can reach the returned
        /// buffer.
        /// </summary>
        public IntPtr NewDirectByteBuffer(IntPtr address, long capacity) => ExceptionCheckedJniCall<IntPtr, long, IntPtr>(_env.GetDelegate<NewDirectByteBuffer>().Invoke, address, capacity);

        public IntPtr GetDirectBufferAddress(IntPtr buf) => ExceptionCheckedJniCall<IntPtr, IntPtr>(_env.GetDelegate<GetDirectBufferAddress>().Invoke, buf);

        public long GetDirectBufferCapacity(IntPtr buf) => ExceptionCheckedJniCall<IntPtr, long>(_env.GetDelegate<GetDirectBufferCapacity>().Invoke, buf);

        /// <summary>
        /// DeleteRef relies on this same JNI query to pick the matching delete call.
        /// </summary>
        public jobjectRefType GetObjectRefType(IntPtr obj) => ExceptionCheckedJniCall<IntPtr, jobjectRefType>(_env.GetDelegate<GetObjectRefType>().Invoke, obj);

        /// <summary>
        /// True when the wrapper was built without a setup wrapper.
        /// </summary>
        public bool IsExternalEnvironment => _setupJVMWrapper == null;

        public ISetupJVMWrapper SetupJVMWrapper => _setupJVMWrapper;

        // Exception-catching wrapper 

        A ExceptionCheckedJniCall<A>(Func<IntPtr, A> func) => ExceptionCheckedJniCall(() => func(JniEnvLocal));
        /// <summary>
        /// Each overload captures its arguments in a closure, and JniEnvLocal is read when the
        /// closure runs, inside the check. The environment pointer is therefore that of the thread
        /// making the call.
        /// </summary>
        B ExceptionCheckedJniCall<A, B>(Func<IntPtr, A, B> func, A arg1) => ExceptionCheckedJniCall(() => func(JniEnvLocal, arg1));
        C ExceptionCheckedJniCall<A, B, C>(Func<IntPtr, A, B, C> func, A arg1, B arg2) => ExceptionCheckedJniCall(() => func(JniEnvLocal, arg1, arg2));
        D ExceptionCheckedJniCall<A, B, C, D>(Func<IntPtr, A, B, C, D> func, A arg1, B arg2, C arg3) => ExceptionCheckedJniCall(() => func(JniEnvLocal, arg1, arg2, arg3));
        E ExceptionCheckedJniCall<A, B, C, D, E>(Func<IntPtr, A, B, C, D, E> func, A arg1, B arg2, C arg3, D arg4) => ExceptionCheckedJniCall(() => func(JniEnvLocal, arg1, arg2, arg3, arg4));
        /// <summary>
        /// The A overloads wrap a JNI function with no result in a closure that returns null, so
        /// void calls share the same exception check.
        /// </summary>
        void ExceptionCheckedJniCallA(Action<IntPtr> func) => ExceptionCheckedJniCall<object>(() => { func(JniEnvLocal); return null; });
        void ExceptionCheckedJniCallA<A>(Action<IntPtr, A> func, A arg1) => ExceptionCheckedJniCall<object>(() => { func(JniEnvLocal, arg1); return null; });
        void ExceptionCheckedJniCallA<A, B>(Action<IntPtr, A, B> func, A arg1, B arg2) => ExceptionCheckedJniCall<object>(() => { func(JniEnvLocal, arg1, arg2); return null; });
        void ExceptionCheckedJniCallA<A, B, C>(Action<IntPtr, A, B, C> func, A arg1, B arg2, C arg3) => ExceptionCheckedJniCall<object>(() => { func(JniEnvLocal, arg1, arg2, arg3); return null; });
        void ExceptionCheckedJniCallA<A, B, C, D>(Action<IntPtr, A, B, C, D> func, A arg1, B arg2, C arg3, D arg4) => ExceptionCheckedJniCall<object>(() => { func(JniEnvLocal, arg1, arg2, arg3, arg4); return null; });

        /// <summary>
        /// Core of every wrapped call. It clears any exception left pending, runs func, and then
        /// asks JNI whether the call raised an exception. It returns the result only if no
        /// exception is pending; otherwise it converts the Java throwable and throws on the CLR
        /// side.
        /// </summary>
        T ExceptionCheckedJniCall<T>(Func<T> func)
        {
            // Clearing first ensures a stale exception from earlier work is discarded rather than
            // reported as coming from this call.
            _env.GetDelegate<ExceptionClear>()(JniEnvLocal);
            T ret = func();
            if (_env.GetDelegate<ExceptionCheck>()(JniEnvLocal))
            {
                IntPtr exception = IntPtr.Zero;
                try
                {
                    // The throwable is read as a reference and then cleared, because JNI allows
                    // few calls while an exception is pending, and the message and class queries
                    // below need normal calls.
                    exception = _env.GetDelegate<ExceptionOccurred>()(JniEnvLocal);
                    _env.GetDelegate<ExceptionClear>()(JniEnvLocal);

                    string exceptionType = GetExceptionType(exception);
                    JThrowableClass throwableClass = JThrowableClass;
                    // The message gets each cause appended. For example, an IOException "disk"
                    // caused by an EOFException "eof" yields "disk. Caused by:
                    // java.io.EOFException: eof".
                    string causeAttachedMessage = throwableClass.GetMessage(exception);
                    causeAttachedMessage = AppendCause(causeAttachedMessage, exception, throwableClass);

                    // A JCNativeException carrying a CLR exception is rebuilt as that CLR type;
                    // any other exception, a JCNativeException of Java's own too, is built below.
                    if (exceptionType == "org.selronix.jcobridge.JCNativeException" && causeAttachedMessage.StartsWith("CLRExceptionFromJVM "))
                    {
                        // For the message "CLRExceptionFromJVM [System.InvalidOperationException]
                        // boom", removing through the first '[' leaves
                        // "System.InvalidOperationException] boom".
                        string clrExceptionType = causeAttachedMessage.Remove(0, causeAttachedMessage.IndexOf('[') + 1);
                        // Cutting at the first ']' leaves "System.InvalidOperationException", the
                        // name passed to Type.GetType.
                        clrExceptionType = clrExceptionType.Substring(0, clrExceptionType.IndexOf(']'));
                        // The named CLR type needs a constructor taking one string and receives
                        // the whole message. An unresolvable name makes Type.GetType return null,
                        // and Activator.CreateInstance then throws ArgumentNullException instead.
                        throw Activator.CreateInstance(Type.GetType(clrExceptionType), new object[] { causeAttachedMessage }) as Exception;
                    }
                    else
                    {
                        // RecursiveBuildException deletes the exception reference in its own
                        // finally, so the finally below gets zero.
                        IntPtr built = exception;
                        exception = IntPtr.Zero;
                        throw RecursiveBuildException(built);
                    }
                }
                finally
                {
                    // This runs on every path. When no exception was read, or it went to
                    // RecursiveBuildException, the pointer is zero.
                    DeleteRef(exception);
                }
            }
            // Reached only when no Java exception was pending after func.
            return ret;
        }

        /// <summary>
        /// Builds a JavaException for this throwable, wrapping one built for its cause,
        /// recursively, until a throwable has no cause. A null or empty message becomes an empty
        /// string. Each level deletes its own throwable reference in the finally, including the
        /// cause references obtained here.
        /// </summary>
        private JavaException RecursiveBuildException(IntPtr exception)
        {
            try
            {
                string exceptionClassName = GetExceptionType(exception);
                string exceptionMessage = JThrowableClass.GetMessage(exception);
                IntPtr causeExceptionPtr = JThrowableClass.GetCause(exception);
                if (causeExceptionPtr == IntPtr.Zero)
                {
                    return new JavaException(exceptionClassName, string.IsNullOrEmpty(exceptionMessage) ? string.Empty : exceptionMessage, JThrowableClass.GetStackTrace(exception));
                }
                // The cause reference passes to the recursive call, whose finally releases it.
                JavaException cause = RecursiveBuildException(causeExceptionPtr);
                return new JavaException(exceptionClassName, string.IsNullOrEmpty(exceptionMessage) ? string.Empty : exceptionMessage, JThrowableClass.GetStackTrace(exception), cause);
            }
            finally
            {
                DeleteRef(exception);
            }
        }

        /// <summary>
        /// Reads getClass then Class.getName, so the result uses dots, such as
        /// "java.lang.NullPointerException"; the temporary class reference is released even if
        /// getName throws.
        /// </summary>
        private string GetExceptionType(IntPtr exception)
        {
            IntPtr exceptionClass = IntPtr.Zero;
            try
            {
                exceptionClass = JObjectClass.GetClass(exception);
                return JClassClass.GetName(exceptionClass);
            }
            finally
            {
                DeleteRef(exceptionClass);
            }
        }

        /// <summary>
        /// Walks the cause chain, adding ". Caused by: type: message" for each cause whose message
        /// is not null. A cause with a null message adds nothing, but the walk still continues to
        /// its own cause. Each cause reference is released after its recursive step returns.
        /// </summary>
        private string AppendCause(string exceptionMessage, IntPtr exception, JThrowableClass throwableClass)
        {
            IntPtr causeException = IntPtr.Zero;
            try
            {
                causeException = throwableClass.GetCause(exception);
                if (causeException == IntPtr.Zero)
                {
                    return exceptionMessage;
                }
                var causeExceptionType = GetExceptionType(causeException);
                string causeExceptionMessage = throwableClass.GetMessage(causeException);
                if (causeExceptionMessage != null)
                {
                    exceptionMessage = exceptionMessage + ". Caused by: " + causeExceptionType + ": " + causeExceptionMessage;
                }
                return AppendCause(exceptionMessage, causeException, throwableClass);
            }
            finally
            {
                DeleteRef(causeException);
            }
        }
        #endregion


        #region JCOBridge 

        /// <summary>
        /// Empties state shared by all threads: it releases the FindClass global references and
        /// disposes every cached JavaClass. Of the proxies, only the class and class-loader ones
        /// are disposed; all seven are then nulled so they are rebuilt on next use. The two locks
        /// are taken one after the other, never nested.
        /// </summary>
        private void Clear()
        {
            try
            {
                lock (classesPtrLock)
                {
                    foreach (var c in classesPtr)
                    {
                        DeleteRef(c.Value);
                    }
                    classesPtr.Clear();
                }
                lock (javaClassDictLock)
                {
                    foreach (var c in javaClassDict)
                    {
                        c.Value.Dispose();
                    }
                    javaClassDict.Clear();

                    foreach (var c in javaClassDictByJniClass)
                    {
                        c.Value.Dispose();
                    }
                    javaClassDictByJniClass.Clear();
                }

                _JClassClass?.Dispose();
                _JClassLoaderClass?.Dispose();

                _JClassClass = null;
                _JClassLoaderClass = null;
                _JConstructorClass = null;
                _JFieldClass = null;
                _JMethodClass = null;
                _JObjectClass = null;
                _JThrowableClass = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The reference type reported by JNI selects the delete call, so callers need not track
        /// which kind of reference they hold; any other type is left alone.
        /// </summary>
        public void DeleteRef(IntPtr ptr)
        {
            switch (ExceptionCheckedJniCall<IntPtr, jobjectRefType>(_env.GetDelegate<GetObjectRefType>().Invoke, ptr))
            {
                case jobjectRefType.JNIGlobalRefType: DeleteGlobalRef(ptr); break;
                case jobjectRefType.JNILocalRefType: DeleteLocalRef(ptr); break;
                case jobjectRefType.JNIWeakGlobalRefType: DeleteWeakGlobalRef(ptr); break;
                default: break;
            }
        }

        /// <summary>
        /// Clear runs first because its DeleteRef calls still need this thread's environment, which
        /// DetachCurrentThread ends. Afterwards this thread's environment pointer is set to zero,
        /// so JniEnvLocal reports zero on it. An exception from setting that value, such as one
        /// from a disposed ThreadLocal, is ignored.
        /// </summary>
        public void DetachThread()
        {
            // Clear swallows its own exceptions, so a failure there does not stop the detach
            // below.
            Clear();
            _vm.GetDelegate<DetachCurrentThread>()(_vmP);
            try
            {
                _currentThreadEnv.Value = IntPtr.Zero;
            }
            catch
            { }
        }

        /// <summary>
        /// Retrieve a JavaType class from CLR related type or JNI type classname
        /// </summary>
        /// <param name="className">CLR namespace of JNI class name</param>
        /// <returns>The <see cref="IJavaType"/> representing the class</returns>
        public JavaType GetClassByName(string className)
        {
            // Lookup and creation happen under one lock, so two threads asking for the same name
            // at once still share one JavaClass.
            lock (javaClassDictLock)
            {
                JavaClass returnType = null;
                // Dots are turned into slashes for the lookup, so "java.lang.String" and
                // "java/lang/String" find the same entry; a new entry is stored under its
                // JniClassName.
                if (!javaClassDict.TryGetValue(className.Replace('.', '/'), out returnType))
                {
                    returnType = new JavaClass(this, className);
                    javaClassDict.Add(returnType.JniClassName, returnType);
                }
                return returnType;
            }
        }

        /// <summary>
        /// The subclass, and below the superclass, are looked up or created under the lock.
        /// </summary>
        public IJavaType GetSuperclass(string className)
        {
            // The subclass is looked up or added under the lock. The lock is then released for the
            // JNI calls, and taken again only to store the superclass.
            JavaClass subclass = null;
            lock (javaClassDictLock)
            {
                if (!javaClassDict.TryGetValue(className.Replace('.', '/'), out subclass))
                {
                    subclass = new JavaClass(this, className);
                    javaClassDict.Add(subclass.JniClassName, subclass);
                }
            }

            // Calls the IntPtr overload. By the JNI rules, java.lang.Object and interfaces have no
            // superclass, so zero comes back and the ArgumentException below is thrown.
            var jSuperclass = GetSuperclass(subclass.JniClass);
            if (jSuperclass == IntPtr.Zero)
            {
                throw new ArgumentException(string.Format("Can't get the super class of {0}.", className));
            }
            // Class.getName gives the dotted name, which is converted to slashes for the
            // dictionary key.
            var name = JClassClass.GetName(jSuperclass);
            if (!string.IsNullOrEmpty(name))
            {
                var superName = name.Replace('.', '/');
                // The lock covers only the following if statement. The variable subclass is reused
                // to hold the superclass entry, which is the value returned.
                lock (javaClassDictLock)
                if (!javaClassDict.TryGetValue(superName, out subclass))
                {
                    subclass = new JavaClass(this, IntPtr.Zero, jSuperclass, null);
                    javaClassDict.Add(subclass.JniClassName, subclass);
                }
            }
            else
            {
                throw new ArgumentNullException("Can't retrieve SuperClass without valid name of superclass.");
            }
            // The superclass reference obtained above is released once the dictionary holds an
            // entry for the name.
            DeleteRef(jSuperclass);
            return subclass;
        }
        #endregion

        /// <summary>
        /// Delegate types for the JNI invocation functions. GetDelegateFromJni can turn an export
        /// of the JVM library into one of them. Each function returns a JNI status code that
        /// ThrowOnBadResult can check.
        /// </summary>
        private unsafe delegate int CreateJavaVM(IntPtr* pvm, IntPtr* penv, IntPtr args);
        /// <summary>
        /// bufferLength is the capacity of the array at pvm, and numVms receives how many VMs
        /// exist.
        /// </summary>
        private unsafe delegate int GetCreatedJavaVMs(IntPtr* pvm, int bufferLength, out int numVms);
        private delegate int GetDefaultJavaVMInitArgs(ref JavaVMInitArgs args);
    }
}
