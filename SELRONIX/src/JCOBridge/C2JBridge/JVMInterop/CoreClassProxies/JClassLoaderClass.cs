/*
 * Wraps java.lang.ClassLoader to hand out the system class loader. The loader is fetched lazily on
 * the first call and promoted to a global reference so it outlives the current JNI frame. Dispose
 * releases it and clears the field, so a later call fetches it again.
 */
using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    /// <summary>
    /// Proxy of java.lang.ClassLoader
    /// </summary>
    internal class JClassLoaderClass : IDisposable
    {
        protected readonly IJniWrapper _vm;
        readonly IntPtr _class, _getSystemClassLoader;
        IntPtr _systemClassLoader;

        public JClassLoaderClass(IJniWrapper vm)
        {
            _vm = vm;
            _class = _vm.FindClass("java/lang/ClassLoader");
            _getSystemClassLoader = _vm.GetStaticMethodID(_class, "getSystemClassLoader", "()Ljava/lang/ClassLoader;");
        }

        /// <summary>
        /// ClassLoader.getSystemClassLoader, kept as a global reference released by <see cref="Dispose"/>
        /// </summary>
        public IntPtr GetSystemClassLoader()
        {
            // Zero means the loader has not been fetched yet or has been disposed.
            if (_systemClassLoader == IntPtr.Zero)
            {
                IntPtr loader = _vm.CallStaticObjectMethod(_class, _getSystemClassLoader);
                _systemClassLoader = _vm.NewGlobalRef(loader);
                // The local reference is dropped at once; only the global copy is kept.
                _vm.DeleteLocalRef(loader);
            }
            return _systemClassLoader;
        }

        public void Dispose()
        {
            _vm.DeleteGlobalRef(_systemClassLoader);
            _systemClassLoader = IntPtr.Zero;
        }
    }
}
