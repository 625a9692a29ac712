using System;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// A Java class: resolves its constructors, methods and fields and calls them
    /// </summary>
    internal class JavaClass : JavaType
    {
        protected readonly IJniWrapper _vm;

        public JavaClass(IJniWrapper vm, string className) { _vm = vm; throw new NotImplementedException(); }

        public JavaClass(IJniWrapper vm, IntPtr jniClass, IntPtr reflectedClass, string name) { _vm = vm; throw new NotImplementedException(); }

        public IntPtr JniClass => throw new NotImplementedException();

        public override bool IsAssignableFrom(JavaType other) => throw new NotImplementedException();
        public override bool IsArray => throw new NotImplementedException();
        public override string Name => throw new NotImplementedException();
        public override string JniClassName => throw new NotImplementedException();
        public override IJavaType SuperClass => throw new NotImplementedException();

        public JValue Box(JValue primitiveValue, PrimitiveType primitiveType) => throw new NotImplementedException();

        public IntPtr NewObjectArray(IntPtr[] elements) => throw new NotImplementedException();
    }
}
