/*
 * Wraps java.lang.reflect.Method, giving JavaClass.Members the name, parameter types, return type,
 * modifiers and variable-arity flag of each reflected method. The method IDs are resolved once in
 * the constructor. The name becomes a .NET string through JavaType.TakeString, parameter classes
 * are unpacked by JavaType.TakeArray, and the return type comes back as a local class reference.
 */
using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    /// <summary>
    /// Proxy of java.lang.reflect.Method
    /// </summary>
    internal class JMethodClass : IDisposable
    {
        protected readonly IJniWrapper _vm;
        readonly IntPtr _getName, _getParameterTypes, _getReturnType, _getModifiers, _isVarArgs;

        public JMethodClass(IJniWrapper vm)
        {
            _vm = vm;
            IntPtr cls = _vm.FindClass("java/lang/reflect/Method");
            _getName = _vm.GetMethodID(cls, "getName", "()Ljava/lang/String;");
            _getParameterTypes = _vm.GetMethodID(cls, "getParameterTypes", "()[Ljava/lang/Class;");
            _getReturnType = _vm.GetMethodID(cls, "getReturnType", "()Ljava/lang/Class;");
            _getModifiers = _vm.GetMethodID(cls, "getModifiers", "()I");
            _isVarArgs = _vm.GetMethodID(cls, "isVarArgs", "()Z");
        }

        public string GetName(IntPtr method) => JavaType.TakeString(_vm, _vm.CallObjectMethod(method, _getName));

        public IntPtr[] GetParameterTypes(IntPtr method) => JavaType.TakeArray(_vm, _vm.CallObjectMethod(method, _getParameterTypes));

        public IntPtr GetReturnType(IntPtr method) => _vm.CallObjectMethod(method, _getReturnType);

        public int GetModifiers(IntPtr method) => _vm.CallIntMethod(method, _getModifiers);

        public bool IsVarArgs(IntPtr method) => _vm.CallBooleanMethod(method, _isVarArgs);

        public void Dispose() { }
    }
}
