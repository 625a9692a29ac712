using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface
{
    /// <summary>
    /// The C jvalue union: 8 bytes, every member at offset 0, so a JValue[] is passed as a jvalue* to the *A functions.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct JValue
    {
        [FieldOffset(0)] byte z;
        [FieldOffset(0)] byte b;
        [FieldOffset(0)] char c;
        [FieldOffset(0)] short s;
        [FieldOffset(0)] int i;
        [FieldOffset(0)] long j;
        [FieldOffset(0)] float f;
        [FieldOffset(0)] double d;
        [FieldOffset(0)] IntPtr l;

        public static implicit operator JValue(bool value) => new JValue { z = value ? (byte)1 : (byte)0 };
        public static implicit operator JValue(byte value) => new JValue { b = value };
        public static implicit operator JValue(char value) => new JValue { c = value };
        public static implicit operator JValue(short value) => new JValue { s = value };
        public static implicit operator JValue(int value) => new JValue { i = value };
        public static implicit operator JValue(long value) => new JValue { j = value };
        public static implicit operator JValue(float value) => new JValue { f = value };
        public static implicit operator JValue(double value) => new JValue { d = value };
        public static implicit operator JValue(IntPtr value) => new JValue { l = value };

        public IntPtr ToIntPtr() => l;
    }

    /// <summary>
    /// Return codes of the JNI invocation functions.
    /// </summary>
    internal enum JniError
    {
        JNI_OK = 0,
        JNI_ERR = -1,
        JNI_EDETACHED = -2,
        JNI_EVERSION = -3,
        JNI_ENOMEM = -4,
        JNI_EEXIST = -5,
        JNI_EINVAL = -6
    }

    /// <summary>
    /// The C JavaVMOption struct: the option string and its extra information (e.g. the vfprintf hook).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct JavaVMOption
    {
        public IntPtr optionString;
        public IntPtr extraInfo;
    }

    /// <summary>
    /// The C JavaVMInitArgs struct passed to JNI_CreateJavaVM.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct JavaVMInitArgs
    {
        public int version;
        public int nOptions;
        public IntPtr options;
        [MarshalAs(UnmanagedType.U1)]
        public bool ignoreUnrecognized;
    }
}
