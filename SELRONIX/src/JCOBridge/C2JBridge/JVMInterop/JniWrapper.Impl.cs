using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    internal partial class JniWrapper
    {
        private readonly bool _demonized;

        /// <summary>
        /// Loads <paramref name="vmDll"/> and, with <paramref name="vmReuse"/>, reuses the JVM already created in the process;
        /// otherwise (or when there is none) creates one through JNI_CreateJavaVM with <paramref name="options"/>.
        /// </summary>
        public unsafe JniWrapper(ISetupJVMWrapper setupJVMWrapper, string vmDll, bool vmReuse, bool useCache, IEnumerable<JavaOption> options)
        {
            _setupJVMWrapper = setupJVMWrapper;
            _vmDll = vmDll;
            _vmReuse = vmReuse;
            _useCache = useCache;
            _vmDllModule = WrapperLoadLibrary(vmDll);
            IntPtr vm = IntPtr.Zero, env = IntPtr.Zero;
            int count = 0;
            if (vmReuse) ThrowOnBadResult(GetDelegateFromJni<GetCreatedJavaVMs>("JNI_GetCreatedJavaVMs")(&vm, 1, out count), "JNI_GetCreatedJavaVMs");
            if (count == 0)
            {
                var opts = (options ?? Enumerable.Empty<JavaOption>()).ToArray();
                int size = Marshal.SizeOf<JavaVMOption>();
                IntPtr optionsP = Marshal.AllocHGlobal(Math.Max(1, opts.Length) * size);
                IntPtr argsP = Marshal.AllocHGlobal(Marshal.SizeOf<JavaVMInitArgs>());
                var strings = new List<IntPtr>();
                try
                {
                    for (int i = 0; i < opts.Length; i++)
                    {
                        strings.Add(Marshal.StringToCoTaskMemUTF8(opts[i].OptionString));
                        Marshal.StructureToPtr(new JavaVMOption { optionString = strings[i], extraInfo = opts[i].ExtraInfo }, optionsP + i * size, false);
                    }
                    Marshal.StructureToPtr(new JavaVMInitArgs { version = _jniVersion, nOptions = opts.Length, options = optionsP, ignoreUnrecognized = false }, argsP, false);
                    ThrowOnBadResult(GetDelegateFromJni<CreateJavaVM>("JNI_CreateJavaVM")(&vm, &env, argsP), "JNI_CreateJavaVM");
                }
                finally
                {
                    strings.ForEach(Marshal.FreeCoTaskMem);
                    Marshal.FreeHGlobal(optionsP);
                    Marshal.FreeHGlobal(argsP);
                }
            }
            _vmP = vm;
            _vm = Marshal.PtrToStructure<JavaVM>(vm);
            _currentThreadEnv = new ThreadLocal<IntPtr>(AttachCurrentThread);
            _envP = _currentThreadEnv.Value;
            _env = Marshal.PtrToStructure<JniEnv>(_envP);
            InitializeCaches();
        }

        /// <summary>
        /// Attaches the current thread to an existing JVM; any other thread using this wrapper is attached on first use
        /// </summary>
        public JniWrapper(IntPtr javaVM, bool useCache, bool demonized)
        {
            _useCache = useCache;
            _demonized = demonized;
            _vmP = javaVM;
            _vm = Marshal.PtrToStructure<JavaVM>(javaVM);
            _currentThreadEnv = new ThreadLocal<IntPtr>(AttachCurrentThread);
            _envP = _currentThreadEnv.Value;
            _env = Marshal.PtrToStructure<JniEnv>(_envP);
            InitializeCaches();
        }

        void InitializeCaches()
        {
            classesPtrLock = new object();
            classesPtr = new Dictionary<string, IntPtr>();
            javaClassDictLock = new object();
            javaClassDict = new Dictionary<string, JavaClass>();
            javaClassDictByJniClass = new Dictionary<IntPtr, JavaClass>();
        }

        /// <summary>
        /// The JNIEnv of the calling thread: GetEnv, and on JNI_EDETACHED the thread is attached (as daemon when the wrapper is demonized)
        /// </summary>
        unsafe IntPtr AttachCurrentThread()
        {
            IntPtr env = IntPtr.Zero;
            int ret = _vm.GetDelegate<GetEnv>()(_vmP, (IntPtr)(&env), _jniVersion);
            if (ret == (int)JniError.JNI_EDETACHED)
            {
                ret = _demonized ? _vm.GetDelegate<AttachCurrentThreadAsDaemon>()(_vmP, (IntPtr)(&env), IntPtr.Zero)
                                 : _vm.GetDelegate<AttachCurrentThread>()(_vmP, (IntPtr)(&env), IntPtr.Zero);
            }
            ThrowOnBadResult(ret, "AttachCurrentThread");
            return env;
        }

        /// <summary>
        /// The <see cref="JavaType"/> of a java.lang.Class reference (<paramref name="jniClass"/>, or <paramref name="reflectedClass"/> when it is zero):
        /// a <see cref="PrimitiveType"/>, an <see cref="ArrayType"/>, a cached <see cref="JavaClass"/>, or <see langword="null"/> for void.
        /// With <paramref name="freeReference"/> the passed references are deleted.
        /// </summary>
        public JavaType GetClassByName(IntPtr jniClass, IntPtr reflectedClass, string name, bool freeReference = true)
        {
            IntPtr cls = jniClass != IntPtr.Zero ? jniClass : reflectedClass;
            try
            {
                name = name ?? JClassClass.GetName(cls);
                if (name == "void") return null;
                JavaType primitive = PrimitiveType.FromName(this, name);
                if (primitive != null) return primitive;
                if (name.StartsWith("[")) return new ArrayType(GetClassByName(JClassClass.GetComponentType(cls), IntPtr.Zero, null, true));
                lock (javaClassDictLock)
                {
                    if (!javaClassDict.TryGetValue(name.Replace('.', '/'), out JavaClass returnType))
                    {
                        returnType = new JavaClass(this, cls, IntPtr.Zero, name);
                        javaClassDict.Add(returnType.JniClassName, returnType);
                    }
                    return returnType;
                }
            }
            finally
            {
                if (freeReference)
                {
                    DeleteRef(jniClass);
                    if (reflectedClass != jniClass) DeleteRef(reflectedClass);
                }
            }
        }

        /// <summary>
        /// Releases the cached class references and proxies; the JVM stays alive
        /// </summary>
        public void Dispose() => Clear();
    }
}
