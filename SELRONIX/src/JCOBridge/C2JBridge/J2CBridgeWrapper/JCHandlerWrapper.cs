/*
 * Records the wrapper passed to CallbackInitializer in two static fields for the whole class; a
 * later call overwrites both.
 */
using System;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    class JCHandlerWrapper : JCCommonWrapper
    {
        const string J2CBridgeEntryPoint = "JCHandler_initCallback";

        /* Object model */
        static IJVMWrapper JVMWrapper;
        static IJVMWrapperInternalCore JVMWrapperInternalCore;

        /* Callback initialization method */
        public static void CallbackInitializer(IJVMWrapper wrapper)
        {
            JVMWrapper = wrapper;

            // If the wrapper does not implement the internal core interface, this field becomes
            // null while JVMWrapper still holds the wrapper.
            JVMWrapperInternalCore = wrapper as IJVMWrapperInternalCore;
        }
    }
}
