using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    internal class JConstructorClass : IDisposable
    {
        protected readonly IJniWrapper _vm;

        public JConstructorClass(IJniWrapper vm)
        {
            _vm = vm;
        }

        public void Dispose() { }
    }
}
