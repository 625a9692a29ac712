/*
 * Keeps the wrapper passed to CallbackInitializer in static fields, together with its
 * internal-core view, which is null when the wrapper lacks that interface; no native callback is
 * registered.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    internal class JVMHelperWrapper : JCCommonWrapper
    {
        private const string J2CBridgeEntryPoint = @"JVMHelper_initCallback";

        static IJVMWrapper JVMWrapper;
        static IJVMWrapperInternalCore JVMWrapperInternalCore;

        public static void CallbackInitializer(IJVMWrapper wrapper)
        {
            JVMWrapper = wrapper;
            JVMWrapperInternalCore = JVMWrapper as IJVMWrapperInternalCore;
        }
    }
}
