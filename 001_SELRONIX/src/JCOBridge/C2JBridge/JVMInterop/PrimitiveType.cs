using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// One of the eight Java primitive types
    /// </summary>
    internal class PrimitiveType : JavaType
    {
        public enum PrimitiveTypeKind { Boolean, Byte, Char, Double, Float, Int, Long, Short }

        readonly IJniWrapper _vm;

        PrimitiveType(IJniWrapper vm, PrimitiveTypeKind kind) { _vm = vm; Kind = kind; }

        public PrimitiveTypeKind Kind { get; }

        public static PrimitiveType Boolean(IJniWrapper vm) => new PrimitiveType(vm, PrimitiveTypeKind.Boolean);
        public static PrimitiveType Byte(IJniWrapper vm) => new PrimitiveType(vm, PrimitiveTypeKind.Byte);
        public static PrimitiveType Char(IJniWrapper vm) => new PrimitiveType(vm, PrimitiveTypeKind.Char);
        public static PrimitiveType Double(IJniWrapper vm) => new PrimitiveType(vm, PrimitiveTypeKind.Double);
        public static PrimitiveType Float(IJniWrapper vm) => new PrimitiveType(vm, PrimitiveTypeKind.Float);
        public static PrimitiveType Int(IJniWrapper vm) => new PrimitiveType(vm, PrimitiveTypeKind.Int);
        public static PrimitiveType Long(IJniWrapper vm) => new PrimitiveType(vm, PrimitiveTypeKind.Long);
        public static PrimitiveType Short(IJniWrapper vm) => new PrimitiveType(vm, PrimitiveTypeKind.Short);

        public JavaClass GetBoxClass() => throw new NotImplementedException();

        public Type ToDotNetType() => throw new NotImplementedException();

        public override bool IsAssignableFrom(JavaType other) => throw new NotImplementedException();
        public override bool IsArray => false;
        public override string Name => throw new NotImplementedException();
        public override string JniClassName => throw new NotImplementedException();
        public override IJavaType SuperClass => null;
    }
}
