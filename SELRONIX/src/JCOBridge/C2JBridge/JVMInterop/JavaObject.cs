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
        readonly IntPtr _ptr;
        readonly bool _setGlobal;
        JavaType _type;

        /// <summary>
        /// With <paramref name="setGlobal"/> the wrapper takes a global reference of its own, so the caller keeps ownership of <paramref name="ptr"/>;
        /// otherwise it uses <paramref name="ptr"/> as it is, which the caller keeps valid while the wrapper is used (a local reference cannot be
        /// released by the finalizer thread). <paramref name="cls"/> may be <see langword="null"/>: the runtime class is read on first use
        /// </summary>
        public JavaObject(IJniWrapper vm, IntPtr ptr, JavaClass cls, bool setGlobal)
        {
            _vm = vm;
            _setGlobal = setGlobal;
            _ptr = setGlobal ? vm.NewGlobalRef(ptr) : ptr;
            _type = cls;
        }

        public JavaObject(IJniWrapper vm, IntPtr ptr, bool setGlobal) : this(vm, ptr, null, setGlobal) { }

        /// <summary>
        /// The global reference taken in the constructor is released here; a finalizer must not throw, so any failure is swallowed.
        /// </summary>
        ~JavaObject()
        {
            try
            {
                if (_setGlobal) _vm.DeleteGlobalRef(_ptr);
            }
            catch { }
        }

        public IntPtr Pointer => _ptr;
        public bool IsNull => _ptr == IntPtr.Zero;
        public IJavaType JVMType => _type ?? (IsNull ? null : _type = _vm.GetClassByName(_vm.GetObjectClass(_ptr), IntPtr.Zero, null, true));
        public string JniClassName => JVMType?.JniClassName ?? string.Empty;

        /// <summary>
        /// The class whose members are called: the runtime class, java.lang.Object for an array
        /// </summary>
        JavaClass Class => JVMType as JavaClass ?? (JavaClass)_vm.GetClassByName("java/lang/Object");

        IntPtr NotNull => IsNull ? throw new NullReferenceException("The Java object is null") : _ptr;

        /// <summary>
        /// A String gives its .NET string, a boxing class its .NET primitive, any other object itself; null for a null reference
        /// </summary>
        public object ToPrimitive()
        {
            if (IsNull) return null;
            if (JniClassName == "java/lang/String") return _vm.GetString(_ptr);
            PrimitiveType primitive = PrimitiveType.FromBoxClassName(_vm, JniClassName);
            return primitive == null ? this : Invoke(primitive.Name + "Value");
        }

        public T ToPrimitive<T>()
        {
            object value = ToPrimitive();
            return value is T result ? result : (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Always <see langword="null"/>: Java arrays are <see cref="JavaArray"/>
        /// </summary>
        public object ToArray() => null;

        public object Invoke(string methodName, params object[] args) => JavaClass.Checked(() => Class.InvokeMethod(NotNull, methodName, false, args));
        public TReturn Invoke<TReturn>(string methodName, params object[] args) => JavaClass.ConvertTo<TReturn>(Invoke(methodName, args));
        public object GetField(string fieldName) => JavaClass.Checked(() => Class.GetFieldValue(NotNull, fieldName, false));
        public TReturn GetField<TReturn>(string fieldName) => JavaClass.ConvertTo<TReturn>(GetField(fieldName));
        public void SetField(string fieldName, object val) => JavaClass.Checked(() => Class.SetFieldValue(NotNull, fieldName, false, val));
        public object DeclaredInvoke(string methodName, params object[] args) => JavaClass.Checked(() => Class.InvokeMethod(NotNull, methodName, true, args));
        public TReturn DeclaredInvoke<TReturn>(string methodName, params object[] args) => JavaClass.ConvertTo<TReturn>(DeclaredInvoke(methodName, args));
        public IJavaObject GetDeclaredField(string fieldName) => JavaClass.Checked(() => JavaClass.AsJavaObject(_vm, Class.GetFieldValue(NotNull, fieldName, true)));
        public void SetDeclaredField(string fieldName, object val) => JavaClass.Checked(() => Class.SetFieldValue(NotNull, fieldName, true, val));

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result) => JavaClass.TryDynamic(_vm, () => Invoke(binder.Name, args.ToNative()), out result);
        public override bool TryGetMember(GetMemberBinder binder, out object result) => JavaClass.TryDynamic(_vm, () => GetField(binder.Name), out result);
        public override bool TrySetMember(SetMemberBinder binder, object value) => JavaClass.TryDynamic(_vm, () => { SetField(binder.Name, value.ToNative()); return null; }, out _);

        /// <summary>
        /// Converts to an interface the object implements, or to the .NET value of a String or boxed primitive
        /// </summary>
        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            result = binder.Type.IsInstanceOfType(this) ? this : ToPrimitive();
            return binder.Type.IsInstanceOfType(result) || (result == null && !binder.Type.IsValueType);
        }

        /// <summary>
        /// Java's toString of the object, "null" for a null reference
        /// </summary>
        public override string ToString() => IsNull ? "null" : _vm.JObjectClass.ToString(_ptr);
    }
}
