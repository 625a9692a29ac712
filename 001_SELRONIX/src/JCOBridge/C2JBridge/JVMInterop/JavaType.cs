using System;
using System.Dynamic;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Base of every Java type the bridge knows: classes, primitive types, arrays and the null type
    /// </summary>
    internal abstract class JavaType : DynamicObject, IDeclaredJavaType
    {
        public abstract bool IsAssignableFrom(JavaType other);
        public abstract bool IsArray { get; }
        public abstract string Name { get; }
        public abstract string JniClassName { get; }
        public abstract IJavaType SuperClass { get; }
        public virtual bool IsPrimitiveConvertible => false;

        public virtual IJavaObject New(params object[] args) => throw new NotSupportedException();
        public virtual object Invoke(string methodName, params object[] args) => throw new NotSupportedException();
        public virtual TReturn Invoke<TReturn>(string methodName, params object[] args) => throw new NotSupportedException();
        public virtual object GetField(string fieldName) => throw new NotSupportedException();
        public virtual TReturn GetField<TReturn>(string fieldName) => throw new NotSupportedException();
        public virtual void SetField(string fieldName, object val) => throw new NotSupportedException();
        public virtual IDeclaredJavaObject DeclaredNew(params object[] args) => throw new NotSupportedException();
        public virtual object DeclaredInvoke(string methodName, params object[] args) => throw new NotSupportedException();
        public virtual TReturn DeclaredInvoke<TReturn>(string methodName, params object[] args) => throw new NotSupportedException();
        public virtual IJavaObject GetDeclaredField(string fieldName) => throw new NotSupportedException();
        public virtual void SetDeclaredField(string fieldName, object val) => throw new NotSupportedException();

        public virtual void Dispose() { }
    }
}
