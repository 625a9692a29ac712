using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    internal class JThrowableClass : IDisposable
    {
        protected readonly IJniWrapper _vm;

        public JThrowableClass(IJniWrapper vm)
        {
            _vm = vm;
        }

        public string GetMessage(IntPtr throwable) => throw new NotImplementedException();
        public IntPtr GetCause(IntPtr throwable) => throw new NotImplementedException();
        public string[] GetStackTrace(IntPtr throwable) => throw new NotImplementedException();

        public void Dispose() { }
    }
}
