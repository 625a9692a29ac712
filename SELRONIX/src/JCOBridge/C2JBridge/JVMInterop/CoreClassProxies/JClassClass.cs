/*
 * Wraps java.lang.Class through JNI. The constructor looks up the class and each method ID once,
 * and every method then calls one of those IDs on a class reference passed in by the caller. Java
 * strings built from .NET names are local references deleted in a finally, so they are released
 * even when the Java call throws. Array results are unpacked by JavaType.TakeArray and name
 * results by JavaType.TakeString. Other results are returned as the raw local references JNI
 * gives.
 */
using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    /// <summary>
    /// Proxy of java.lang.Class: names, Class.forName and the reflected members of a class.
    /// Returned references are local and owned by the caller.
    /// </summary>
    internal class JClassClass : IDisposable
    {
        protected readonly IJniWrapper _vm;
        /// <summary>
        /// Method IDs stay valid while the class is loaded, so they are resolved once here and
        /// reused on every call.
        /// </summary>
        readonly IntPtr _class, _getName, _forName, _getComponentType, _getMethods, _getDeclaredMethods, _getConstructors, _getDeclaredConstructors, _getField, _getDeclaredField;

        public JClassClass(IJniWrapper vm)
        {
            _vm = vm;
            _class = _vm.FindClass("java/lang/Class");
            _getName = _vm.GetMethodID(_class, "getName", "()Ljava/lang/String;");
            // The three-argument forName lets the caller choose whether static initialisers run
            // and which class loader is used; JavaClass passes the system class loader.
            _forName = _vm.GetStaticMethodID(_class, "forName", "(Ljava/lang/String;ZLjava/lang/ClassLoader;)Ljava/lang/Class;");
            _getComponentType = _vm.GetMethodID(_class, "getComponentType", "()Ljava/lang/Class;");
            _getMethods = _vm.GetMethodID(_class, "getMethods", "()[Ljava/lang/reflect/Method;");
            _getDeclaredMethods = _vm.GetMethodID(_class, "getDeclaredMethods", "()[Ljava/lang/reflect/Method;");
            _getConstructors = _vm.GetMethodID(_class, "getConstructors", "()[Ljava/lang/reflect/Constructor;");
            _getDeclaredConstructors = _vm.GetMethodID(_class, "getDeclaredConstructors", "()[Ljava/lang/reflect/Constructor;");
            _getField = _vm.GetMethodID(_class, "getField", "(Ljava/lang/String;)Ljava/lang/reflect/Field;");
            _getDeclaredField = _vm.GetMethodID(_class, "getDeclaredField", "(Ljava/lang/String;)Ljava/lang/reflect/Field;");
        }

        /// <summary>
        /// Class.getName, e.g. "java.lang.String", "int" or "[I"
        /// </summary>
        public string GetName(IntPtr jclass) => JavaType.TakeString(_vm, _vm.CallObjectMethod(jclass, _getName));

        public IntPtr ForName(string className, bool initialize, IntPtr loader)
        {
            IntPtr name = _vm.NewString(className);
            try { return _vm.CallStaticObjectMethod(_class, _forName, name, initialize, loader); }
            finally { _vm.DeleteLocalRef(name); }
        }

        public IntPtr GetComponentType(IntPtr jclass) => _vm.CallObjectMethod(jclass, _getComponentType);

        /// <summary>
        /// Class.getMethods (public, inherited included) or Class.getDeclaredMethods
        /// </summary>
        public IntPtr[] GetMethods(IntPtr jclass, bool declared) => JavaType.TakeArray(_vm, _vm.CallObjectMethod(jclass, declared ? _getDeclaredMethods : _getMethods));

        /// <summary>
        /// Same choice as GetMethods: declared selects getDeclaredConstructors, which includes
        /// non-public ones; otherwise only the public constructors are returned.
        /// </summary>
        public IntPtr[] GetConstructors(IntPtr jclass, bool declared) => JavaType.TakeArray(_vm, _vm.CallObjectMethod(jclass, declared ? _getDeclaredConstructors : _getConstructors));

        /// <summary>
        /// Class.getField or Class.getDeclaredField: a missing field raises java.lang.NoSuchFieldException
        /// </summary>
        public IntPtr GetField(IntPtr jclass, string fieldName, bool declared)
        {
            IntPtr name = _vm.NewString(fieldName);
            try { return _vm.CallObjectMethod(jclass, declared ? _getDeclaredField : _getField, name); }
            finally { _vm.DeleteLocalRef(name); }
        }

        /// <summary>
        /// No reference is released here; the method IDs need no deletion.
        /// </summary>
        public void Dispose() { }
    }
}
