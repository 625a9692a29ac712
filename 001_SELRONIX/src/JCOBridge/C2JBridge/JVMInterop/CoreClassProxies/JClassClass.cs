using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    internal class JClassClass : IDisposable
    {
        protected readonly IJniWrapper _vm;

        public JClassClass(IJniWrapper vm)
        {
            _vm = vm;
        }

        public string GetName(IntPtr jclass) => throw new NotImplementedException();

        public void Dispose() { }
    }
}
