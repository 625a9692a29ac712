/*
 * Registers managed static handlers with a native bridge library so that native code can call into
 * the CLR to create bridge instances, keep global objects by key, add search paths and assembly
 * references, resolve types and enums, create objects and release references. CallbackInitializer
 * stores the wrapper, wraps each handler in a delegate held in a static field, and passes all
 * fifteen delegates to whichever initCallback import matches the process architecture. Each
 * handler receives the JNI environment pointer first and runs its work inside try/catch. Any
 * exception goes to ThrowException together with that environment, and the handler then returns a
 * zero value. Handlers that take a bridge reference look the instance up, bind env to it for the
 * call and unbind it in finally, so string, array and object conversions run against the
 * environment of the current call.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    /// <summary>
    /// Holds only static members, so the registered callbacks and the wrapper references exist once
    /// per process rather than per instance.
    /// </summary>
    class JCOBridgeWrapper : JCCommonWrapper
    {
        /// <summary>
        /// The entry point in J2CBridge library
        /// </summary>
        const string J2CBridgeEntryPoint = "JCOBridge_initCallback";

        /// <summary>
        /// The <see cref="IJVMWrapper"/> instance
        /// </summary>
        static IJVMWrapper JVMWrapper;
        /// <summary>
        /// The <see cref="IJVMWrapperInternalCore"/> instance
        /// </summary>
        static IJVMWrapperInternalCore JVMWrapperInternalCore;

        /// <summary>
        /// The delegate names follow the JNI naming scheme for native methods, Java_ followed by
        /// package, class and method. The first two arguments are the JNIEnv pointer and the
        /// calling object or class. Each long corresponds to a 64-bit jlong. Each delegate's
        /// parameter list fixes the signature that the native side uses to call the matching
        /// handler.
        /// </summary>
        delegate void Java_org_selronix_jcobridge_JCOBridge_initializeNative(IntPtr env, IntPtr caller, IntPtr jlicencePath);
        delegate long Java_org_selronix_jcobridge_JCOBridge_createNew(IntPtr env, IntPtr caller, IntPtr jpath);
        delegate void Java_org_selronix_jcobridge_JCOBridge_registerJVMGlobal(IntPtr env, IntPtr caller, IntPtr jkey, IntPtr param);
        delegate void Java_org_selronix_jcobridge_JCOBridge_unregisterJVMGlobal(IntPtr env, IntPtr caller, IntPtr jkey);
        delegate IntPtr Java_org_selronix_jcobridge_JCOBridge_getJVMGlobal(IntPtr env, IntPtr caller, IntPtr jkey);
        delegate IntPtr Java_org_selronix_jcobridge_JCOBridge_getCLRGlobal(IntPtr env, IntPtr caller, IntPtr jkey);
        /// <summary>
        /// The reference is a single 64-bit value, with no bridge reference alongside it, unlike
        /// releaseObject below.
        /// </summary>
        delegate void Java_org_selronix_jcobridge_JCOBridge_release(IntPtr env, IntPtr caller, long reference);
        delegate void Java_org_selronix_jcobridge_JCOBridge_registerEventLog(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jlogger);
        delegate void Java_org_selronix_jcobridge_JCOBridge_addPath(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jPath);
        delegate IntPtr Java_org_selronix_jcobridge_JCOBridge_addReference(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jAssemblyName);
        delegate IntPtr Java_org_selronix_jcobridge_JCOBridge_getType(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jtypeName);
        delegate IntPtr Java_org_selronix_jcobridge_JCOBridge_getEnum(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jtypeName);
        /// <summary>
        /// The suffix after the double underscore is the JNI mangled argument list, used because
        /// newObject is overloaded: this one takes (long, String, Object[]), where _2 encodes ';'
        /// and _3 encodes '['. The next delegate takes (long, Object, Object[]).
        /// </summary>
        delegate IntPtr Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_String_2_3Ljava_lang_Object_2(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jobjectName, IntPtr jparams);
        delegate IntPtr Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jcType, IntPtr jparams);
        delegate void Java_org_selronix_jcobridge_JCOBridge_releaseObject(IntPtr env, IntPtr caller, long bridgeRef, long objRef);

        /// <summary>
        /// These static fields keep every delegate reachable after registration. A delegate
        /// marshalled to native code as a function pointer must stay alive as long as native code
        /// may call it, otherwise the garbage collector can collect it and a later callback would
        /// jump into freed memory.
        /// </summary>
        static Java_org_selronix_jcobridge_JCOBridge_initializeNative p1;
        static Java_org_selronix_jcobridge_JCOBridge_createNew p2;
        static Java_org_selronix_jcobridge_JCOBridge_registerJVMGlobal p3;
        static Java_org_selronix_jcobridge_JCOBridge_unregisterJVMGlobal p4;
        static Java_org_selronix_jcobridge_JCOBridge_getJVMGlobal p5;
        static Java_org_selronix_jcobridge_JCOBridge_getCLRGlobal p6;
        static Java_org_selronix_jcobridge_JCOBridge_release p7;
        static Java_org_selronix_jcobridge_JCOBridge_registerEventLog p8;
        static Java_org_selronix_jcobridge_JCOBridge_addPath p9;
        static Java_org_selronix_jcobridge_JCOBridge_addReference p10;
        static Java_org_selronix_jcobridge_JCOBridge_getType p11;
        static Java_org_selronix_jcobridge_JCOBridge_getEnum p12;
        static Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_String_2_3Ljava_lang_Object_2 p13;
        static Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2 p14;
        static Java_org_selronix_jcobridge_JCOBridge_releaseObject p15;

        /// <summary>
        /// All four imports bind the same exported entry point in differently named libraries, one
        /// per processor architecture. The runtime resolves a P/Invoke target on first call, so
        /// only the library whose import is actually invoked gets loaded.
        /// </summary>
        [DllImport("J2CBridge_x86", EntryPoint = J2CBridgeEntryPoint)]
        static extern void J2CBridge_x86_initCallback(Java_org_selronix_jcobridge_JCOBridge_initializeNative p1,
                                                        Java_org_selronix_jcobridge_JCOBridge_createNew p2,
                                                        Java_org_selronix_jcobridge_JCOBridge_registerJVMGlobal p3,
                                                        Java_org_selronix_jcobridge_JCOBridge_unregisterJVMGlobal p4,
                                                        Java_org_selronix_jcobridge_JCOBridge_getJVMGlobal p5,
                                                        Java_org_selronix_jcobridge_JCOBridge_getCLRGlobal p6,
                                                        Java_org_selronix_jcobridge_JCOBridge_release p7,
                                                        Java_org_selronix_jcobridge_JCOBridge_registerEventLog p8,
                                                        Java_org_selronix_jcobridge_JCOBridge_addPath p9,
                                                        Java_org_selronix_jcobridge_JCOBridge_addReference p10,
                                                        Java_org_selronix_jcobridge_JCOBridge_getType p11,
                                                        Java_org_selronix_jcobridge_JCOBridge_getEnum p12,
                                                        Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_String_2_3Ljava_lang_Object_2 p13,
                                                        Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2 p14,
                                                        Java_org_selronix_jcobridge_JCOBridge_releaseObject p15);
        /// <summary>
        /// 64-bit x86 variant. Its argument list and order are identical to the x86 import.
        /// </summary>
        [DllImport("J2CBridge_x64", EntryPoint = J2CBridgeEntryPoint)]
        static extern void J2CBridge_x64_initCallback(Java_org_selronix_jcobridge_JCOBridge_initializeNative p1,
                                                        Java_org_selronix_jcobridge_JCOBridge_createNew p2,
                                                        Java_org_selronix_jcobridge_JCOBridge_registerJVMGlobal p3,
                                                        Java_org_selronix_jcobridge_JCOBridge_unregisterJVMGlobal p4,
                                                        Java_org_selronix_jcobridge_JCOBridge_getJVMGlobal p5,
                                                        Java_org_selronix_jcobridge_JCOBridge_getCLRGlobal p6,
                                                        Java_org_selronix_jcobridge_JCOBridge_release p7,
                                                        Java_org_selronix_jcobridge_JCOBridge_registerEventLog p8,
                                                        Java_org_selronix_jcobridge_JCOBridge_addPath p9,
                                                        Java_org_selronix_jcobridge_JCOBridge_addReference p10,
                                                        Java_org_selronix_jcobridge_JCOBridge_getType p11,
                                                        Java_org_selronix_jcobridge_JCOBridge_getEnum p12,
                                                        Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_String_2_3Ljava_lang_Object_2 p13,
                                                        Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2 p14,
                                                        Java_org_selronix_jcobridge_JCOBridge_releaseObject p15);
        /// <summary>
        /// 32-bit ARM variant with the same fifteen callbacks in the same order.
        /// </summary>
        [DllImport("J2CBridge_Arm", EntryPoint = J2CBridgeEntryPoint)]
        static extern void J2CBridge_Arm_initCallback(Java_org_selronix_jcobridge_JCOBridge_initializeNative p1,
                                                        Java_org_selronix_jcobridge_JCOBridge_createNew p2,
                                                        Java_org_selronix_jcobridge_JCOBridge_registerJVMGlobal p3,
                                                        Java_org_selronix_jcobridge_JCOBridge_unregisterJVMGlobal p4,
                                                        Java_org_selronix_jcobridge_JCOBridge_getJVMGlobal p5,
                                                        Java_org_selronix_jcobridge_JCOBridge_getCLRGlobal p6,
                                                        Java_org_selronix_jcobridge_JCOBridge_release p7,
                                                        Java_org_selronix_jcobridge_JCOBridge_registerEventLog p8,
                                                        Java_org_selronix_jcobridge_JCOBridge_addPath p9,
                                                        Java_org_selronix_jcobridge_JCOBridge_addReference p10,
                                                        Java_org_selronix_jcobridge_JCOBridge_getType p11,
                                                        Java_org_selronix_jcobridge_JCOBridge_getEnum p12,
                                                        Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_String_2_3Ljava_lang_Object_2 p13,
                                                        Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2 p14,
                                                        Java_org_selronix_jcobridge_JCOBridge_releaseObject p15);

        /// <summary>
        /// 64-bit ARM variant with the same fifteen callbacks in the same order.
        /// </summary>
        [DllImport("J2CBridge_Arm64", EntryPoint = J2CBridgeEntryPoint)]
        static extern void J2CBridge_Arm64_initCallback(Java_org_selronix_jcobridge_JCOBridge_initializeNative p1,
                                                        Java_org_selronix_jcobridge_JCOBridge_createNew p2,
                                                        Java_org_selronix_jcobridge_JCOBridge_registerJVMGlobal p3,
                                                        Java_org_selronix_jcobridge_JCOBridge_unregisterJVMGlobal p4,
                                                        Java_org_selronix_jcobridge_JCOBridge_getJVMGlobal p5,
                                                        Java_org_selronix_jcobridge_JCOBridge_getCLRGlobal p6,
                                                        Java_org_selronix_jcobridge_JCOBridge_release p7,
                                                        Java_org_selronix_jcobridge_JCOBridge_registerEventLog p8,
                                                        Java_org_selronix_jcobridge_JCOBridge_addPath p9,
                                                        Java_org_selronix_jcobridge_JCOBridge_addReference p10,
                                                        Java_org_selronix_jcobridge_JCOBridge_getType p11,
                                                        Java_org_selronix_jcobridge_JCOBridge_getEnum p12,
                                                        Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_String_2_3Ljava_lang_Object_2 p13,
                                                        Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2 p14,
                                                        Java_org_selronix_jcobridge_JCOBridge_releaseObject p15);

        /// <summary>
        /// Initialize the native library with callbacks
        /// </summary>
        /// <param name="wrapper">The <see cref="IJVMWrapper"/> which load this <see cref="JCOBridgeWrapper"/></param>
        public static void CallbackInitializer(IJVMWrapper wrapper)
        {
            // The wrapper is stored before any delegate is handed to native code, so it is already
            // set when the first callback can arrive.
            JVMWrapper = wrapper;
            // The "as" cast yields null when the wrapper does not implement
            // IJVMWrapperInternalCore. No exception is raised in that case.
            JVMWrapperInternalCore = JVMWrapper as IJVMWrapperInternalCore;

            // A new delegate is created for every handler on each call. Calling this method again
            // replaces the stored delegates, and the previous ones stop being referenced from
            // these fields.
            p1 = new Java_org_selronix_jcobridge_JCOBridge_initializeNative(Java_org_selronix_jcobridge_JCOBridge_initializeNativeHandler);
            p2 = new Java_org_selronix_jcobridge_JCOBridge_createNew(Java_org_selronix_jcobridge_JCOBridge_createNewHandler);
            p3 = new Java_org_selronix_jcobridge_JCOBridge_registerJVMGlobal(Java_org_selronix_jcobridge_JCOBridge_registerJVMGlobalHandler);
            p4 = new Java_org_selronix_jcobridge_JCOBridge_unregisterJVMGlobal(Java_org_selronix_jcobridge_JCOBridge_unregisterJVMGlobalHandler);
            p5 = new Java_org_selronix_jcobridge_JCOBridge_getJVMGlobal(Java_org_selronix_jcobridge_JCOBridge_getJVMGlobalHandler);
            p6 = new Java_org_selronix_jcobridge_JCOBridge_getCLRGlobal(Java_org_selronix_jcobridge_JCOBridge_getCLRGlobalHandler);
            p7 = new Java_org_selronix_jcobridge_JCOBridge_release(Java_org_selronix_jcobridge_JCOBridge_releaseHandler);
            p8 = new Java_org_selronix_jcobridge_JCOBridge_registerEventLog(Java_org_selronix_jcobridge_JCOBridge_registerEventLogHandler);
            p9 = new Java_org_selronix_jcobridge_JCOBridge_addPath(Java_org_selronix_jcobridge_JCOBridge_addPathHandler);
            p10 = new Java_org_selronix_jcobridge_JCOBridge_addReference(Java_org_selronix_jcobridge_JCOBridge_addReferenceHandler);
            p11 = new Java_org_selronix_jcobridge_JCOBridge_getType(Java_org_selronix_jcobridge_JCOBridge_getTypeHandler);
            p12 = new Java_org_selronix_jcobridge_JCOBridge_getEnum(Java_org_selronix_jcobridge_JCOBridge_getEnumHandler);
            p13 = new Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_String_2_3Ljava_lang_Object_2(Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_String_2_3Ljava_lang_Object_2Handler);
            p14 = new Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2(Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2Handler);
            p15 = new Java_org_selronix_jcobridge_JCOBridge_releaseObject(Java_org_selronix_jcobridge_JCOBridge_releaseObjectHandler);

            // The choice depends on the architecture of the running process, not of the machine.
            // For example, a 32-bit process on a 64-bit Windows host reports X86 and therefore
            // calls J2CBridge_x86_initCallback.
            switch(RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86:
                    // Arguments are passed in p1 to p15 order, matching the parameter order
                    // declared by each import.
                    J2CBridge_x86_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14, p15);
                    break;
                case Architecture.X64:
                    J2CBridge_x64_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14, p15);
                    break;
                case Architecture.Arm:
                    J2CBridge_Arm_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14, p15);
                    break;
                case Architecture.Arm64:
                    J2CBridge_Arm64_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14, p15);
                    break;
                default:
                    // Any other architecture value, such as one added by a newer runtime, reaches
                    // this branch. In that case no library is called and no callback is
                    // registered.
                    throw new InvalidOperationException($"Unable to find entry point for {RuntimeInformation.ProcessArchitecture}. Check installation or contact vendor.");
            }
        }

        #region implementation of J2CBridge native methods
        /// <summary>
        /// Native entry for initialization. It receives the JNI environment, the caller and a JNI
        /// string handle, and passes all three to J2CBridgeHelper.Initialize.
        /// </summary>
        static void Java_org_selronix_jcobridge_JCOBridge_initializeNativeHandler(IntPtr env, IntPtr caller, IntPtr jlicencePath)
        {
            try
            {
                // The assembly resolution helper is set up first, so it is already in place while
                // Initialize runs.
                AssemblyFactoryResolverHelper.InitResolve(true);
                J2CBridgeHelper.Initialize(env, caller, jlicencePath);
            }
            catch (Exception e)
            {
                // All managed exceptions derive from Exception, so none raised in the try block
                // propagates back into the native caller. Each is handed to ThrowException
                // together with the current env instead.
                ThrowException(env, e);
            }
        }

        /// <summary>
        /// Returns a long produced by J2CBridgeHelper.CreateNew, which receives only the caller
        /// pointer.
        /// </summary>
        static long Java_org_selronix_jcobridge_JCOBridge_createNewHandler(IntPtr env, IntPtr caller, IntPtr jpath)
        {
            try
            {
                return J2CBridgeHelper.CreateNew(caller);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            // Reached only after ThrowException returns for a failed creation. In that case the
            // native caller receives 0.
            return 0;
        }

        /// <summary>
        /// Works on the shared Global bridge rather than a referenced instance, so it never calls
        /// SetJniEnv or ResetJniEnv.
        /// </summary>
        private static void Java_org_selronix_jcobridge_JCOBridge_registerJVMGlobalHandler(IntPtr env, IntPtr caller, IntPtr jkey, IntPtr param)
        {
            try
            {
                // The JNI string handle is converted through the Global bridge before it is used
                // as the registration key.
                string key = J2CBridgeHelper.FromJNINativeString(J2CBridgeHelper.Global, jkey);
                // The object handle is converted through the Global bridge's Wrapper, passing true
                // as the second argument.
                var obj = J2CBridgeHelper.Global.Wrapper.GetObject(param, true);
                // When the converted object does not implement IJavaObject, the "as" cast passes
                // null to RegisterJVMObject under the given key.
                J2CBridgeHelper.Global.RegisterJVMObject(key, obj as IJavaObject);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
        }

        /// <summary>
        /// Removes a key from the Global bridge. Like registration, it converts the key through
        /// Global and binds no environment.
        /// </summary>
        private static void Java_org_selronix_jcobridge_JCOBridge_unregisterJVMGlobalHandler(IntPtr env, IntPtr caller, IntPtr jkey)
        {
            try
            {
                string key = J2CBridgeHelper.FromJNINativeString(J2CBridgeHelper.Global, jkey);
                J2CBridgeHelper.Global.UnregisterJVMObject(key);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
        }

        /// <summary>
        /// Looks up a Java-side object stored under the key and returns its Pointer field straight
        /// to native code, with no further conversion.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCOBridge_getJVMGlobalHandler(IntPtr env, IntPtr caller, IntPtr jkey)
        {
            try
            {
                string key = J2CBridgeHelper.FromJNINativeString(J2CBridgeHelper.Global, jkey);
                var obj = J2CBridgeHelper.Global.GetJVMObject(key);
                // If GetJVMObject returns null, dereferencing Pointer throws a
                // NullReferenceException. The catch below handles it, and IntPtr.Zero is returned.
                return obj.Pointer;
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Counterpart of getJVMGlobal for CLR-side objects. Here the stored object must be
        /// converted back into a JNI handle before it is returned.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCOBridge_getCLRGlobalHandler(IntPtr env, IntPtr caller, IntPtr jkey)
        {
            try
            {
                string key = J2CBridgeHelper.FromJNINativeString(J2CBridgeHelper.Global, jkey);
                var obj = J2CBridgeHelper.Global.GetCLRObject(key);
                // Conversion uses the Global bridge, the same one that stores the object.
                return J2CBridgeHelper.ToJNINative(J2CBridgeHelper.Global, obj);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            // Zero is the result whenever key conversion, lookup or conversion back to JNI throws.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Release by a single reference number. No bridge lookup takes place here, so no
        /// environment is bound during the call.
        /// </summary>
        static void Java_org_selronix_jcobridge_JCOBridge_releaseHandler(IntPtr env, IntPtr caller, long reference)
        {
            try
            {
                J2CBridgeHelper.Release(reference);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
        }

        /// <summary>
        /// This is the first of the handlers that work on one bridge instance. Each follows the
        /// same steps: look up bridgeRef, fail if it is unknown, bind env, do the work, then unbind
        /// env in finally.
        /// </summary>
        static void Java_org_selronix_jcobridge_JCOBridge_registerEventLogHandler(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jlogger)
        {
            J2CBridge bridge = null;
            try
            {
                // Get returns null for a reference it does not know. The explicit throw turns that
                // case into a message naming the reference number, and the catch block then passes
                // it on through ThrowException.
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                // Binding happens only after the null check. That way the finally block resets the
                // environment only on a bridge that was actually bound.
                bridge.SetJniEnv(env);

                // The logger handle is passed through unconverted while the environment is bound.
                bridge.RegisterLogger(jlogger);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                // This runs on success and on failure alike, so the bridge never keeps the env of
                // a call that has ended. When lookup failed, bridge is still null and nothing is
                // reset.
                if (bridge != null)
                    bridge.ResetJniEnv();
            }
        }

        /// <summary>
        /// Adds a search path to one bridge instance. The path string is decoded with that bridge
        /// after its environment is bound.
        /// </summary>
        static void Java_org_selronix_jcobridge_JCOBridge_addPathHandler(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jPath)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                // Conversion uses the bridge, not Global, so it must come after SetJniEnv.
                string path = J2CBridgeHelper.FromJNINativeString(bridge, jPath);
                bridge.AddPath(path);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null)
                    bridge.ResetJniEnv();
            }
        }

        /// <summary>
        /// Adds an assembly reference to the bridge and returns the loaded result, converted to a
        /// JNI handle, to native code.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCOBridge_addReferenceHandler(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jAssemblyName)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                string assemblyName = J2CBridgeHelper.FromJNINativeString(bridge, jAssemblyName);
                var assembly = bridge.AddReference(assemblyName);
                // The return value is computed before the finally block runs, so conversion still
                // happens while the environment is bound. ResetJniEnv follows afterwards.
                return J2CBridgeHelper.ToJNINative(bridge, assembly);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null)
                    bridge.ResetJniEnv();
            }
            // Reached only when the try block threw, because every successful path returns inside
            // the try.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Resolves a type by name on the bridge and returns the JCType produced by J2CGetType,
        /// converted to a JNI handle.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCOBridge_getTypeHandler(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jtypeName)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                string typeName = J2CBridgeHelper.FromJNINativeString(bridge, jtypeName);
                var type = bridge.J2CGetType(typeName);
                return J2CBridgeHelper.ToJNINative(bridge, type);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null)
                    bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Resolves the named type like getType but returns the converted MyTypeRef of the result
        /// rather than the JCType itself. The JCType is then released again before the handler
        /// returns.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCOBridge_getEnumHandler(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jtypeName)
        {
            J2CBridge bridge = null;
            // Declared outside the try block so that the finally block can see whether resolution
            // succeeded.
            JCType type = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                string typeName = J2CBridgeHelper.FromJNINativeString(bridge, jtypeName);
                type = bridge.J2CGetType(typeName);
                // The returned handle comes from MyTypeRef, not the JCType object. That lets the
                // JCType be released in finally once the return value exists.
                return J2CBridgeHelper.ToJNINative(bridge, type.MyTypeRef);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null)
                {
                    // ReleaseType runs before ResetJniEnv, so the release still sees the bound
                    // environment. When J2CGetType threw, type is still null and nothing is
                    // released.
                    if (type != null)
                        bridge.ReleaseType(type.MyRef);
                    bridge.ResetJniEnv();
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Creates an object from a type name and a Java Object array of constructor arguments,
        /// then returns the new object as a JNI handle.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_String_2_3Ljava_lang_Object_2Handler(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jobjectName, IntPtr jparams)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                string objectName = J2CBridgeHelper.FromJNINativeString(bridge, jobjectName);
                // The argument array is converted after the name, both through the same bridge.
                // NewObject then picks its target from the name together with the converted
                // values.
                var paramsConverted = J2CBridgeHelper.FromJNINativeArray(bridge, jparams);
                var obj = bridge.NewObject(objectName, paramsConverted);
                return J2CBridgeHelper.ToJNINative(bridge, obj);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null)
                    bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Overload that takes a type handle instead of a name. The handle is converted back to a
        /// managed object and must be a System.Type.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCOBridge_newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2Handler(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jcType, IntPtr jparams)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                // The explicit cast throws InvalidCastException when the converted value is not a
                // Type, and the catch block handles it. A null value passes the cast unchanged.
                Type objectType = (Type)J2CBridgeHelper.FromJNINative(bridge, jcType);
                var paramsConverted = J2CBridgeHelper.FromJNINativeArray(bridge, jparams);
                var obj = bridge.NewObject(objectType, paramsConverted);
                return J2CBridgeHelper.ToJNINative(bridge, obj);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null)
                    bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Releases one object held by one bridge, addressed by two long references. The
        /// environment is bound for the duration of the ReleaseObject call.
        /// </summary>
        static void Java_org_selronix_jcobridge_JCOBridge_releaseObjectHandler(IntPtr env, IntPtr caller, long bridgeRef, long objRef)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                // objRef is passed through as a number. Whether it belongs to this bridge is left
                // to ReleaseObject.
                bridge.ReleaseObject(objRef);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null)
                    bridge.ResetJniEnv();
            }
        }

        #endregion
    }
}
