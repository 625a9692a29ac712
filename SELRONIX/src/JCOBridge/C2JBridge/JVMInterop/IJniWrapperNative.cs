/*
 * Defines the JVM operations the bridge uses as managed methods over raw IntPtr handles for
 * classes, objects, method IDs and field IDs. Unlike the JniInterface delegates, no member here
 * takes an environment or VM pointer, so any implementation must supply that context itself.
 * Handles flow from one member into the next: a class handle from FindClass or GetObjectClass goes
 * to GetMethodID or GetFieldID, and that ID goes to the Call, Get or Set member for the matching
 * Java type. Arguments travel as JValue arrays, and primitive results come back as their C#
 * counterparts.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface;
using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    interface IJniWrapperNative
    {
        long GetVersion();
        /// <summary>
        /// loader is a class-loader handle, buf holds the class-file bytes and len gives how many
        /// of them count; setGlobal defaults to true here as in FindClass, so a caller must pass
        /// false explicitly to get the other behaviour.
        /// </summary>
        IntPtr DefineClass(String className, IntPtr loader, byte[] buf, int len, bool setGlobal = true);
        IntPtr FindClass(String className, bool setGlobal = true);
        /// <summary>
        /// The two From members turn java.lang.reflect objects into JNI IDs, and the two To members
        /// go the other way.
        /// </summary>
        IntPtr FromReflectedMethod(IntPtr reflectedMethod);
        IntPtr FromReflectedField(IntPtr reflectedField);
        /// <summary>
        /// isStatic must agree with how methodID was obtained, true for an ID from
        /// GetStaticMethodID and false for one from GetMethodID; the same rule holds for
        /// ToReflectedField and field IDs.
        /// </summary>
        IntPtr ToReflectedMethod(IntPtr cls, IntPtr methodID, bool isStatic);
        IntPtr GetSuperclass(IntPtr subClassP);
        /// <summary>
        /// Asks whether sub can be assigned to sup: with sub as the String class and sup as the
        /// Object class the answer is true, and swapping them gives false.
        /// </summary>
        bool IsAssignableFrom(IntPtr sub, IntPtr sup);
        IntPtr ToReflectedField(IntPtr cls, IntPtr fieldID, bool isStatic);
        /// <summary>
        /// Raising only marks the exception as pending in the JVM; the int is a status where 0
        /// means success, and no .NET exception is thrown by the call itself.
        /// </summary>
        int Throw(IntPtr obj);
        int ThrowNew(IntPtr clazz, String msg);
        /// <summary>
        /// Returns a handle to the pending throwable, or IntPtr.Zero when none is pending; the
        /// exception stays pending until ExceptionClear, and in JNI ExceptionDescribe also clears
        /// it after printing.
        /// </summary>
        IntPtr ExceptionOccurred();
        void ExceptionDescribe();
        void ExceptionClear();
        void FatalError(String msg);
        /// <summary>
        /// Pushes a local-reference frame that must be closed by PopLocalFrame; popping frees every
        /// local created since the push, except result, which comes back as a new local in the
        /// enclosing frame.
        /// </summary>
        int PushLocalFrame(int capacity);
        IntPtr PopLocalFrame(IntPtr result);
        /// <summary>
        /// A global handle outlives local frames and must be released exactly once with
        /// DeleteGlobalRef; DeleteLocalRef applies only to local handles.
        /// </summary>
        IntPtr NewGlobalRef(IntPtr ptr);
        void DeleteGlobalRef(IntPtr ptr);
        void DeleteLocalRef(IntPtr ptr);
        bool IsSameObject(IntPtr obj1, IntPtr obj2);
        IntPtr NewLocalRef(IntPtr ptr);
        /// <summary>
        /// Returns 0 when room for capacity more local references is guaranteed.
        /// </summary>
        int EnsureLocalCapacity(int capacity);
        /// <summary>
        /// Allocates an instance without running any constructor, so its fields keep Java default
        /// values.
        /// </summary>
        IntPtr AllocObject(IntPtr clazz);
        /// <summary>
        /// The three NewObject forms differ only in argument passing: a params array, an explicit
        /// JValue array, or a native va_list pointer in NewObjectV.
        /// </summary>
        IntPtr NewObject(IntPtr clazz, IntPtr methodID, params JValue[] args);
        IntPtr NewObjectV(IntPtr clazz, IntPtr methodID, IntPtr args);
        IntPtr NewObjectA(IntPtr clazz, IntPtr methodID, JValue[] args);
        IntPtr GetObjectClass(IntPtr obj);
        bool IsInstanceOf(IntPtr obj, IntPtr clazz);
        /// <summary>
        /// sig is a JNI method descriptor, for example "(Ljava/lang/String;)V" for a method taking
        /// a String and returning void.
        /// </summary>
        IntPtr GetMethodID(IntPtr classP, String name, String sig);
        IntPtr CallObjectMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        bool CallBooleanMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        /// <summary>
        /// Java byte is signed while C# byte is not, so the bits pass unchanged and a Java -1 shows
        /// up as 255.
        /// </summary>
        byte CallByteMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        short CallShortMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        int CallIntMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        long CallLongMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        char CallCharMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        float CallFloatMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        double CallDoubleMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        void CallVoidMethod(IntPtr obj, IntPtr methodId, params JValue[] args);
        /// <summary>
        /// The Nonvirtual family runs the implementation declared in clazz rather than the one
        /// chosen by obj's runtime class, so an override in a subclass is bypassed.
        /// </summary>
        IntPtr CallNonvirtualObjectMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        bool CallNonvirtualBooleanMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        byte CallNonvirtualByteMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        char CallNonvirtualCharMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        short CallNonvirtualShortMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        int CallNonvirtualIntMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        long CallNonvirtualLongMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        float CallNonvirtualFloatMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        double CallNonvirtualDoubleMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        void CallNonvirtualVoidMethod(IntPtr obj, IntPtr clazz, IntPtr methodID, params JValue[] args);
        /// <summary>
        /// sig is a field descriptor, for example "I" for int or "Ljava/lang/String;" for a String.
        /// </summary>
        IntPtr GetFieldID(IntPtr clazz, String name, String sig);
        IntPtr GetObjectField(IntPtr obj, IntPtr fieldId);
        bool GetBooleanField(IntPtr obj, IntPtr fieldID);
        byte GetByteField(IntPtr obj, IntPtr fieldID);
        char GetCharField(IntPtr obj, IntPtr fieldID);
        short GetShortField(IntPtr obj, IntPtr fieldID);
        int GetIntField(IntPtr obj, IntPtr fieldID);
        long GetLongField(IntPtr obj, IntPtr fieldID);
        float GetFloatField(IntPtr obj, IntPtr fieldID);
        double GetDoubleField(IntPtr obj, IntPtr fieldID);
        void SetObjectField(IntPtr obj, IntPtr fieldId, IntPtr val);
        void SetBooleanField(IntPtr obj, IntPtr fieldID, bool val);
        void SetByteField(IntPtr obj, IntPtr fieldID, byte val);
        void SetCharField(IntPtr obj, IntPtr fieldID, char val);
        void SetShortField(IntPtr obj, IntPtr fieldID, short val);
        void SetIntField(IntPtr obj, IntPtr fieldID, int val);
        void SetLongField(IntPtr obj, IntPtr fieldID, long val);
        void SetFloatField(IntPtr obj, IntPtr fieldID, float val);
        void SetDoubleField(IntPtr obj, IntPtr fieldID, double val);
        /// <summary>
        /// IDs from GetStaticMethodID pair with the CallStatic members and a class handle, not with
        /// an object handle.
        /// </summary>
        IntPtr GetStaticMethodID(IntPtr classP, String name, String sig);
        IntPtr CallStaticObjectMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        bool CallStaticBooleanMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        byte CallStaticByteMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        short CallStaticShortMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        int CallStaticIntMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        long CallStaticLongMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        char CallStaticCharMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        float CallStaticFloatMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        double CallStaticDoubleMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        void CallStaticVoidMethod(IntPtr classP, IntPtr methodId, params JValue[] args);
        IntPtr GetStaticFieldID(IntPtr classP, String fieldName, String fieldSignature);
        IntPtr GetStaticObjectField(IntPtr classP, IntPtr fieldId);
        bool GetStaticBooleanField(IntPtr classP, IntPtr fieldID);
        byte GetStaticByteField(IntPtr classP, IntPtr fieldID);
        char GetStaticCharField(IntPtr classP, IntPtr fieldID);
        short GetStaticShortField(IntPtr classP, IntPtr fieldID);
        int GetStaticIntField(IntPtr classP, IntPtr fieldID);
        long GetStaticLongField(IntPtr classP, IntPtr fieldID);
        float GetStaticFloatField(IntPtr classP, IntPtr fieldID);
        double GetStaticDoubleField(IntPtr classP, IntPtr fieldID);
        void SetStaticObjectField(IntPtr classP, IntPtr fieldId, IntPtr val);
        void SetStaticBooleanField(IntPtr classP, IntPtr fieldID, bool value);
        void SetStaticByteField(IntPtr classP, IntPtr fieldID, byte value);
        void SetStaticCharField(IntPtr classP, IntPtr fieldID, char value);
        void SetStaticShortField(IntPtr classP, IntPtr fieldID, short value);
        void SetStaticIntField(IntPtr classP, IntPtr fieldID, int value);
        void SetStaticLongField(IntPtr classP, IntPtr fieldID, long value);
        void SetStaticFloatField(IntPtr classP, IntPtr fieldID, float value);
        void SetStaticDoubleField(IntPtr classP, IntPtr fieldID, double value);
        /// <summary>
        /// NewStringUTF and NewString mirror the JNI pair that build a Java string from modified
        /// UTF-8 and from UTF-16 respectively; both take a .NET string here.
        /// </summary>
        IntPtr NewStringUTF(String utf);
        IntPtr NewString(String s);
        String GetString(IntPtr stringPointer);
        int GetArrayLength(IntPtr arrayPtr);
        /// <summary>
        /// classP is the element type of the new Java array, and elements supplies the initial
        /// object handles.
        /// </summary>
        IntPtr NewObjectArray(IntPtr classP, IntPtr[] elements);
        IntPtr NewBooleanArray(bool[] elements);
        IntPtr NewByteArray(byte[] elements);
        IntPtr NewCharArray(char[] elements);
        IntPtr NewShortArray(short[] elements);
        IntPtr NewIntArray(int[] elements);
        IntPtr NewLongArray(long[] elements);
        IntPtr NewFloatArray(float[] elements);
        IntPtr NewDoubleArray(double[] elements);
        bool[] GetBooleanArray(IntPtr arrayPtr);
        /// <summary>
        /// startIndex and length pick the region of the Java array to overwrite; every Set*Array
        /// member below follows the same shape.
        /// </summary>
        void SetBooleanArray(IntPtr arrayPtr, int startIndex, int length, bool[] values);
        byte[] GetByteArray(IntPtr arrayPtr);
        void SetByteArray(IntPtr arrayPtr, int startIndex, int length, byte[] values);
        char[] GetCharArray(IntPtr arrayPtr);
        void SetCharArray(IntPtr arrayPtr, int startIndex, int length, char[] values);
        Int16[] GetShortArray(IntPtr arrayPtr);
        void SetShortArray(IntPtr arrayPtr, int startIndex, int length, Int16[] values);
        int[] GetIntArray(IntPtr arrayPtr);
        void SetIntArray(IntPtr arrayPtr, int startIndex, int length, int[] values);
        long[] GetLongArray(IntPtr arrayPtr);
        void SetLongArray(IntPtr arrayPtr, int startIndex, int length, long[] values);
        float[] GetFloatArray(IntPtr arrayPtr);
        void SetFloatArray(IntPtr arrayPtr, int startIndex, int length, float[] values);
        double[] GetDoubleArray(IntPtr arrayPtr);
        void SetDoubleArray(IntPtr arrayPtr, int startIndex, int length, double[] values);
        /// <summary>
        /// GetArray returns the handles of an object array's elements, but SetArray writes only the
        /// single element at index, unlike the primitive setters that take a whole region.
        /// </summary>
        IntPtr[] GetArray(IntPtr arrayPtr);
        void SetArray(IntPtr arrayPtr, int index, IntPtr val);
        /// <summary>
        /// Binds Java native methods of clazz to native entry points described by methods; the int
        /// is a JNI status, 0 on success.
        /// </summary>
        int RegisterNatives(IntPtr clazz, JNINativeMethod[] methods);
        int UnregisterNatives(IntPtr clazz);
        /// <summary>
        /// Each MonitorEnter on an object must be matched by a MonitorExit on the same object from
        /// the same thread.
        /// </summary>
        int MonitorEnter(IntPtr obj);
        int MonitorExit(IntPtr obj);
        /// <summary>
        /// A weak global handle does not keep its object alive and is released only through
        /// DeleteWeakGlobalRef.
        /// </summary>
        IntPtr NewWeakGlobalRef(IntPtr ptr);
        void DeleteWeakGlobalRef(IntPtr ptr);
        /// <summary>
        /// Reports whether an exception is pending without producing a handle, unlike
        /// ExceptionOccurred.
        /// </summary>
        bool ExceptionCheck();
        /// <summary>
        /// NewDirectByteBuffer wraps capacity bytes at address without copying, so that memory must
        /// stay valid while the buffer is reachable from Java.
        /// </summary>
        IntPtr NewDirectByteBuffer(IntPtr address, long capacity);
        IntPtr GetDirectBufferAddress(IntPtr buf);
        long GetDirectBufferCapacity(IntPtr buf);
        /// <summary>
        /// Reports whether obj is an invalid, local, global or weak global reference.
        /// </summary>
        jobjectRefType GetObjectRefType(IntPtr obj);
    }
}
