using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// Base generic class for JVMBridge use
    /// </summary>
    /// <typeparam name="TClass">The JVM Class that it represents</typeparam>
    public abstract class JVMBridgeBase<TClass> : JVMBridgeBase, IJVMBridgeBaseStatic, ISetupJVMBridgeCore where TClass : IJVMBridgeBase, new()
    {
        /// <summary>
        /// Executes internally the static method <paramref name="methodName"/> on <see langword="class"/>.
        /// </summary>
        /// <param name="methodName">The method name to be executed statically</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An <see cref="object"/> as reurned by executed method, or null if nothing is returned.</returns>
        public static object SExecute(string methodName, params object[] args)
        {
            // Reading Clazz resolves the Java class on first use; a failed lookup throws from
            // there, so this check only guards a null result.
            if (Clazz == null) throw new InvalidOperationException("Clazz is null.");
            // Arguments go through ToNative first, so wrapper arguments reach the JVM as their
            // Java objects.
            return Clazz.Invoke(methodName, args.ToNative());
        }
        /// <summary>
        /// Executes internally the static method <paramref name="methodName"/> on <see langword="class"/>.
        /// </summary>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <param name="methodName">The method name to be executed statically</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An TReturn as reurned by executed method, or null if nothing is returned.</returns>
        public static TReturn SExecute<TReturn>(string methodName, params object[] args)
        {
            object retVal = SExecute(methodName, args);
            // Wrapper return types get the Java result wrapped; any other type goes through
            // Convert<TReturn>.
            if (typeof(IJVMBridgeBase).IsAssignableFrom(typeof(TReturn)))
            {
                // A null result or a result that is not an IJavaObject becomes default(TReturn).
                return Wraps<TReturn>(retVal as IJavaObject);
            }
            else return retVal.Convert<TReturn>();
        }
        /// <summary>
        /// Executes internally the static method <paramref name="methodName"/> on <see langword="class"/>.
        /// </summary>
        /// <param name="type">The new <see langword="class"/> of the returned object. It can be an <see langword="interface"/> too</param>
        /// <param name="methodName">The method name to be executed statically</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An <see cref="IJVMBridgeBase"/> as reurned by executed method, or null if nothing is returned.</returns>
        public static IJVMBridgeBase SExecute(Type type, string methodName, params object[] args)
        {
            // The type is checked before the Java method runs, so a null type causes no JVM call.
            if (type == null) throw new ArgumentNullException(nameof(type));
            // A null result or a result that is not an IJavaObject gives null.
            return Wraps(type, SExecute(methodName, args) as IJavaObject);
        }
        /// <summary>
        /// Executes internally the static method <paramref name="methodName"/> on <see langword="class"/>.
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of the returned object</typeparam>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <param name="methodName">The method name to be executed statically</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An TReturn as reurned by executed method, or null if nothing is returned.</returns>
        public static TReturn SExecute<TNewClass, TReturn>(string methodName, params object[] args) where TNewClass : IJVMBridgeBase, TReturn
        {
            // TNewClass is instantiated and returned as TReturn; interfaces are resolved through
            // JCOBridge.GetWrapper.
            return Wraps<TNewClass, TReturn>(SExecute(methodName, args) as IJavaObject);
        }
        /// <summary>
        /// Executes internally the static method <paramref name="methodName"/> on <see langword="class"/>.
        /// </summary>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <param name="type">The new <see langword="class"/> of the returned object. It can be an <see langword="interface"/> too</param>
        /// <param name="methodName">The method name to be executed statically</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An TReturn as reurned by executed method, or null if nothing is returned.</returns>
        public static TReturn SExecute<TReturn>(Type type, string methodName, params object[] args)
        {
            // The type is checked before the Java method runs, so a null type causes no JVM call.
            if (type == null) throw new ArgumentNullException(nameof(type));
            // A null result or a result that is not an IJavaObject gives default(TReturn).
            return Wraps<TReturn>(type, SExecute(methodName, args) as IJavaObject);
        }
        /// <summary>
        /// Executes internally the static method <paramref name="methodName"/> on <see langword="class"/>.
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of the returned object</typeparam>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <typeparam name="TConverter">The converter class to be used</typeparam>
        /// <param name="methodName">The method name to be executed statically</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An TReturn as reurned by executed method, or null if nothing is returned.</returns>
        public static TReturn SExecute<TNewClass, TReturn, TConverter>(string methodName, params object[] args) where TNewClass : IJVMBridgeBase where TConverter : IJVMBridgeBaseConvert<TNewClass, TReturn>, new()
        {
            // A null Java result still reaches the converter as default(TNewClass).
            return Wraps<TNewClass, TReturn, TConverter>(SExecute(methodName, args) as IJavaObject);
        }

        /// <summary>
        /// Executes internally the static method <paramref name="methodName"/> on <see langword="class"/>.
        /// </summary>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <typeparam name="TConverter">The converter class to be used</typeparam>
        /// <param name="type">The new <see langword="class"/> of the returned object. It can be an <see langword="interface"/> too</param>
        /// <param name="methodName">The method name to be executed statically</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An TReturn as reurned by executed method, or null if nothing is returned.</returns>
        public static TReturn SExecute<TReturn, TConverter>(Type type, string methodName, params object[] args) where TConverter : IJVMBridgeBaseConvert<object, TReturn>, new()
        {
            // The type is checked before the Java method runs, so a null type causes no JVM call.
            if (type == null) throw new ArgumentNullException(nameof(type));
            // A null Java result still reaches the converter as null.
            return Wraps<TReturn, TConverter>(type, SExecute(methodName, args) as IJavaObject);
        }
        /// <summary>
        /// Retrieves the dynamic class to use statically
        /// </summary>
        public static dynamic DynClazz => Clazz;

        /// <summary>
        /// One lock and one cached class per closed generic type, since statics in a generic class
        /// are per type argument.
        /// </summary>
        private static readonly object clazzLock = new object();
        /// <summary>
        /// Null until the first successful lookup; a failed lookup leaves it null, so the next
        /// access retries.
        /// </summary>
        private static IJavaType clazz = null;
        /// <summary>
        /// Retrieves the <see cref="IJavaType"/> statically
        /// </summary>
        public static IJavaType Clazz
        {
            // Resolved lazily so no JVM lookup happens until a static member is first used.
            get
            {
                // The check and the lookup share this lock so concurrent first accesses resolve
                // the class only once.
                lock (clazzLock)
                {
                    // A failed lookup throws and leaves the field null, so a later access tries
                    // again.
                    if (clazz == null)
                    {
                        // Takes prepareClazzLock while holding clazzLock; other code paths must
                        // not take the two locks in the reverse order.
                        prepareClazz();
                    }
                    return clazz;
                }
            }
        }
        /// <summary>
        /// Builds a throwaway TClass only to read its ClassName.
        /// </summary>
        private static void prepareClazz()
        {
            // The lock guards preparingClazz, which the TClass constructor reads.
            lock (prepareClazzLock)
            {
                // The finally resets preparingClazz even when the class is not found.
                try
                {
                    // Set before constructing TClass so its constructor skips SetParent and
                    // Initialize and creates no Java object.
                    preparingClazz = true;
                    // ClassName must not depend on state set by SetParent or Initialize, because
                    // both are skipped here.
                    TClass tmp = new TClass();
                    // The lookup uses the global bridge, not any instance's parent.
                    clazz = JCOBridge.Global.JVM.GetClass(tmp.ClassName);
                    // The failed value stays in clazz only as null, so later accesses retry the
                    // lookup.
                    if (clazz == null) throw new InvalidOperationException("Unable to find " + tmp.ClassName);
                }
                finally
                {
                    // Clears preparingClazz so later direct constructions create their own Java
                    // objects.
                    preparingClazz = false;
                }
            }
        }

        /// <summary>
        /// Expose the class dynamically
        /// </summary>
        dynamic IJVMBridgeBaseStatic.DynClazz => Clazz;
        /// <summary>
        /// Expose the <see cref="IJavaType"/> statically handled for this class
        /// </summary>
        IJavaType IJVMBridgeBaseStatic.Clazz => Clazz;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="args">An array of parameters to be passed to contructor</param>
        public JVMBridgeBase(params object[] args)
        {
            // Shares the lock with Wraps and New, so preparingClazz is read only while no other
            // thread can be changing it.
            lock (prepareClazzLock)
            {
                // When Wraps, New or prepareClazz is building this object under the flag, nothing
                // is set up here; the caller sets parent and instance afterwards.
                if (preparingClazz) return;
                (this as ISetupJVMBridgeContainer).SetParent(JCOBridge.Global);
                (this as ISetupJVMBridgeCore).Initialize(args);
            }
        }

        /// <summary>
        /// Create a new instance of <typeparamref name="TClass"/>
        /// </summary>
        /// <param name="args">An array of parameters to be passed to constructor</param>
        /// <returns>Return a new instance of <typeparamref name="TClass"/></returns>
        public static TClass New(params object[] args)
        {
            // Serialized with class preparation so preparingClazz cannot be seen by the wrong
            // constructor.
            lock (prepareClazzLock)
            {
                // The finally resets preparingClazz on every exit path.
                try
                {
                    // Set first so the constructor run by CreateInstance does not initialize;
                    // SetParent and Initialize run exactly once below.
                    preparingClazz = true;
                    // Constructor arguments are not passed to CreateInstance; they reach the Java
                    // constructor through Initialize.
                    TClass instance = (TClass)Activator.CreateInstance(typeof(TClass));
                    // A TClass without ISetupJVMBridgeCore gives null here and fails on the next
                    // line.
                    ISetupJVMBridgeCore instanceCore = instance as ISetupJVMBridgeCore;
                    // The parent must be set before Initialize, because Initialize reaches the JVM
                    // through the parent.
                    instanceCore.SetParent(JCOBridge.Global);
                    // With an empty args array the Java no-argument constructor is used.
                    instanceCore.Initialize(args);
                    // Returned while the lock is still held; the finally then clears
                    // preparingClazz.
                    return instance;
                }
                finally
                {
                    // Clears preparingClazz so later direct constructions create their own Java
                    // objects.
                    preparingClazz = false;
                }
            }
        }

        /// <summary>
        /// Static wrappers never get an Instance, so instance calls on them throw
        /// InvalidOperationException.
        /// </summary>
        void ISetupJVMBridgeCore.Initialize(params object[] args)
        {
            if (!IsStatic)
                Instance = JVM.New(ClassName, args.ToNative()) as IJavaObject;
        }
    }

    /// <summary>
    /// Base class for JVMBridge use
    /// </summary>
    /// <typeparam name="TClass">The JVM Class that it represents</typeparam>
    /// <typeparam name="TInterface">The interface handled by the implementing class <typeparamref name="TClass"/></typeparam>
    public abstract class JVMBridgeBase<TClass, TInterface> : JVMBridgeBase<TClass>
        where TClass : TInterface, IJVMBridgeBase, new()
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        protected JVMBridgeBase() : base() { }
    }
}
