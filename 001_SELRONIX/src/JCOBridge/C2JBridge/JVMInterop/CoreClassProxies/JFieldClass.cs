using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    internal class JFieldClass : IDisposable
    {
        protected readonly IJniWrapper _vm;

        public JFieldClass(IJniWrapper vm)
        {
            _vm = vm;
        }

        public void Dispose() { }
    }
}
