/*
 * Internal hook that resolves an ICLRListener from its event listener key string.
 */
namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    interface IJVMWrapperInternalCore
    {
        ICLRListener GetListener(string eventListenerKey);
    }
}
