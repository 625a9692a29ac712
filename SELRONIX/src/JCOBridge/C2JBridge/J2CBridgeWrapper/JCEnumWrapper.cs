/*
 * Keeps the wrapper given to CallbackInitializer in static fields shared by the whole class; both
 * fields stay null until that method runs.
 */
using System;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    class JCEnumWrapper : JCCommonWrapper
    {
        const string J2CBridgeEntryPoint = "JCEnum_initCallback";

        /* Object model */
        static IJVMWrapper JVMWrapper;
        static IJVMWrapperInternalCore JVMWrapperInternalCore;

        /* Callback initialization method */
        public static void CallbackInitializer(IJVMWrapper wrapper)
        {
            JVMWrapper = wrapper;

            // The as cast yields null, not an exception, when the wrapper does not implement the
            // internal core interface.
            JVMWrapperInternalCore = wrapper as IJVMWrapperInternalCore;
        }
    }
}
