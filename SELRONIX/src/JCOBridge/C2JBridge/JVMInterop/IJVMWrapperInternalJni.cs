
/*
 * Internal hook giving access to the IJniWrapper behind a JVM wrapper.
 */
namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    interface IJVMWrapperInternalJni
    {
        IJniWrapper JniWrapper { get; }
    }
}
