/*
 * Loads two types by name from C2JBridgeDesktop.dll and reaches them only through reflection. The
 * lookups are lazy: the first read of either property, or an explicit Load call, runs
 * createWrapperTypes under one shared lock, and later reads return the cached Type objects. The
 * dispatcher methods pass their arguments to public static methods of the same name on the loaded
 * JCVisualWrapper type and return whatever those return. GetJCGraphicContainer builds a
 * JCGraphicContainer through its constructor and hands it back through the interface.
 */
using System;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System.IO;
using System.Reflection;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    internal class JCVoid
    {
        public JCVoid()
        {
        }
    }

    internal static class IJCVisualWrapperHelper
    {
        #region JCVisualWrapperType

        /// <summary>
        /// Guards both cached types. Monitor locks are reentrant, so a getter that already holds
        /// this lock can call createWrapperTypes, which takes it again, without blocking.
        /// </summary>
        static object JCVisualWrapperTypeLock = new object();
        static Type JCVisualWrapperType = null;
        static Type JCGraphicContainerType = null;

        /// <summary>
        /// The null check and the load both run inside the lock, so concurrent first callers cannot
        /// each start a load. A load that throws leaves the field null, and the next read tries
        /// again.
        /// </summary>
        static Type JCVisualWrapper
        {
            get
            {
                lock (JCVisualWrapperTypeLock)
                {
                    if (JCVisualWrapperType == null)
                    {
                        createWrapperTypes();
                    }
                    return JCVisualWrapperType;
                }
            }
        }

        static Type JCGraphicContainer
        {
            get
            {
                lock (JCVisualWrapperTypeLock)
                {
                    if (JCGraphicContainerType == null)
                    {
                        createWrapperTypes();
                    }
                    return JCGraphicContainerType;
                }
            }
        }

        static void createWrapperTypes()
        {
            lock (JCVisualWrapperTypeLock)
            {
                // The path is built from this assembly's own Location, so C2JBridgeDesktop.dll
                // must sit in the same directory.
                AssemblyFactoryResolverHelper.Load(Path.Combine(Path.GetDirectoryName(typeof(IJCVisualWrapperHelper).Assembly.Location), "C2JBridgeDesktop.dll"));
                // throwOnError is true, so a type missing from the loaded assembly raises an
                // exception here instead of returning null.
                JCVisualWrapperType = Type.GetType("SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper.JCVisualWrapper, C2JBridgeDesktop", true);
                JCGraphicContainerType = Type.GetType("SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper.JCGraphicContainer, C2JBridgeDesktop", true);
            }
        }

        #endregion

        /// <summary>
        /// Unlike the getters, this runs createWrapperTypes unconditionally, so every call repeats
        /// the load call and both type lookups.
        /// </summary>
        public static void Load()
        {
            createWrapperTypes();
        }

        public static void DispatcherExceptionLock()
        {
            // The binder and target are null because the member is static, and the empty argument
            // array selects a parameterless method.
            JCVisualWrapper.InvokeMember("DispatcherExceptionLock",
                                                    BindingFlags.Static |
                                                    BindingFlags.Public |
                                                    BindingFlags.InvokeMethod,
                                                    null,
                                                    null,
                                                    new object[] { });
        }

        public static void DispatcherExceptionUnlock()
        {
            JCVisualWrapper.InvokeMember("DispatcherExceptionUnlock",
                                        BindingFlags.Static |
                                        BindingFlags.Public |
                                        BindingFlags.InvokeMethod,
                                        null,
                                        null,
                                        new object[] { });
        }

        public static object DispatcherInvoke(Type targetType, object targetObject, string methodName, params object[] param)
        {
            // param is packed as one array element, so the target method receives the caller's
            // arguments as a single object[] parameter rather than spread out.
            return JCVisualWrapper.InvokeMember("DispatcherInvoke",
                                                    BindingFlags.Static |
                                                    BindingFlags.Public |
                                                    BindingFlags.InvokeMethod,
                                                    null,
                                                    null,
                                                    new object[] { targetType, targetObject, methodName, param });
        }

        /// <summary>
        /// Forwards to DispatcherGet, which reads fieldName on the dispatcher thread.
        /// </summary>
        public static object DispatcherGet(Type targetType, object targetObject, string fieldName)
        {
            return JCVisualWrapper.InvokeMember("DispatcherGet",
                                            BindingFlags.Static |
                                            BindingFlags.Public |
                                            BindingFlags.InvokeMethod,
                                            null,
                                            null,
                                            new object[] { targetType, targetObject, fieldName });
        }

        /// <summary>
        /// Forwards to DispatcherSet, which writes value to fieldName on the dispatcher thread.
        /// </summary>
        public static void DispatcherSet(Type targetType, object targetObject, string fieldName, object value)
        {
            JCVisualWrapper.InvokeMember("DispatcherSet",
                                            BindingFlags.Static |
                                            BindingFlags.Public |
                                            BindingFlags.InvokeMethod,
                                            null,
                                            null,
                                            new object[] { targetType, targetObject, fieldName, value });
        }

        public static IJCGraphicContainer GetJCGraphicContainer(IJavaObject remoteContainer, bool isWPF)
        {
            // Calls the constructor taking (remoteContainer, isWPF). The as cast gives null if the
            // created object does not implement IJCGraphicContainer.
            return Activator.CreateInstance(JCGraphicContainer, new object[] { remoteContainer, isWPF }) as IJCGraphicContainer;
        }
    }

}
