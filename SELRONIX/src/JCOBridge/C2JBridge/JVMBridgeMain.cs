using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// Class used to execute any main <see langword="class"/>
    /// </summary>
    /// <typeparam name="TClass">Nothing to be used</typeparam>
    public class JVMBridgeMain<TClass> : JVMBridgeBase where TClass : IJVMBridgeBase, new()
    {
        /// <summary>
        /// One lock and one cached class per closed generic type.
        /// </summary>
        private static object clazzLock = new object();
        /// <summary>
        /// Null until the first successful lookup; a failed lookup leaves it null, so the next
        /// access retries.
        /// </summary>
        private static IJavaType clazz = null;
        /// <summary>
        /// Retrieves the dynamic class to use statically
        /// </summary>
        public static dynamic DynClazz => Clazz;

        /// <summary>
        /// Retrieves the <see cref="IJavaType"/> statically
        /// </summary>
        public static IJavaType Clazz
        {
            // Resolved lazily on first use.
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
                        // Does not take prepareClazzLock or set preparingClazz, unlike the
                        // JVMBridgeBase<TClass> version.
                        prepareClazz();
                    }
                    return clazz;
                }
            }
        }
        /// <summary>
        /// Resolves the Java class named by TClass, not the mainClass passed to the constructor.
        /// </summary>
        private static void prepareClazz()
        {
            // If TClass is a JVMBridgeBase<TClass> subclass, this constructor runs without
            // preparingClazz set and so creates a Java object.
            TClass tmp = new TClass();
            // The lookup uses the global bridge.
            clazz = JCOBridge.Global.JVM.GetClass(tmp.ClassName);
            // The failed value stays in clazz only as null, so later accesses retry the lookup.
            if (clazz == null) throw new InvalidOperationException("Unable to find " + tmp.ClassName);
        }

        /// <summary>
        /// Fixed at construction; Execute runs the main of this class.
        /// </summary>
        private readonly string className;
        /// <summary>
        /// The fully qualified name of the class managed by <see cref="JVMBridgeMain{TClass}"/>
        /// </summary>
        public override string ClassName => className;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="mainClass">The full name of the class to execute</param>
        public JVMBridgeMain(string mainClass)
        {
            // No parent or Java instance is set here.
            className = mainClass;
        }
        /// <summary>
        /// Executes the main class managed by <see cref="JVMBridgeMain{TClass}"/>
        /// </summary>
        /// <typeparam name="T">The <see langword="class"/> of the elements of <paramref name="args"/></typeparam>
        /// <param name="args">An array <typeparamref name="T"/> of parameters</param>
        public sealed override void Execute<T>(params T[] args)
        {
            // The cast to object passes args as a single Java array argument instead of spreading
            // it over params.
            JCOBridge.Global.JVM.GetClass(className).Invoke("main", (object)args);
        }
    }
}
