using SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper;
using SELRONIX.LicenseManager.Common;
using System;
using System.Collections.Generic;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// The implementation of <see cref="IJVMWrapper"/> over a <see cref="JniWrapper"/>
    /// </summary>
    internal partial class JVMWrapper : IJVMWrapper, IJVMWrapperInternal, IJVMWrapperInternalJni, IJVMWrapperInternalCore
    {
        /// <summary>
        /// Set by the licence check
        /// </summary>
        internal static InitializedWrapper _initializedWrapper = new InitializedWrapper();

        const string JCGraphicContainerClass = "org.selronix.jcobridge.JCGraphicContainer";

        /// <summary>
        /// Listeners by key, shared by all the wrappers of the process: Java raises events through the global wrapper
        /// </summary>
        static readonly Dictionary<string, ICLRListener> listeners = new Dictionary<string, ICLRListener>();

        readonly JniWrapper _jniWrapper;

        /// <summary>
        /// Creates, or reuses when <paramref name="attemptVmReuse"/>, the JVM described by <paramref name="setup"/>
        /// </summary>
        /// <param name="setup">The settings of the JVM; the JVM library is looked up with <see cref="JVMWrapperHelper.FindJVMLibrary(ISetupJVMWrapper)"/></param>
        /// <param name="attemptVmReuse"><see langword="true"/> to reuse a JVM already created in the process</param>
        /// <param name="useCache">Enable any cache implementation</param>
        /// <param name="options">The options of the new JVM</param>
        /// <param name="attachToCurrent"><see langword="false"/> for the global wrapper of the process, <see langword="true"/> for a wrapper of the current thread</param>
        public JVMWrapper(ISetupJVMWrapper setup, bool attemptVmReuse, bool useCache, IEnumerable<JavaOption> options, bool attachToCurrent)
        {
            _jniWrapper = new JniWrapper(setup, JVMWrapperHelper.FindJVMLibrary(setup), attemptVmReuse, useCache, options);
            if (!attachToCurrent) InitializeCallbacks();
        }

        /// <summary>
        /// Wraps the existing JVM <paramref name="javaVM"/>
        /// </summary>
        /// <param name="javaVM">The JavaVM pointer</param>
        /// <param name="useCache">Enable any cache implementation</param>
        /// <param name="demonized"><see langword="true"/> to attach threads as daemon</param>
        /// <param name="attachToCurrent"><see langword="false"/> for the global wrapper of the process, <see langword="true"/> for a wrapper of the current thread</param>
        public JVMWrapper(IntPtr javaVM, bool useCache, bool demonized = false, bool attachToCurrent = true)
        {
            _jniWrapper = new JniWrapper(javaVM, useCache, demonized);
            if (!attachToCurrent) InitializeCallbacks();
        }

        /// <summary>
        /// Wraps the JVM already running in the process (e.g. the one that loaded the CLR), without any setup
        /// </summary>
        /// <param name="useCache">Enable any cache implementation</param>
        /// <param name="attachToCurrent"><see langword="false"/> for the global wrapper of the process, <see langword="true"/> for a wrapper of the current thread</param>
        public JVMWrapper(bool useCache, bool attachToCurrent)
        {
            // The JVM library is already loaded by the process hosting the JVM: its plain name gives the loaded one
            _jniWrapper = new JniWrapper(null, JVMWrapperHelper.JVMLibraryName, true, useCache, null);
            if (!attachToCurrent) InitializeCallbacks();
        }

        /// <summary>
        /// The global wrapper is the one the Java side calls back: it gives the native library the callbacks of the J2C wrappers
        /// </summary>
        void InitializeCallbacks()
        {
            JCOBridgeWrapper.CallbackInitializer(this);
            JCObjectWrapper.CallbackInitializer(this);
            JCTypeWrapper.CallbackInitializer(this);
            JCEnumWrapper.CallbackInitializer(this);
            JCHandlerWrapper.CallbackInitializer(this);
            JCListenerWrapper.CallbackInitializer(this);
            JCControlWrapper.CallbackInitializer(this);
            JCJControlWrapper.CallbackInitializer(this);
            JCObjectIteratorWrapper.CallbackInitializer(this);
            JCWrapperContainerWrapper.CallbackInitializer(this);
            JVMHelperWrapper.CallbackInitializer(this);
        }

        public IJniWrapper JniWrapper => _jniWrapper;

        public bool Initialized => _initializedWrapper.Initialized;
        public long LocalRefCount => _jniWrapper.LocalRefCount;
        public long GlobalRefCount => _jniWrapper.GlobalRefCount;
        public long WeakGlobalRefCount => _jniWrapper.WeakGlobalRefCount;
        public void SetJniEnv(IntPtr ptr) => _jniWrapper.SetJniEnv(ptr);
        public void ResetJniEnv() => _jniWrapper.ResetJniEnv();
        public void DetachThread() => _jniWrapper.DetachThread();

        /// <summary>
        /// The globals live in the global <see cref="J2CBridge"/>, where the Java side reads them
        /// </summary>
        public void RegisterCLRGlobal(string key, object obj) => J2CBridgeHelper.Global.RegisterCLRObject(key, obj);
        public void UnregisterCLRGlobal(string key) => J2CBridgeHelper.Global.UnregisterCLRObject(key);
        public IJavaObject GetJVMGlobal(string key) => J2CBridgeHelper.Global.GetJVMObject(key);
        public object GetCLRGlobal(string key)
        {
            var global = J2CBridgeHelper.Global;
            var obj = global.GetCLRObject(key);
            // GetCLRObject boxes an object in a new handle for Java; .NET gets the object itself and the handle is dropped
            if (obj is JCObject jcObject)
            {
                global.ReleaseObject(jcObject.MyRef);
                return jcObject.MyObjectRef;
            }
            return obj;
        }

        public void InitializeListener(ICLRListener listener)
        {
            var internalListener = listener as ICLRListenerInternal;
            internalListener.Initialize(this);
            lock (listeners) listeners.Add(internalListener.Key, listener);
        }

        /// <summary>
        /// The Java listener (a JCListener) knows the key of its .NET listener
        /// </summary>
        public ICLRListener GetListener(IJavaObject eventListener) => GetListener(eventListener.Invoke<string>("getKey"));

        public ICLRListener GetListener(string eventListenerKey)
        {
            lock (listeners) return listeners.TryGetValue(eventListenerKey, out var listener) ? listener : null;
        }

        public void ReleaseListener(ICLRListener listener)
        {
            var internalListener = listener as ICLRListenerInternal;
            lock (listeners) listeners.Remove(internalListener.Key);
            internalListener.Release();
        }

        /// <summary>
        /// Creates the Java component <paramref name="className"/> and its container
        /// </summary>
        public IJCGraphicContainer GetJCGraphicContainer(string className, bool isWPF) => GetJCGraphicContainer(New(className) as IJavaObject, isWPF);

        public IJCGraphicContainer GetJCGraphicContainer(IJavaObject graphicObject, bool isWPF) => IJCVisualWrapperHelper.GetJCGraphicContainer(New(JCGraphicContainerClass, graphicObject) as IJavaObject, isWPF);

        public void ReleaseJCGraphicContainer(IJCGraphicContainer container) => container.RemoteContainer.Invoke("destroy");
    }
}
