/*
 * Declares managed delegate signatures for JNI functions, plus two structs that mirror the native
 * JavaVM and JNIEnv, each of which holds a single pointer to a table of function pointers.
 * GetDelegate<T> on either struct works in four steps. It takes the name of the delegate type T
 * and parses it as a member of a private enum. It adds the table's reserved slots and reads the
 * function pointer at that slot. It then wraps the pointer in a delegate of type T and caches it
 * per type. So a delegate is found only when its type name exactly matches an enum member, and the
 * enum order must match the native table layout. The using aliases let signatures use JNI type
 * names for the CLR types of the same width.
 */
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface
{
    using jint = Int32;
    using jboolean = Boolean;
    using jchar = Char;
    using jlong = Int64;
    using jbyte = Byte;
    using jdouble = Double;
    using jfloat = Single;
    using jshort = Int16;

    /// <summary>
    /// JNI functions use __stdcall on 32-bit Windows; on 64-bit platforms the runtime treats
    /// StdCall as the platform's single convention, so one attribute serves both. Returns the byte
    /// length of the string's modified UTF-8 form, not its char count.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate jint GetStringUTFLength(IntPtr env, IntPtr str);

    /// <summary>
    /// SizeParamIndex counts parameters from zero (env is 0), so 3 names len; start and len are
    /// counted in Java chars, while buf receives the modified UTF-8 encoding.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void GetStringUTFRegion(IntPtr env, IntPtr str, jint start, jint len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] char[] buf);

    /// <summary>
    /// Returns IntPtr.Zero when sub is java.lang.Object or an interface, since neither has a
    /// superclass.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr GetSuperclass(IntPtr env, IntPtr sub);

    /// <summary>
    /// The version packs the major number in the high 16 bits and the minor in the low 16 bits; for
    /// example 0x00010008 is JNI 1.8.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate jint GetVersion(IntPtr env);

    /// <summary>
    /// True when an object of class sub can be cast to sup; a class is always assignable from
    /// itself.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal delegate jboolean IsAssignableFrom(IntPtr env, IntPtr sub, IntPtr sup);

    /// <summary>
    /// A null obj yields true, because a null reference can be cast to any class.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal delegate jboolean IsInstanceOf(IntPtr env, IntPtr obj, IntPtr clazz);

    /// <summary>
    /// Compares the referenced objects, not the handles, so a local and a global reference to one
    /// object are equal; comparing a weak global reference with IntPtr.Zero tells whether its
    /// object was collected.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    [return: MarshalAsAttribute(UnmanagedType.U1)]
    internal delegate jboolean IsSameObject(IntPtr env, IntPtr obj1, IntPtr obj2);

    /// <summary>
    /// Sequential layout keeps the fields in the order of the C struct name, signature, fnPtr,
    /// which RegisterNatives reads as an array of these.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct JNINativeMethod
    {
        /// <summary>
        /// LPStr makes the marshaller pass a pointer to a null-terminated narrow copy of the
        /// string, which lives only for the call that marshals the struct.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        string name;
        /// <summary>
        /// The JVM type descriptor of the method, for example "(I)V" for a method taking an int and
        /// returning void.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        string signature;
        /// <summary>
        /// Entry point the JVM jumps to when Java code calls the matching native method.
        /// </summary>
        IntPtr fnPtr;
    }

    /// <summary>
    /// The struct must consist of exactly this one pointer so that its layout equals the native
    /// JavaVM.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct JavaVM
    {
        /// <summary>
        /// Address of the invoke-interface table; GetDelegate reads its slots relative to this
        /// pointer.
        /// </summary>
        private IntPtr _functions;

        /// <summary>
        /// Member values are slot indexes counted after the reserved slots; their order must follow
        /// the native invoke table, or each lookup reads a different function.
        /// </summary>
        private enum JniInvokeInterfaceTable
        {
            DestroyJavaVM = 0,
            AttachCurrentThread,
            DetachCurrentThread,
            GetEnv,
            /// <summary>
            /// Value 4, so this resolves to slot 7, the last entry the enum can reach.
            /// </summary>
            AttachCurrentThreadAsDaemon
        }

        /// <summary>
        /// Static and keyed only by delegate type, so it is shared by every JavaVM value. Once a
        /// type is cached, later calls return that delegate, built from the first table read,
        /// whatever _functions the caller holds.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, Delegate> _delegates = new System.Collections.Concurrent.ConcurrentDictionary<Type, Delegate>();

        /// <summary>
        /// The invoke table starts with 3 reserved slots; the entry is found by the name of the delegate type.
        /// </summary>
        public T GetDelegate<T>() where T : class
        {
            // A lambda in a struct instance method cannot capture this, so the pointer is copied
            // into a local that the factory can capture.
            IntPtr functions = _functions;
            // For GetDelegate<GetEnv>(), Enum.Parse gives 3, and 3 + 3 = slot 6; that is byte
            // offset 48 on a 64-bit process and 24 on 32-bit. A T whose name is not an enum member
            // makes Enum.Parse throw ArgumentException. Under contention GetOrAdd may run the
            // factory more than once, but only one delegate is stored.
            return _delegates.GetOrAdd(typeof(T), t => Marshal.GetDelegateForFunctionPointer(Marshal.ReadIntPtr(functions, IntPtr.Size * (3 + (int)Enum.Parse(typeof(JniInvokeInterfaceTable), t.Name))), t)) as T;
        }
    }

    /// <summary>
    /// Mirrors the native JNIEnv; the env argument of every delegate here is the same JNIEnv
    /// pointer whose table this struct reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct JniEnv
    {
        /// <summary>
        /// Address of the JNI function table, the base that GetDelegate indexes.
        /// </summary>
        private IntPtr _functions;

        /// <summary>
        /// Members are numbered implicitly from 0, so adding, removing or reordering one shifts
        /// every later slot and silently binds delegates to the wrong functions.
        /// </summary>
        private enum JniInterfaceTable
        {
            /// <summary>
            /// Value 0, which maps to slot 4 after the reserved entries. For example IsSameObject
            /// has value 20, so slot 24, or byte offset 192 on 64-bit.
            /// </summary>
            GetVersion,
            DefineClass,
            FindClass,
            FromReflectedMethod,
            FromReflectedField,
            ToReflectedMethod,
            GetSuperclass,
            IsAssignableFrom,
            ToReflectedField,
            Throw,
            ThrowNew,
            ExceptionOccurred,
            ExceptionDescribe,
            ExceptionClear,
            FatalError,
            PushLocalFrame,
            PopLocalFrame,
            NewGlobalRef,
            DeleteGlobalRef,
            DeleteLocalRef,
            IsSameObject,
            NewLocalRef,
            EnsureLocalCapacity,
            AllocObject,
            /// <summary>
            /// Each call family spans three slots: the variadic form, the V form taking a va_list,
            /// and the A form taking a pointer to a jvalue array. A delegate resolves only the one
            /// entry whose name it carries.
            /// </summary>
            NewObject,
            NewObjectV,
            NewObjectA,
            GetObjectClass,
            IsInstanceOf,
            GetMethodID,
            CallObjectMethod,
            CallObjectMethodV,
            CallObjectMethodA,
            CallBooleanMethod,
            CallBooleanMethodV,
            CallBooleanMethodA,
            CallByteMethod,
            CallByteMethodV,
            CallByteMethodA,
            CallCharMethod,
            CallCharMethodV,
            CallCharMethodA,
            CallShortMethod,
            CallShortMethodV,
            CallShortMethodA,
            CallIntMethod,
            CallIntMethodV,
            CallIntMethodA,
            CallLongMethod,
            CallLongMethodV,
            CallLongMethodA,
            CallFloatMethod,
            CallFloatMethodV,
            CallFloatMethodA,
            CallDoubleMethod,
            CallDoubleMethodV,
            CallDoubleMethodA,
            CallVoidMethod,
            CallVoidMethodV,
            CallVoidMethodA,
            /// <summary>
            /// The Nonvirtual forms take an extra class and run that class's implementation of the
            /// method, bypassing overrides in the object's runtime class.
            /// </summary>
            CallNonvirtualObjectMethod,
            CallNonvirtualObjectMethodV,
            CallNonvirtualObjectMethodA,
            CallNonvirtualBooleanMethod,
            CallNonvirtualBooleanMethodV,
            CallNonvirtualBooleanMethodA,
            CallNonvirtualByteMethod,
            CallNonvirtualByteMethodV,
            CallNonvirtualByteMethodA,
            CallNonvirtualCharMethod,
            CallNonvirtualCharMethodV,
            CallNonvirtualCharMethodA,
            CallNonvirtualShortMethod,
            CallNonvirtualShortMethodV,
            CallNonvirtualShortMethodA,
            CallNonvirtualIntMethod,
            CallNonvirtualIntMethodV,
            CallNonvirtualIntMethodA,
            CallNonvirtualLongMethod,
            CallNonvirtualLongMethodV,
            CallNonvirtualLongMethodA,
            CallNonvirtualFloatMethod,
            CallNonvirtualFloatMethodV,
            CallNonvirtualFloatMethodA,
            CallNonvirtualDoubleMethod,
            CallNonvirtualDoubleMethodV,
            CallNonvirtualDoubleMethodA,
            CallNonvirtualVoidMethod,
            CallNonvirtualVoidMethodV,
            CallNonvirtualVoidMethodA,
            GetFieldID,
            GetObjectField,
            GetBooleanField,
            GetByteField,
            GetCharField,
            GetShortField,
            GetIntField,
            GetLongField,
            GetFloatField,
            GetDoubleField,
            SetObjectField,
            SetBooleanField,
            SetByteField,
            SetCharField,
            SetShortField,
            SetIntField,
            SetLongField,
            SetFloatField,
            SetDoubleField,
            /// <summary>
            /// Static lookups and calls take a class reference in place of an object reference.
            /// </summary>
            GetStaticMethodID,
            CallStaticObjectMethod,
            CallStaticObjectMethodV,
            CallStaticObjectMethodA,
            CallStaticBooleanMethod,
            CallStaticBooleanMethodV,
            CallStaticBooleanMethodA,
            CallStaticByteMethod,
            CallStaticByteMethodV,
            CallStaticByteMethodA,
            CallStaticCharMethod,
            CallStaticCharMethodV,
            CallStaticCharMethodA,
            CallStaticShortMethod,
            CallStaticShortMethodV,
            CallStaticShortMethodA,
            CallStaticIntMethod,
            CallStaticIntMethodV,
            CallStaticIntMethodA,
            CallStaticLongMethod,
            CallStaticLongMethodV,
            CallStaticLongMethodA,
            CallStaticFloatMethod,
            CallStaticFloatMethodV,
            CallStaticFloatMethodA,
            CallStaticDoubleMethod,
            CallStaticDoubleMethodV,
            CallStaticDoubleMethodA,
            CallStaticVoidMethod,
            CallStaticVoidMethodV,
            CallStaticVoidMethodA,
            GetStaticFieldID,
            GetStaticObjectField,
            GetStaticBooleanField,
            GetStaticByteField,
            GetStaticCharField,
            GetStaticShortField,
            GetStaticIntField,
            GetStaticLongField,
            GetStaticFloatField,
            GetStaticDoubleField,
            SetStaticObjectField,
            SetStaticBooleanField,
            SetStaticByteField,
            SetStaticCharField,
            SetStaticShortField,
            SetStaticIntField,
            SetStaticLongField,
            SetStaticFloatField,
            SetStaticDoubleField,
            NewString,
            GetStringLength,
            GetStringChars,
            ReleaseStringChars,
            NewStringUTF,
            GetStringUTFLength,
            GetStringUTFChars,
            ReleaseStringUTFChars,
            GetArrayLength,
            NewObjectArray,
            GetObjectArrayElement,
            SetObjectArrayElement,
            NewBooleanArray,
            NewByteArray,
            NewCharArray,
            NewShortArray,
            NewIntArray,
            NewLongArray,
            NewFloatArray,
            NewDoubleArray,
            /// <summary>
            /// Get*ArrayElements may return a copy; the matching Release call with mode 0 copies
            /// back and frees, 1 copies back only, and 2 frees without copying.
            /// </summary>
            GetBooleanArrayElements,
            GetByteArrayElements,
            GetCharArrayElements,
            GetShortArrayElements,
            GetIntArrayElements,
            GetLongArrayElements,
            GetFloatArrayElements,
            GetDoubleArrayElements,
            ReleaseBooleanArrayElements,
            ReleaseByteArrayElements,
            ReleaseCharArrayElements,
            ReleaseShortArrayElements,
            ReleaseIntArrayElements,
            ReleaseLongArrayElements,
            ReleaseFloatArrayElements,
            ReleaseDoubleArrayElements,
            GetBooleanArrayRegion,
            GetByteArrayRegion,
            GetCharArrayRegion,
            GetShortArrayRegion,
            GetIntArrayRegion,
            GetLongArrayRegion,
            GetFloatArrayRegion,
            GetDoubleArrayRegion,
            SetBooleanArrayRegion,
            SetByteArrayRegion,
            SetCharArrayRegion,
            SetShortArrayRegion,
            SetIntArrayRegion,
            SetLongArrayRegion,
            SetFloatArrayRegion,
            SetDoubleArrayRegion,
            RegisterNatives,
            UnregisterNatives,
            /// <summary>
            /// Enter and exit must pair on the same object; the monitor is reentrant and counts
            /// nested entries.
            /// </summary>
            MonitorEnter,
            MonitorExit,
            GetJavaVM,
            GetStringRegion,
            GetStringUTFRegion,
            /// <summary>
            /// Between a Critical get and its release the caller must make no other JNI calls and
            /// must not block, because the JVM may pause garbage collection for that time.
            /// </summary>
            GetPrimitiveArrayCritical,
            ReleasePrimitiveArrayCritical,
            GetStringCritical,
            ReleaseStringCritical,
            NewWeakGlobalRef,
            DeleteWeakGlobalRef,
            ExceptionCheck,
            NewDirectByteBuffer,
            GetDirectBufferAddress,
            GetDirectBufferCapacity,
            /// <summary>
            /// Value 228, slot 232; it returns a value of the jobjectRefType enum declared at the
            /// end of this namespace.
            /// </summary>
            GetObjectRefType
        }

        /// <summary>
        /// A separate cache from the one in JavaVM, with the same per-type rule: once a type is
        /// cached, every JniEnv value gets that delegate.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, Delegate> _delegates = new System.Collections.Concurrent.ConcurrentDictionary<Type, Delegate>();

        /// <summary>
        /// The function table starts with 4 reserved slots; the entry is found by the name of the delegate type.
        /// </summary>
        public T GetDelegate<T>() where T : class
        {
            // Copied for the same reason as in JavaVM: the factory lambda cannot capture this
            // inside a struct.
            IntPtr functions = _functions;
            // For GetDelegate<NewStringUTF>(), Enum.Parse gives 163, and 4 + 163 = slot 167; that
            // is byte offset 1336 on 64-bit and 668 on 32-bit.
            return _delegates.GetOrAdd(typeof(T), t => Marshal.GetDelegateForFunctionPointer(Marshal.ReadIntPtr(functions, IntPtr.Size * (4 + (int)Enum.Parse(typeof(JniInterfaceTable), t.Name))), t)) as T;
        }
    }

    /// <summary>
    /// Returns 0 on success and a negative value on failure; each successful enter needs a
    /// MonitorExit on the same object from the same thread.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate jint MonitorEnter(IntPtr env, IntPtr obj);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate jint MonitorExit(IntPtr env, IntPtr obj);

    /// <summary>
    /// Like every New*Array call here, returns a local reference, or IntPtr.Zero with an
    /// OutOfMemoryError pending when allocation fails.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewBooleanArray(IntPtr env, jint len);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewByteArray(IntPtr env, jint len);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewCharArray(IntPtr env, jint len);

    /// <summary>
    /// Wraps existing native memory in a java.nio buffer without copying; capacity is in bytes, and
    /// the memory must outlive the buffer.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewDirectByteBuffer(IntPtr env, IntPtr address, jlong capacity);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewDoubleArray(IntPtr env, jint len);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewFloatArray(IntPtr env, jint len);

    /// <summary>
    /// The global reference stays valid across native calls and threads until DeleteGlobalRef; a
    /// null lobj yields IntPtr.Zero.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewGlobalRef(IntPtr env, IntPtr lobj);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewIntArray(IntPtr env, jint len);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewLocalRef(IntPtr env, IntPtr reference);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewLongArray(IntPtr env, jint len);

    /// <summary>
    /// params changes only the C# call syntax; the JValue array reaches native code as a pointer to
    /// its first element.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewObject(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    /// <summary>
    /// No count is passed: the JVM reads one JValue per parameter in the constructor's descriptor,
    /// so the array length must match that signature.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewObjectA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    /// <summary>
    /// Every element starts as init, which may be IntPtr.Zero for a null-filled array.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewObjectArray(IntPtr env, jint len, IntPtr clazz, IntPtr init);

    /// <summary>
    /// args is a va_list pointer, not an array.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewObjectV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewShortArray(IntPtr env, jint len);

    /// <summary>
    /// len counts UTF-16 code units, not bytes; for example "héllo" has len 5 and needs 10 bytes at
    /// unicode.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewString(IntPtr env, IntPtr unicode, jint len);

    /// <summary>
    /// The marshaller passes a temporary null-terminated narrow copy of utf, valid only during the
    /// call; the JVM builds its own String from it.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewStringUTF(IntPtr env, [MarshalAs(UnmanagedType.LPStr)] string utf);

    /// <summary>
    /// A weak global reference does not keep its object alive; use IsSameObject against IntPtr.Zero
    /// to test whether the object was collected.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr NewWeakGlobalRef(IntPtr env, IntPtr obj);

    /// <summary>
    /// Frees every local reference created since the matching PushLocalFrame and returns result as
    /// a new local reference in the outer frame; pass IntPtr.Zero when no result is needed.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr PopLocalFrame(IntPtr env, IntPtr result);

    /// <summary>
    /// Returns 0 on success, or a negative value with OutOfMemoryError pending; each successful
    /// push needs one PopLocalFrame.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate jint PushLocalFrame(IntPtr env, jint capacity);

    /// <summary>
    /// SizeParamIndex 3 names nMethods, so the marshaller converts exactly that many structs,
    /// including their strings. Returns 0 on success.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate jint RegisterNatives(IntPtr env, IntPtr clazz, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] JNINativeMethod[] methods, jint nMethods);

    /// <summary>
    /// mode 0 copies back and frees the buffer, 1 (JNI_COMMIT) copies back but keeps it, and 2
    /// (JNI_ABORT) frees it without copying; the same codes apply to every Release*ArrayElements
    /// and ReleasePrimitiveArrayCritical.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseBooleanArrayElements(IntPtr env, IntPtr array, [MarshalAsAttribute(UnmanagedType.U1)] ref jboolean elems, jint mode);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseByteArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.LPArray)] jbyte[] elems, jint mode);

    /// <summary>
    /// jchar arrays use ushort, not char: ushort is 16 bits wide like jchar and blittable, so no
    /// character-set conversion applies.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseCharArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.LPArray)] ushort[] elems, jint mode);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseDoubleArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.LPArray)] jdouble[] elems, jint mode);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseFloatArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.LPArray)] jfloat[] elems, jint mode);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseIntArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.LPArray)] jint[] elems, jint mode);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseLongArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.LPArray)] jlong[] elems, jint mode);

    /// <summary>
    /// carray must be the pointer returned by GetPrimitiveArrayCritical for the same array, and the
    /// release ends the critical region.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleasePrimitiveArrayCritical(IntPtr env, IntPtr array, IntPtr carray, jint mode);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseShortArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.LPArray)] jshort[] elems, jint mode);

    /// <summary>
    /// chars must be the pointer that GetStringChars returned for the same str.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseStringChars(IntPtr env, IntPtr str, IntPtr chars);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseStringCritical(IntPtr env, IntPtr str, IntPtr carray);

    /// <summary>
    /// chars must be the pointer that GetStringUTFChars returned for the same str.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void ReleaseStringUTFChars(IntPtr env, IntPtr str, IntPtr chars);

    /// <summary>
    /// Booleans are passed as bytes because jboolean is one byte, so each element should be 0 or 1.
    /// SizeParamIndex 3 names l; for example start 2 and l 3 writes elements 2 to 4, and an
    /// out-of-range region leaves ArrayIndexOutOfBoundsException pending.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetBooleanArrayRegion(IntPtr env, IntPtr array, jint start, jint l, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] jbyte[] buf);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetBooleanField(IntPtr env, IntPtr obj, IntPtr fieldID, [MarshalAs(UnmanagedType.U1)] jboolean val);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetByteArrayRegion(IntPtr env, IntPtr array, jint start, jint len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] jbyte[] buf);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetByteField(IntPtr env, IntPtr obj, IntPtr fieldID, jbyte val);

    /// <summary>
    /// ushort stands in for jchar here for the same width and blittability reason as in
    /// ReleaseCharArrayElements.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetCharArrayRegion(IntPtr env, IntPtr array, jint start, jint len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] ushort[] buf);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetCharField(IntPtr env, IntPtr obj, IntPtr fieldID, jchar val);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetDoubleArrayRegion(IntPtr env, IntPtr array, jint start, jint len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] jdouble[] buf);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetDoubleField(IntPtr env, IntPtr obj, IntPtr fieldID, jdouble val);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetFloatArrayRegion(IntPtr env, IntPtr array, jint start, jint len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] jfloat[] buf);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetFloatField(IntPtr env, IntPtr obj, IntPtr fieldID, jfloat val);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetIntArrayRegion(IntPtr env, IntPtr array, jint start, jint len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] jint[] buf);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetIntField(IntPtr env, IntPtr obj, IntPtr fieldID, jint val);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetLongArrayRegion(IntPtr env, IntPtr array, jint start, jint len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] jlong[] buf);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetLongField(IntPtr env, IntPtr obj, IntPtr fieldID, jlong val);

    /// <summary>
    /// An index out of range leaves ArrayIndexOutOfBoundsException pending, and a val whose class
    /// does not fit the array leaves ArrayStoreException pending.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetObjectArrayElement(IntPtr env, IntPtr array, jint index, IntPtr val);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetObjectField(IntPtr env, IntPtr obj, IntPtr fieldID, IntPtr val);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetShortArrayRegion(IntPtr env, IntPtr array, jint start, jint len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] jshort[] buf);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetShortField(IntPtr env, IntPtr obj, IntPtr fieldID, jshort val);

    /// <summary>
    /// The static setters take the class and a field ID from GetStaticFieldID rather than an object
    /// and an instance field ID.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetStaticBooleanField(IntPtr env, IntPtr clazz, IntPtr fieldID, [MarshalAs(UnmanagedType.U1)] jboolean value);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetStaticByteField(IntPtr env, IntPtr clazz, IntPtr fieldID, jbyte value);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetStaticCharField(IntPtr env, IntPtr clazz, IntPtr fieldID, jchar value);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetStaticDoubleField(IntPtr env, IntPtr clazz, IntPtr fieldID, jdouble value);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetStaticFloatField(IntPtr env, IntPtr clazz, IntPtr fieldID, jfloat value);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetStaticIntField(IntPtr env, IntPtr clazz, IntPtr fieldID, jint value);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetStaticLongField(IntPtr env, IntPtr clazz, IntPtr fieldID, jlong value);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetStaticObjectField(IntPtr env, IntPtr clazz, IntPtr fieldID, IntPtr value);

    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate void SetStaticShortField(IntPtr env, IntPtr clazz, IntPtr fieldID, jshort value);

    /// <summary>
    /// Returns 0 on success. The exception is only marked pending and does not unwind managed code;
    /// Java sees it when control returns to the JVM.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate jint Throw(IntPtr env, IntPtr obj);

    /// <summary>
    /// Constructs an instance of clazz with msg as its message and makes it pending; returns 0 on
    /// success.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate jint ThrowNew(IntPtr env, IntPtr clazz, [MarshalAs(UnmanagedType.LPStr)] string msg);

    /// <summary>
    /// isStatic must match whether fieldID came from GetStaticFieldID or GetFieldID; the result is
    /// a java.lang.reflect.Field local reference.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr ToReflectedField(IntPtr env, IntPtr cls, IntPtr fieldID, [MarshalAs(UnmanagedType.U1)] bool isStatic);

    /// <summary>
    /// isStatic must match how methodID was obtained; the result is a java.lang.reflect.Method or
    /// Constructor local reference.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate IntPtr ToReflectedMethod(IntPtr env, IntPtr cls, IntPtr methodID, [MarshalAs(UnmanagedType.U1)] bool isStatic);

    /// <summary>
    /// Removes every native binding registered on clazz; returns 0 on success.
    /// </summary>
    [UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal delegate jint UnregisterNatives(IntPtr env, IntPtr clazz);

    /// <summary>
    /// Values are fixed explicitly to equal the C enum; GetObjectRefType returns JNIInvalidRefType
    /// for a reference that is not valid.
    /// </summary>
    internal enum jobjectRefType
    {
        JNIInvalidRefType = 0,
        JNILocalRefType = 1,
        JNIGlobalRefType = 2,
        JNIWeakGlobalRefType = 3
    }
}
