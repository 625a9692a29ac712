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

        /// <summary>
        /// The .NET string of a local java.lang.String reference, which is deleted; <see langword="null"/> for a null reference
        /// </summary>
        internal static string TakeString(IJniWrapper vm, IntPtr str)
        {
            if (str == IntPtr.Zero) return null;
            try { return vm.GetString(str); }
            finally { vm.DeleteLocalRef(str); }
        }

        /// <summary>
        /// The element references of a local object array reference, which is deleted; the caller owns the elements
        /// </summary>
        internal static IntPtr[] TakeArray(IJniWrapper vm, IntPtr array)
        {
            if (array == IntPtr.Zero) return new IntPtr[0];
            try { return vm.GetArray(array); }
            finally { vm.DeleteLocalRef(array); }
        }
    }
}
