using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    internal class JObjectClass : IDisposable
    {
        protected readonly IJniWrapper _vm;

        public JObjectClass(IJniWrapper vm)
        {
            _vm = vm;
        }

        public IntPtr GetClass(IntPtr jobject) => throw new NotImplementedException();

        public void Dispose() { }
    }
}
