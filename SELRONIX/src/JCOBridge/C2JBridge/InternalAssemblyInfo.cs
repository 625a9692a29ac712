using System;
using System.Runtime.InteropServices;

internal static class ComponentVersionInfo
{
    public const string ComponentVersion = "2.4.6.220205";
    public const string ComponentInformationalVersion = "2.4.6.220205-f18692a1b99f33b7150c58f734e2ba9137f4b908";
}

public delegate int CreateWrapperHandler(IntPtr jvmModule, IntPtr nativeLicensePath);

internal static class SELRONIXVersionInfo
{
    public const string ProductDescription = "SELRONIX Group - JCOBridge: Bridge library between CLR and JVM";
    public const string ProductCopyright = "Copyright © SELRONIX s.r.l. 2022";
    public const string Company = "SELRONIX s.r.l.";
    public const string Trademark = "SELRONIX s.r.l.";
    public const string CurrentVersion = "2.0.0.0";
}

namespace SELRONIX.JCOBridge.C2JBridge
{
    internal delegate Int32 J2CBridge_openFilename([MarshalAs(UnmanagedType.LPStr)] String fileName);

    internal delegate Int32 J2CBridge_closeFilename();

    internal delegate void J2CBridge_vfprintf(IntPtr p1, IntPtr p2, IntPtr p3);
}
