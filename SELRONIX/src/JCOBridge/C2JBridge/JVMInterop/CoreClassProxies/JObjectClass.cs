using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    /// <summary>
    /// Proxy of java.lang.Object
    /// </summary>
    internal class JObjectClass : IDisposable
    {
        protected readonly IJniWrapper _vm;
        readonly IntPtr _toString;

        public JObjectClass(IJniWrapper vm)
        {
            _vm = vm;
            _toString = _vm.GetMethodID(_vm.FindClass("java/lang/Object"), "toString", "()Ljava/lang/String;");
        }

        /// <summary>
        /// The runtime class of <paramref name="jobject"/> as a local reference
        /// </summary>
        public IntPtr GetClass(IntPtr jobject) => _vm.GetObjectClass(jobject);

        public string ToString(IntPtr jobject) => JavaType.TakeString(_vm, _vm.CallObjectMethod(jobject, _toString));

        public void Dispose() { }
    }
}
