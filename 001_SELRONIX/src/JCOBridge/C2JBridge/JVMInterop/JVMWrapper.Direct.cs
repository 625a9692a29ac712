using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    internal partial class JVMWrapper
    {
        public void ImportPackage(string packageName) => throw new NotImplementedException();
        public IJavaObjectBase GetObject(IntPtr jniRef, bool setGlobal) => throw new NotImplementedException();
        public IntPtr ConvertObject(object param) => throw new NotImplementedException();
        public IJavaType GetClass(string className) => throw new NotImplementedException();
        public IJavaObjectBase New(string className, params object[] args) => throw new NotImplementedException();
        public IJavaArray NewArray(string baseClass, params object[] elements) => throw new NotImplementedException();
        public IJavaArray NewArray<TArrayType>(params TArrayType[] elements) => throw new NotImplementedException();
        public IDeclaredJavaObject DeclaredNew(string className, params object[] args) => throw new NotImplementedException();
        public IJavaArray DeclaredNewArray(string baseClass, params object[] elements) => throw new NotImplementedException();
        public IJavaArray DeclaredNewArray<TArrayType>(params TArrayType[] elements) => throw new NotImplementedException();
    }
}
