using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    internal class JClassLoaderClass : IDisposable
    {
        protected readonly IJniWrapper _vm;

        public JClassLoaderClass(IJniWrapper vm)
        {
            _vm = vm;
        }

        public void Dispose() { }
    }
}
