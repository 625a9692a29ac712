using System;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Extra services on top of the native JNI calls: cached core class proxies, reference counters
    /// and thread environment control.
    /// </summary>
    interface IJniWrapperExtension
    {
        /// <summary>
        /// Tells whether lookups go through the wrapper's cache.
        /// </summary>
        bool UseCache { get; }

        /// <summary>
        /// Same reference counters as IJVMWrapperStatistics, exposed at the JNI layer.
        /// </summary>
        long LocalRefCount { get; }
        long GlobalRefCount { get; }
        long WeakGlobalRefCount { get; }

        /// <summary>
        /// Proxy for java.lang.Class, used to read type information.
        /// </summary>
        JClassClass JClassClass { get; }
        /// <summary>
        /// Access to ClassLoader class
        /// </summary>
        JClassLoaderClass JClassLoaderClass { get; }

        /// <summary>
        /// Expose the class to access basic information about constructors
        /// </summary>        
        JConstructorClass JConstructorClass { get; }
        /// <summary>
        /// Expose the class to access basic information about variables
        /// </summary>        
        JFieldClass JFieldClass { get; }
        /// <summary>
        /// Expose the class to access basic information about methods
        /// </summary>        
        JMethodClass JMethodClass { get; }
        /// <summary>
        /// Access to Object class
        /// </summary>
        JObjectClass JObjectClass { get; }
        /// <summary>
        /// Access to Throwable class
        /// </summary>
        JThrowableClass JThrowableClass { get; }


        /// <summary>
        /// Get the reference to the 'JavaVM' environment
        /// </summary>
        IntPtr JavaVM { get; }

        /// <summary>
        /// Get the 'JNIEnv' environment of the Local Java Thread
        /// </summary>
        IntPtr JniEnvLocal { get; }

        /// <summary>
        /// Set the JNI environment of the thread to the passed value
        /// </summary>
        void SetJniEnv(IntPtr ptr);

        /// <summary>
        /// Reset the JNI environment of the thread
        /// </summary>
        void ResetJniEnv();

        /// <summary>
        /// Release the JNI bridge connection running on the thread
        /// </summary>
        void DetachThread();

        /// <summary>
        /// Deletes the JNI reference of an object
        /// </summary>
        void DeleteRef(IntPtr ptr);

        /// <summary>
        /// Get the a <see cref="JavaType"/> represented by its name
        /// </summary>
        JavaType GetClassByName(string className);

        /// <summary>
        /// Get the a <see cref="JavaType"/> represented by its <see cref="IntPtr"/> value
        /// </summary>
        JavaType GetClassByName(IntPtr jniClass, IntPtr reflectedClass, string name, bool freeReference = true);

        /// <summary>
        /// Get the a <see cref="IJavaType"/> that represent the superclass of the represented type
        /// </summary>
        IJavaType GetSuperclass(string className);
    }

    /// <summary>
    /// Full JNI wrapper: native calls, extension services and disposal of the JVM link.
    /// </summary>
    interface IJniWrapper : IJniWrapperNative, IJniWrapperExtension, IDisposable
    {
        /// <summary>
        /// Tells whether the JNI environment belongs to a host that already runs the JVM.
        /// </summary>
        bool IsExternalEnvironment { get; }
        /// <summary>
        /// Set-up data the wrapper was created with.
        /// </summary>
        ISetupJVMWrapper SetupJVMWrapper { get; }
    }
}
