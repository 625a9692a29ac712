/*
 * Wraps java.lang.reflect.Constructor, resolving its method IDs once in the constructor.
 * JavaClass.Members reads each constructor's parameter classes and variable-arity flag through it.
 * Parameter types come back as local class references unpacked by JavaType.TakeArray.
 */
using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    /// <summary>
    /// Proxy of java.lang.reflect.Constructor
    /// </summary>
    internal class JConstructorClass : IDisposable
    {
        protected readonly IJniWrapper _vm;
        readonly IntPtr _getParameterTypes, _isVarArgs;

        public JConstructorClass(IJniWrapper vm)
        {
            _vm = vm;
            IntPtr cls = _vm.FindClass("java/lang/reflect/Constructor");
            _getParameterTypes = _vm.GetMethodID(cls, "getParameterTypes", "()[Ljava/lang/Class;");
            _isVarArgs = _vm.GetMethodID(cls, "isVarArgs", "()Z");
        }

        public IntPtr[] GetParameterTypes(IntPtr constructor) => JavaType.TakeArray(_vm, _vm.CallObjectMethod(constructor, _getParameterTypes));

        public bool IsVarArgs(IntPtr constructor) => _vm.CallBooleanMethod(constructor, _isVarArgs);

        public void Dispose() { }
    }
}
