/*
 * Declares delegate types whose parameters and return types match the C signatures of JNI
 * functions, giving each native entry point a typed managed shape. Most take the JNIEnv pointer
 * first, while AttachCurrentThread, AttachCurrentThreadAsDaemon, DestroyJavaVM,
 * DetachCurrentThread and GetEnv take the JavaVM pointer, reflecting JNI's split between
 * per-thread environment calls and VM-wide invocation calls. The Call, Get and Set families repeat
 * one shape per Java type, and the plain, A and V forms differ only in how arguments arrive.
 * Marshalling attributes fix the native layout: one-byte booleans, narrow strings for names and
 * signatures, and arrays sized from a count parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface
{
    #region Prototypes
    /// <summary>
    /// Creates an instance of clazz without running any constructor and returns a local reference
    /// to it.
    /// </summary>
    internal delegate IntPtr AllocObject(IntPtr env, IntPtr clazz);

    /// <summary>
    /// penv is the address where the JVM writes the JNIEnv pointer for the calling thread, args may
    /// be IntPtr.Zero, and 0 means success; attaching a thread that is already attached simply
    /// yields its existing environment.
    /// </summary>
    internal delegate Int32 AttachCurrentThread(IntPtr vm, IntPtr penv, IntPtr args);

    /// <summary>
    /// Same contract as AttachCurrentThread, but a daemon thread does not hold up JVM shutdown.
    /// </summary>
    internal delegate Int32 AttachCurrentThreadAsDaemon(IntPtr vm, IntPtr penv, IntPtr args);

    /// <summary>
    /// jboolean is one unsigned byte while default bool marshalling reads four bytes; U1 makes the
    /// marshaller read only that byte, so bits outside it cannot turn a false result true. Every
    /// Boolean-returning prototype in this region carries the same attribute.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean CallBooleanMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    /// <summary>
    /// The A form takes one JValue per Java parameter in declaration order: for a method with
    /// descriptor "(IZ)V", args[0] holds the int and args[1] the boolean.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean CallBooleanMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    /// <summary>
    /// The V form takes a native va_list, carried through as an opaque IntPtr.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean CallBooleanMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    /// <summary>
    /// Java byte is signed but Byte is not, so bits arrive unchanged and a Java -1 is read as 255;
    /// reinterpret as sbyte when the sign matters.
    /// </summary>
    internal delegate Byte CallByteMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    internal delegate Byte CallByteMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    internal delegate Byte CallByteMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    /// <summary>
    /// Java char is a 16-bit UTF-16 unit, the same width as a .NET Char.
    /// </summary>
    internal delegate Char CallCharMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    internal delegate Char CallCharMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    internal delegate Char CallCharMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    internal delegate Double CallDoubleMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    internal delegate Double CallDoubleMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    internal delegate Double CallDoubleMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    internal delegate Single CallFloatMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    internal delegate Single CallFloatMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    internal delegate Single CallFloatMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    internal delegate Int32 CallIntMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    internal delegate Int32 CallIntMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    internal delegate Int32 CallIntMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    /// <summary>
    /// jlong is 64 bits on every platform, so Int64 fits regardless of the C long width.
    /// </summary>
    internal delegate Int64 CallLongMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    internal delegate Int64 CallLongMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    internal delegate Int64 CallLongMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    /// <summary>
    /// For the Nonvirtual forms clazz chooses whose implementation of methodID runs, while obj is
    /// only the receiver, so subclass overrides are skipped.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean CallNonvirtualBooleanMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean CallNonvirtualBooleanMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean CallNonvirtualBooleanMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Byte CallNonvirtualByteMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Byte CallNonvirtualByteMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Byte CallNonvirtualByteMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Char CallNonvirtualCharMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Char CallNonvirtualCharMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Char CallNonvirtualCharMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Double CallNonvirtualDoubleMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Double CallNonvirtualDoubleMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Double CallNonvirtualDoubleMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Single CallNonvirtualFloatMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Single CallNonvirtualFloatMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Single CallNonvirtualFloatMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Int32 CallNonvirtualIntMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Int32 CallNonvirtualIntMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Int32 CallNonvirtualIntMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Int64 CallNonvirtualLongMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Int64 CallNonvirtualLongMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Int64 CallNonvirtualLongMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    /// <summary>
    /// The returned object is a local reference, or IntPtr.Zero for a Java null result.
    /// </summary>
    internal delegate IntPtr CallNonvirtualObjectMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate IntPtr CallNonvirtualObjectMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate IntPtr CallNonvirtualObjectMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Int16 CallNonvirtualShortMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Int16 CallNonvirtualShortMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Int16 CallNonvirtualShortMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate void CallNonvirtualVoidMethod(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate void CallNonvirtualVoidMethodA(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate void CallNonvirtualVoidMethodV(IntPtr env, IntPtr obj, IntPtr clazz, IntPtr methodID, IntPtr args);

    /// <summary>
    /// The result is a local reference that stays live until DeleteLocalRef or until its local
    /// frame is freed, so loops that call this many times should delete results they no longer
    /// need.
    /// </summary>
    internal delegate IntPtr CallObjectMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    internal delegate IntPtr CallObjectMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    internal delegate IntPtr CallObjectMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    internal delegate Int16 CallShortMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    internal delegate Int16 CallShortMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    internal delegate Int16 CallShortMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean CallStaticBooleanMethod(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean CallStaticBooleanMethodA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean CallStaticBooleanMethodV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Byte CallStaticByteMethod(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Byte CallStaticByteMethodA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Byte CallStaticByteMethodV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Char CallStaticCharMethod(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Char CallStaticCharMethodA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Char CallStaticCharMethodV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Double CallStaticDoubleMethod(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Double CallStaticDoubleMethodA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Double CallStaticDoubleMethodV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Single CallStaticFloatMethod(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Single CallStaticFloatMethodA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Single CallStaticFloatMethodV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Int32 CallStaticIntMethod(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Int32 CallStaticIntMethodA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Int32 CallStaticIntMethodV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Int64 CallStaticLongMethod(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Int64 CallStaticLongMethodA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Int64 CallStaticLongMethodV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate IntPtr CallStaticObjectMethod(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate IntPtr CallStaticObjectMethodA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate IntPtr CallStaticObjectMethodV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    internal delegate Int16 CallStaticShortMethod(IntPtr env, IntPtr clazz, IntPtr methodID, params JValue[] args);

    internal delegate Int16 CallStaticShortMethodA(IntPtr env, IntPtr clazz, IntPtr methodID, JValue[] args);

    internal delegate Int16 CallStaticShortMethodV(IntPtr env, IntPtr clazz, IntPtr methodID, IntPtr args);

    /// <summary>
    /// cls must be the class that methodID was obtained from through GetStaticMethodID.
    /// </summary>
    internal delegate void CallStaticVoidMethod(IntPtr env, IntPtr cls, IntPtr methodID, params JValue[] args);

    internal delegate void CallStaticVoidMethodA(IntPtr env, IntPtr cls, IntPtr methodID, JValue[] args);

    internal delegate void CallStaticVoidMethodV(IntPtr env, IntPtr cls, IntPtr methodID, IntPtr args);

    internal delegate void CallVoidMethod(IntPtr env, IntPtr obj, IntPtr methodID, params JValue[] args);

    internal delegate void CallVoidMethodA(IntPtr env, IntPtr obj, IntPtr methodID, JValue[] args);

    internal delegate void CallVoidMethodV(IntPtr env, IntPtr obj, IntPtr methodID, IntPtr args);

    /// <summary>
    /// SizeParamIndex = 4 points at len (env 0, name 1, loader 2, buf 3, len 4), so the marshaller
    /// passes len bytes of buf: a 1024-byte class file needs len 1024. name goes as a narrow
    /// null-terminated string.
    /// </summary>
    internal delegate IntPtr DefineClass(IntPtr env, [MarshalAs(UnmanagedType.LPStr)] String name, IntPtr loader, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] Byte[] buf, Int32 len);

    /// <summary>
    /// Each global reference must be deleted exactly once, through the delete call matching the
    /// kind of reference it is.
    /// </summary>
    internal delegate void DeleteGlobalRef(IntPtr env, IntPtr gref);

    internal delegate void DeleteLocalRef(IntPtr env, IntPtr obj);

    internal delegate void DeleteWeakGlobalRef(IntPtr env, IntPtr r);

    /// <summary>
    /// Called with the VM pointer, not an environment; 0 means success.
    /// </summary>
    internal delegate Int32 DestroyJavaVM(IntPtr vm);

    /// <summary>
    /// Once detached, any JNIEnv pointer the thread held is no longer valid and must be obtained
    /// again through attaching.
    /// </summary>
    internal delegate Int32 DetachCurrentThread(IntPtr vm);

    /// <summary>
    /// Returns 0 when capacity more local references are guaranteed, or a negative value with an
    /// OutOfMemoryError pending.
    /// </summary>
    internal delegate Int32 EnsureLocalCapacity(IntPtr env, Int32 capacity);

    /// <summary>
    /// Unlike ExceptionOccurred, this check creates no local reference.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean ExceptionCheck(IntPtr env);

    internal delegate void ExceptionClear(IntPtr env);

    internal delegate void ExceptionDescribe(IntPtr env);

    /// <summary>
    /// Returns a local reference to the pending throwable, or IntPtr.Zero when none is pending; it
    /// stays pending until ExceptionClear.
    /// </summary>
    internal delegate IntPtr ExceptionOccurred(IntPtr env);

    /// <summary>
    /// Reports an unrecoverable error to the JVM and does not return.
    /// </summary>
    internal delegate void FatalError(IntPtr env, [MarshalAs(UnmanagedType.LPStr)] String msg);

    /// <summary>
    /// name uses slashes, as in "java/lang/String", and array classes use descriptors such as "[I".
    /// </summary>
    internal delegate IntPtr FindClass(IntPtr env, [MarshalAs(UnmanagedType.LPStr)] String name);

    internal delegate IntPtr FromReflectedField(IntPtr env, IntPtr field);

    internal delegate IntPtr FromReflectedMethod(IntPtr env, IntPtr method);

    internal delegate Int32 GetArrayLength(IntPtr env, IntPtr array);

    /// <summary>
    /// ref Boolean with U1 passes isCopy as a pointer to one byte, which the JVM sets when it hands
    /// back a copy; the buffer must go back through the matching release call so edits are written
    /// back and memory is freed.
    /// </summary>
    internal delegate IntPtr GetBooleanArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);

    /// <summary>
    /// buf is Byte[] because jboolean is one byte wide; SizeParamIndex = 3 is l (env 0, array 1,
    /// start 2, l 3), so start 10 and l 5 fill buf[0..4] from elements 10 to 14, and a nonzero byte
    /// means true.
    /// </summary>
    internal delegate void GetBooleanArrayRegion(IntPtr env, IntPtr array, Int32 start, Int32 l, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Byte[] buf);

    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean GetBooleanField(IntPtr env, IntPtr obj, IntPtr fieldID);

    internal delegate IntPtr GetByteArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);

    /// <summary>
    /// A region with start + len beyond the array length leaves an ArrayIndexOutOfBoundsException
    /// pending instead of filling buf.
    /// </summary>
    internal delegate void GetByteArrayRegion(IntPtr env, IntPtr array, Int32 start, Int32 len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Byte[] buf);

    internal delegate Byte GetByteField(IntPtr env, IntPtr obj, IntPtr fieldID);

    internal delegate IntPtr GetCharArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);

    /// <summary>
    /// UInt16 keeps each element a raw 16-bit unit, matching jchar's layout.
    /// </summary>
    internal delegate void GetCharArrayRegion(IntPtr env, IntPtr array, Int32 start, Int32 len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] UInt16[] buf);

    internal delegate Char GetCharField(IntPtr env, IntPtr obj, IntPtr fieldID);

    /// <summary>
    /// Returns IntPtr.Zero when buf is not a direct buffer; GetDirectBufferCapacity likewise
    /// returns -1 in that case.
    /// </summary>
    internal delegate IntPtr GetDirectBufferAddress(IntPtr env, IntPtr buf);

    internal delegate Int64 GetDirectBufferCapacity(IntPtr env, IntPtr buf);

    internal delegate IntPtr GetDoubleArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);

    internal delegate void GetDoubleArrayRegion(IntPtr env, IntPtr array, Int32 start, Int32 len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Double[] buf);

    internal delegate Double GetDoubleField(IntPtr env, IntPtr obj, IntPtr fieldID);

    /// <summary>
    /// Called with the VM pointer; on success penv receives the current thread's JNIEnv and 0 is
    /// returned, while an unattached thread gets a negative status and no environment.
    /// </summary>
    internal delegate Int32 GetEnv(IntPtr vm, IntPtr penv, Int32 version);

    /// <summary>
    /// sig is a field descriptor, for example "I" or "Ljava/lang/String;"; an unknown field returns
    /// IntPtr.Zero with NoSuchFieldError pending.
    /// </summary>
    internal delegate IntPtr GetFieldID(IntPtr env, IntPtr clazz, [MarshalAs(UnmanagedType.LPStr)] String name, [MarshalAs(UnmanagedType.LPStr)] String sig);

    internal delegate IntPtr GetFloatArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);

    internal delegate void GetFloatArrayRegion(IntPtr env, IntPtr array, Int32 start, Int32 len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Single[] buf);

    internal delegate Single GetFloatField(IntPtr env, IntPtr obj, IntPtr fieldID);

    internal delegate IntPtr GetIntArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);

    internal delegate void GetIntArrayRegion(IntPtr env, IntPtr array, Int32 start, Int32 len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Int32[] buf);

    internal delegate Int32 GetIntField(IntPtr env, IntPtr obj, IntPtr fieldID);

    /// <summary>
    /// The VM handle is written through the out parameter, and 0 means success.
    /// </summary>
    internal delegate int GetJavaVM(IntPtr env, out JavaVM vm);

    internal delegate IntPtr GetLongArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);

    internal delegate void GetLongArrayRegion(IntPtr env, IntPtr array, Int32 start, Int32 len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Int64[] buf);

    internal delegate Int64 GetLongField(IntPtr env, IntPtr obj, IntPtr fieldID);

    /// <summary>
    /// Constructors are looked up with name "&lt;init&gt;" and a void descriptor such as
    /// "(Ljava/lang/String;)V"; a missing method returns IntPtr.Zero with NoSuchMethodError
    /// pending.
    /// </summary>
    internal delegate IntPtr GetMethodID(IntPtr env, IntPtr clazz, [MarshalAs(UnmanagedType.LPStr)] String name, [MarshalAs(UnmanagedType.LPStr)] String sig);

    /// <summary>
    /// Returns a local reference to the element at index; an index outside the array leaves an
    /// exception pending.
    /// </summary>
    internal delegate IntPtr GetObjectArrayElement(IntPtr env, IntPtr array, Int32 index);

    internal delegate IntPtr GetObjectClass(IntPtr env, IntPtr obj);

    internal delegate IntPtr GetObjectField(IntPtr env, IntPtr obj, IntPtr fieldID);

    internal delegate jobjectRefType GetObjectRefType(IntPtr env, IntPtr obj);

    /// <summary>
    /// Between this call and its release, JNI forbids other JNI calls and blocking on the same
    /// thread, because the JVM may pin the array or hold off garbage collection.
    /// </summary>
    internal delegate IntPtr GetPrimitiveArrayCritical(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);

    internal delegate IntPtr GetShortArrayElements(IntPtr env, IntPtr array, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);

    internal delegate void GetShortArrayRegion(IntPtr env, IntPtr array, Int32 start, Int32 len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Int16[] buf);

    internal delegate Int16 GetShortField(IntPtr env, IntPtr obj, IntPtr fieldID);

    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate Boolean GetStaticBooleanField(IntPtr env, IntPtr clazz, IntPtr fieldID);

    internal delegate Byte GetStaticByteField(IntPtr env, IntPtr clazz, IntPtr fieldID);

    internal delegate Char GetStaticCharField(IntPtr env, IntPtr clazz, IntPtr fieldID);

    internal delegate Double GetStaticDoubleField(IntPtr env, IntPtr clazz, IntPtr fieldID);

    /// <summary>
    /// Static field IDs are used only with the GetStatic and SetStatic forms and the class handle.
    /// </summary>
    internal delegate IntPtr GetStaticFieldID(IntPtr env, IntPtr clazz, [MarshalAs(UnmanagedType.LPStr)] String name, [MarshalAs(UnmanagedType.LPStr)] String sig);

    internal delegate Single GetStaticFloatField(IntPtr env, IntPtr clazz, IntPtr fieldID);

    internal delegate Int32 GetStaticIntField(IntPtr env, IntPtr clazz, IntPtr fieldID);

    internal delegate Int64 GetStaticLongField(IntPtr env, IntPtr clazz, IntPtr fieldID);

    internal delegate IntPtr GetStaticMethodID(IntPtr env, IntPtr clazz, [MarshalAs(UnmanagedType.LPStr)] String name, [MarshalAs(UnmanagedType.LPStr)] String sig);

    internal delegate IntPtr GetStaticObjectField(IntPtr env, IntPtr clazz, IntPtr fieldID);

    internal delegate Int16 GetStaticShortField(IntPtr env, IntPtr clazz, IntPtr fieldID);

    /// <summary>
    /// Here isCopy is a raw pointer, so IntPtr.Zero can be passed to skip it; the returned UTF-16
    /// buffer's length comes from GetStringLength, and it must be returned through
    /// ReleaseStringChars.
    /// </summary>
    internal delegate IntPtr GetStringChars(IntPtr env, IntPtr str, IntPtr isCopy);

    /// <summary>
    /// Returns the JVM's own UTF-16 buffer (not zero-terminated), which must be handed back through
    /// ReleaseStringCritical; isCopy is a raw pointer, as in GetStringChars.
    /// </summary>
    internal delegate IntPtr GetStringCritical(IntPtr env, IntPtr str, IntPtr isCopy);

    /// <summary>
    /// Counts UTF-16 units, so a character outside the Basic Multilingual Plane counts as 2.
    /// </summary>
    internal delegate Int32 GetStringLength(IntPtr env, IntPtr str);

    /// <summary>
    /// SizeParamIndex = 3 is len, so buf is sized by the count of UTF-16 units copied, not by start
    /// + len.
    /// </summary>
    internal delegate void GetStringRegion(IntPtr env, IntPtr str, Int32 start, Int32 len, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] UInt16[] buf);

    /// <summary>
    /// Returns a null-terminated modified UTF-8 buffer that must go back through
    /// ReleaseStringUTFChars; unlike GetStringChars, isCopy is a ref here, so a variable must
    /// always be supplied.
    /// </summary>
    internal delegate IntPtr GetStringUTFChars(IntPtr env, IntPtr str, [MarshalAs(UnmanagedType.U1)] ref Boolean isCopy);
    #endregion
}
