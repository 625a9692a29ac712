/*
 * Loads a native library and looks up its exports by the simple name of a delegate type, returning
 * them either as callable delegates or as raw function pointers. OpenFilename calls the export
 * this way and turns a nonzero result into an exception.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge
{
    internal struct J2CJNIBridge
    {
        enum J2CBridgeInterfaceTable
        {
            J2CBridge_setFilename,
            J2CBridge_closeFilename,
            J2CBridge_vfprintf
        }

        IntPtr _j2cBridgeDllModule;

        public J2CJNIBridge(string path)
        {
            _j2cBridgeDllModule = JniWrapper.WrapperLoadLibrary(path);
        }

        public T GetDelegateFromJ2CBridge<T>() where T : class
        {
            // The delegate type's simple name must match the exported symbol exactly.
            return Marshal.GetDelegateForFunctionPointer(JniWrapper.WrapperGetProcAddress(_j2cBridgeDllModule, typeof(T).Name), typeof(T)) as T;
        }

        public IntPtr GetProcAddressFromJ2CBridge<T>() where T : class
        {
            return JniWrapper.WrapperGetProcAddress(_j2cBridgeDllModule, typeof(T).Name);
        }

        public void OpenFilename(string fileName)
        {
            int lastError = GetDelegateFromJ2CBridge<J2CBridge_openFilename>().Invoke(fileName);
            // A nonzero return is treated as a Win32 error code.
            if (lastError != 0) throw new Win32Exception(lastError);
        }
    }
}
