using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// One of the eight Java primitive types
    /// </summary>
    internal class PrimitiveType : JavaType
    {
        public enum PrimitiveTypeKind { Boolean, Byte, Char, Double, Float, Int, Long, Short }

        static readonly string[] _names = { "boolean", "byte", "char", "double", "float", "int", "long", "short" };
        static readonly string[] _signatures = { "Z", "B", "C", "D", "F", "I", "J", "S" };
        static readonly string[] _boxNames = { "java/lang/Boolean", "java/lang/Byte", "java/lang/Character", "java/lang/Double", "java/lang/Float", "java/lang/Integer", "java/lang/Long", "java/lang/Short" };
        static readonly Type[] _dotNetTypes = { typeof(bool), typeof(byte), typeof(char), typeof(double), typeof(float), typeof(int), typeof(long), typeof(short) };
        /// <summary>
        /// Widening order: a kind widens to any kind of higher rank, except to char; boolean widens to nothing
        /// </summary>
        static readonly int[] _ranks = { -1, 0, 1, 5, 4, 2, 3, 1 };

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

        /// <summary>
        /// The primitive type named <paramref name="name"/> (e.g. "int"), <see langword="null"/> for any other name
        /// </summary>
        public static PrimitiveType FromName(IJniWrapper vm, string name)
        {
            int index = Array.IndexOf(_names, name);
            return index < 0 ? null : new PrimitiveType(vm, (PrimitiveTypeKind)index);
        }

        /// <summary>
        /// The primitive type of a .NET primitive type, <see langword="null"/> for any other type
        /// </summary>
        public static PrimitiveType FromDotNetType(IJniWrapper vm, Type type)
        {
            int index = Array.IndexOf(_dotNetTypes, type);
            return index < 0 ? null : new PrimitiveType(vm, (PrimitiveTypeKind)index);
        }

        /// <summary>
        /// The primitive type a boxing class (e.g. java/lang/Integer) unboxes to, <see langword="null"/> for any other class
        /// </summary>
        public static PrimitiveType FromBoxClassName(IJniWrapper vm, string jniClassName)
        {
            int index = Array.IndexOf(_boxNames, jniClassName);
            return index < 0 ? null : new PrimitiveType(vm, (PrimitiveTypeKind)index);
        }

        public JavaClass GetBoxClass() => (JavaClass)_vm.GetClassByName(_boxNames[(int)Kind]);

        public Type ToDotNetType() => _dotNetTypes[(int)Kind];

        /// <summary>
        /// Converts the .NET primitive <paramref name="value"/> to the .NET type of this kind
        /// </summary>
        public object ToDotNetValue(object value)
        {
            if (value is char c && Kind != PrimitiveTypeKind.Char) value = (int)c;
            return Convert.ChangeType(value, ToDotNetType());
        }

        /// <summary>
        /// Identity and widening primitive conversions
        /// </summary>
        public override bool IsAssignableFrom(JavaType other)
            => other is PrimitiveType from && (from.Kind == Kind || (Kind != PrimitiveTypeKind.Char && _ranks[(int)from.Kind] >= 0 && _ranks[(int)from.Kind] < _ranks[(int)Kind]));

        public override bool IsArray => false;
        public override bool IsPrimitiveConvertible => true;
        public override string Name => _names[(int)Kind];
        /// <summary>
        /// The JNI signature of the type, e.g. "I"
        /// </summary>
        public override string JniClassName => _signatures[(int)Kind];
        public override IJavaType SuperClass => null;
    }
}
