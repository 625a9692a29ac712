using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    internal class JMethodClass : IDisposable
    {
        protected readonly IJniWrapper _vm;

        public JMethodClass(IJniWrapper vm)
        {
            _vm = vm;
        }

        public void Dispose() { }
    }
}
