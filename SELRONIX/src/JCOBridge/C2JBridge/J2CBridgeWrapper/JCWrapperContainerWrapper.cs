/*
 * Keeps the wrapper passed to CallbackInitializer in static fields and forwards window-handle
 * requests for a Java graphic container to a native J2CBridge export. Only the x86 and x64
 * libraries are imported, so GetHWNDHandler throws on any other architecture. Nothing is
 * registered with the native side.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    internal class JCWrapperContainerWrapper : JCCommonWrapper
    {
        private const string J2CBridgeEntryPoint = @"JCWrapperContainer_initCallback";

        static IJVMWrapper JVMWrapper;
        static IJVMWrapperInternalCore JVMWrapperInternalCore;

        [DllImport("J2CBridge_x86", EntryPoint = "Java_org_selronix_jcobridge_JCGraphicContainer_getHWNDNative")]
        private static extern IntPtr getHWND_x86(IntPtr env, IntPtr jobject);

        [DllImport("J2CBridge_x64", EntryPoint = "Java_org_selronix_jcobridge_JCGraphicContainer_getHWNDNative")]
        private static extern IntPtr getHWND_x64(IntPtr env, IntPtr jobject);

        private delegate IntPtr Java_org_selronix_jcobridge_JCGraphicContainer_getHWNDNative(IntPtr env, IntPtr comp);

        public static void CallbackInitializer(IJVMWrapper wrapper)
        {
            JVMWrapper = wrapper;
            JVMWrapperInternalCore = JVMWrapper as IJVMWrapperInternalCore;
        }

        /// <summary>
        /// Picks the import by process architecture and returns whatever handle the native function
        /// gives for jobject, passing env through unchanged.
        /// </summary>
        public static IntPtr GetHWNDHandler(IntPtr env, IntPtr jobject)
        {
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86:
                    return getHWND_x86(env, jobject);
                case Architecture.X64:
                    return getHWND_x64(env, jobject);
                default:
                    throw new InvalidOperationException($"Unable to find entry point for {RuntimeInformation.ProcessArchitecture}. Check installation or contact vendor.");
            }
        }
    }
}
