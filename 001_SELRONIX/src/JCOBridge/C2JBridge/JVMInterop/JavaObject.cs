using System;
using System.Dynamic;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// A reference to a Java object, called statically or dynamically
    /// </summary>
    internal class JavaObject : DynamicObject, IDeclaredJavaObject
    {
        readonly IJniWrapper _vm;

        public JavaObject(IJniWrapper vm, IntPtr ptr, JavaClass cls, bool setGlobal) { _vm = vm; throw new NotImplementedException(); }

        public JavaObject(IJniWrapper vm, IntPtr ptr, bool setGlobal) : this(vm, ptr, null, setGlobal) { }

        public IntPtr Pointer => throw new NotImplementedException();
        public string JniClassName => throw new NotImplementedException();
        public IJavaType JVMType => throw new NotImplementedException();
        public bool IsNull => throw new NotImplementedException();

        public object ToPrimitive() => throw new NotImplementedException();
        public T ToPrimitive<T>() => throw new NotImplementedException();
        public object ToArray() => throw new NotImplementedException();

        public object Invoke(string methodName, params object[] args) => throw new NotImplementedException();
        public TReturn Invoke<TReturn>(string methodName, params object[] args) => throw new NotImplementedException();
        public object GetField(string fieldName) => throw new NotImplementedException();
        public TReturn GetField<TReturn>(string fieldName) => throw new NotImplementedException();
        public void SetField(string fieldName, object val) => throw new NotImplementedException();
        public object DeclaredInvoke(string methodName, params object[] args) => throw new NotImplementedException();
        public TReturn DeclaredInvoke<TReturn>(string methodName, params object[] args) => throw new NotImplementedException();
        public IJavaObject GetDeclaredField(string fieldName) => throw new NotImplementedException();
        public void SetDeclaredField(string fieldName, object val) => throw new NotImplementedException();
    }
}
