using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// The <see cref="IJVMWrapperDirect"/> members and the dynamic access to Java packages and classes (DynJVM.java.lang.System)
    /// </summary>
    internal partial class JVMWrapper : DynamicObject
    {
        readonly List<string> _importedPackages = new List<string>();

        public void ImportPackage(string packageName)
        {
            lock (_importedPackages) if (!_importedPackages.Contains(packageName)) _importedPackages.Add(packageName);
        }

        public IJavaObjectBase GetObject(IntPtr jniRef, bool setGlobal) => JavaClass.ToObject(_jniWrapper, jniRef, setGlobal);

        /// <summary>
        /// The JNI reference of <paramref name="param"/>: the pointer of an <see cref="IJavaObjectBase"/>, else a new local reference
        /// (String, boxed primitive, array) owned by the caller
        /// </summary>
        public IntPtr ConvertObject(object param)
        {
            var temps = new List<IntPtr>();
            IntPtr ptr = JavaClass.Checked(() => JavaClass.ToJObject(_jniWrapper, param, null, temps));
            temps.Remove(ptr);
            temps.ForEach(_jniWrapper.DeleteLocalRef);
            return ptr;
        }

        public IJavaType GetClass(string className) => JavaClass.Checked(() => ResolveClass(className, true));
        public IJavaObjectBase New(string className, params object[] args) => GetClass(className).New(args);
        public IDeclaredJavaObject DeclaredNew(string className, params object[] args) => ((JavaType)GetClass(className)).DeclaredNew(args);

        /// <summary>
        /// An array of <paramref name="baseClass"/> (a class or a primitive name such as "int"); a single array of values
        /// (e.g. an IntPtr[] of references) stands for the elements
        /// </summary>
        public IJavaArray NewArray(string baseClass, params object[] elements)
        {
            if (elements?.Length == 1 && elements[0] is Array values && values.GetType().GetElementType().IsValueType) elements = values.Cast<object>().ToArray();
            return NewJavaArray(PrimitiveType.FromName(_jniWrapper, baseClass) ?? (JavaType)GetClass(baseClass), elements);
        }

        public IJavaArray NewArray<TArrayType>(params TArrayType[] elements) => NewJavaArray(JavaClass.TypeOf(_jniWrapper, typeof(TArrayType)), elements);
        public IJavaArray DeclaredNewArray(string baseClass, params object[] elements) => NewArray(baseClass, elements);
        public IJavaArray DeclaredNewArray<TArrayType>(params TArrayType[] elements) => NewArray(elements);

        IJavaArray NewJavaArray(JavaType memberType, Array elements)
        {
            var temps = new List<IntPtr>();
            try
            {
                IntPtr ptr = JavaClass.Checked(() => JavaClass.NewArray(_jniWrapper, elements ?? new object[0], memberType, temps));
                temps.Add(ptr);
                return new JavaArray(_jniWrapper, ptr, new ArrayType(memberType), true);
            }
            finally { temps.ForEach(_jniWrapper.DeleteLocalRef); }
        }

        /// <summary>
        /// The class <paramref name="className"/>, else (with <paramref name="imported"/>) the class of that name in the first imported package having it
        /// </summary>
        JavaType ResolveClass(string className, bool imported)
        {
            try
            {
                return _jniWrapper.GetClassByName(className);
            }
            catch (JavaException) when (imported)
            {
                string[] packages;
                lock (_importedPackages) packages = _importedPackages.ToArray();
                foreach (string package in packages)
                {
                    try { return _jniWrapper.GetClassByName(package + "." + className); }
                    catch (JavaException) { }
                }
                throw;
            }
        }

        JavaType TryResolveClass(string className, bool imported)
        {
            try { return ResolveClass(className, imported); }
            catch (JavaException) { return null; }
        }

        /// <summary>
        /// DynJVM.Name is the class Name (also in the imported packages), else the package Name
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = TryResolveClass(binder.Name, true) ?? (object)new JavaPackage(this, binder.Name);
            return true;
        }

        /// <summary>
        /// DynJVM.GetClass/New/NewArray/ImportPackage: outside this assembly the binder cannot reach the members of this internal class
        /// </summary>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = null;
            switch (binder.Name)
            {
                case nameof(GetClass): result = GetClass((string)args[0]); return true;
                case nameof(New): result = New((string)args[0], args.Skip(1).ToArray()); return true;
                case nameof(NewArray): result = NewArray((string)args[0], args.Skip(1).ToArray()); return true;
                case nameof(ImportPackage): ImportPackage((string)args[0]); return true;
                default: return false;
            }
        }

        /// <summary>
        /// A Java package reached dynamically: a member is the class of that name in the package, else a subpackage
        /// </summary>
        class JavaPackage : DynamicObject
        {
            readonly JVMWrapper _wrapper;
            readonly string _name;

            public JavaPackage(JVMWrapper wrapper, string name)
            {
                _wrapper = wrapper;
                _name = name;
            }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                string name = _name + "." + binder.Name;
                result = _wrapper.TryResolveClass(name, false) ?? (object)new JavaPackage(_wrapper, name);
                return true;
            }

            public override string ToString() => _name;
        }
    }
}
