/*
 * Wraps java.lang.reflect.Field so JavaClass.Field can read a reflected field's type, as a local
 * class reference, and its modifier bits, which are tested for static. Method IDs are looked up
 * once in the constructor.
 */
using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    /// <summary>
    /// Proxy of java.lang.reflect.Field
    /// </summary>
    internal class JFieldClass : IDisposable
    {
        protected readonly IJniWrapper _vm;
        readonly IntPtr _getType, _getModifiers;

        public JFieldClass(IJniWrapper vm)
        {
            _vm = vm;
            IntPtr cls = _vm.FindClass("java/lang/reflect/Field");
            _getType = _vm.GetMethodID(cls, "getType", "()Ljava/lang/Class;");
            _getModifiers = _vm.GetMethodID(cls, "getModifiers", "()I");
        }

        public IntPtr GetType(IntPtr field) => _vm.CallObjectMethod(field, _getType);

        public int GetModifiers(IntPtr field) => _vm.CallIntMethod(field, _getModifiers);

        public void Dispose() { }
    }
}
