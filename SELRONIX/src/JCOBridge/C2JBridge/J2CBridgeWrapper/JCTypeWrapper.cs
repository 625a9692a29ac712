/*
 * Registers seven managed callbacks with the native J2CBridge library built for the running
 * process architecture, so that JCType native calls from the JVM run in .NET. Each handler looks
 * up the bridge instance from bridgeRef, binds the JNI environment to it, and acts on a type held
 * by the bridge. It then converts the result back to a JNI value. Errors go to ThrowException and
 * the handler returns a default value; whenever a bridge was found, the environment is reset in
 * finally. The handlers reach the native side only through CallbackInitializer.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Runtime.InteropServices;
using static SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper.JCCommonWrapper;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    internal class JCTypeWrapper : JCCommonWrapper
    {
        /// <summary>
        /// Every architecture's library exports the registration function under this one name; the
        /// DllImport library name picks which one is called.
        /// </summary>
        private const string J2CBridgeEntryPoint = @"JCType_initCallback";

        /// <summary>
        /// Both are stored by CallbackInitializer; the internal-core view is null when the wrapper
        /// does not implement that interface.
        /// </summary>
        static IJVMWrapper JVMWrapper;
        static IJVMWrapperInternalCore JVMWrapperInternalCore;

        /// <summary>
        /// These static fields keep the delegates reachable. The native library holds only function
        /// pointers to them, and a collected delegate would leave those pointers dangling.
        /// </summary>
        static Java_org_selronix_jcobridge_JCType_hashCodeNative p1;
        static Java_org_selronix_jcobridge_JCType_toStringNative p2;
        static Java_org_selronix_jcobridge_JCType_newObject p3;
        static Java_org_selronix_jcobridge_JCType_invoke p4;
        static Java_org_selronix_jcobridge_JCType_get p5;
        static Java_org_selronix_jcobridge_JCType_set p6;
        static Java_org_selronix_jcobridge_JCType_release p7;

        /// <summary>
        /// Only the import for the current architecture is ever called, so the other native
        /// libraries need not be present.
        /// </summary>
        [DllImport("J2CBridge_x86", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_x86_initCallback(Java_org_selronix_jcobridge_JCType_hashCodeNative p1, Java_org_selronix_jcobridge_JCType_toStringNative p2, Java_org_selronix_jcobridge_JCType_newObject p3, Java_org_selronix_jcobridge_JCType_invoke p4, Java_org_selronix_jcobridge_JCType_get p5, Java_org_selronix_jcobridge_JCType_set p6, Java_org_selronix_jcobridge_JCType_release p7);

        [DllImport("J2CBridge_x64", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_x64_initCallback(Java_org_selronix_jcobridge_JCType_hashCodeNative p1, Java_org_selronix_jcobridge_JCType_toStringNative p2, Java_org_selronix_jcobridge_JCType_newObject p3, Java_org_selronix_jcobridge_JCType_invoke p4, Java_org_selronix_jcobridge_JCType_get p5, Java_org_selronix_jcobridge_JCType_set p6, Java_org_selronix_jcobridge_JCType_release p7);

        [DllImport("J2CBridge_Arm", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_Arm_initCallback(Java_org_selronix_jcobridge_JCType_hashCodeNative p1, Java_org_selronix_jcobridge_JCType_toStringNative p2, Java_org_selronix_jcobridge_JCType_newObject p3, Java_org_selronix_jcobridge_JCType_invoke p4, Java_org_selronix_jcobridge_JCType_get p5, Java_org_selronix_jcobridge_JCType_set p6, Java_org_selronix_jcobridge_JCType_release p7);

        [DllImport("J2CBridge_Arm64", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_Arm64_initCallback(Java_org_selronix_jcobridge_JCType_hashCodeNative p1, Java_org_selronix_jcobridge_JCType_toStringNative p2, Java_org_selronix_jcobridge_JCType_newObject p3, Java_org_selronix_jcobridge_JCType_invoke p4, Java_org_selronix_jcobridge_JCType_get p5, Java_org_selronix_jcobridge_JCType_set p6, Java_org_selronix_jcobridge_JCType_release p7);

        /// <summary>
        /// The signatures follow JNI native methods. The JNI environment pointer and the calling
        /// object come first, then the bridge id and an object or type id as 64-bit values, then
        /// JNI references for names, parameters and values.
        /// </summary>
        private delegate int Java_org_selronix_jcobridge_JCType_hashCodeNative(IntPtr env, IntPtr caller, System.Int64 bridgeRef, System.Int64 objectRef);
        private delegate IntPtr Java_org_selronix_jcobridge_JCType_toStringNative(IntPtr env, IntPtr caller, System.Int64 bridgeRef, System.Int64 objectRef);
        private delegate IntPtr Java_org_selronix_jcobridge_JCType_newObject(IntPtr env, IntPtr caller, System.Int64 bridgeRef, System.Int64 typeRef, IntPtr jparams);
        private delegate IntPtr Java_org_selronix_jcobridge_JCType_invoke(IntPtr env, IntPtr caller, System.Int64 bridgeRef, System.Int64 typeRef, System.Boolean jonType, IntPtr jmethodName, IntPtr jparams);
        private delegate IntPtr Java_org_selronix_jcobridge_JCType_get(IntPtr env, IntPtr caller, System.Int64 bridgeRef, System.Int64 typeRef, System.Boolean jonField, System.Boolean jonType, IntPtr jfieldName);
        private delegate IntPtr Java_org_selronix_jcobridge_JCType_set(IntPtr env, IntPtr caller, System.Int64 bridgeRef, System.Int64 typeRef, System.Boolean jonField, System.Boolean jonType, IntPtr jfieldName, IntPtr jvalue);
        private delegate void Java_org_selronix_jcobridge_JCType_release(IntPtr env, IntPtr caller, System.Int64 bridgeRef, System.Int64 typeRef);

        /// <summary>
        /// Builds one delegate per handler and passes them in this fixed order, which must match
        /// the parameter order of the native registration function. A repeat call replaces the
        /// stored delegates and registers again. An unsupported architecture throws after the
        /// delegates are built.
        /// </summary>
        public static void CallbackInitializer(IJVMWrapper wrapper)
        {
            JVMWrapper = wrapper;
            JVMWrapperInternalCore = JVMWrapper as IJVMWrapperInternalCore;

            p1 = new Java_org_selronix_jcobridge_JCType_hashCodeNative(Java_org_selronix_jcobridge_JCType_hashCodeNativeHandler);
            p2 = new Java_org_selronix_jcobridge_JCType_toStringNative(Java_org_selronix_jcobridge_JCType_toStringNativeHandler);
            p3 = new Java_org_selronix_jcobridge_JCType_newObject(Java_org_selronix_jcobridge_JCType_newObjectHandler);
            p4 = new Java_org_selronix_jcobridge_JCType_invoke(Java_org_selronix_jcobridge_JCType_invokeHandler);
            p5 = new Java_org_selronix_jcobridge_JCType_get(Java_org_selronix_jcobridge_JCType_getHandler);
            p6 = new Java_org_selronix_jcobridge_JCType_set(Java_org_selronix_jcobridge_JCType_setHandler);
            p7 = new Java_org_selronix_jcobridge_JCType_release(Java_org_selronix_jcobridge_JCType_releaseHandler);

            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86:
                    J2CBridge_x86_initCallback(p1, p2, p3, p4, p5, p6, p7);
                    break;
                case Architecture.X64:
                    J2CBridge_x64_initCallback(p1, p2, p3, p4, p5, p6, p7);
                    break;
                case Architecture.Arm:
                    J2CBridge_Arm_initCallback(p1, p2, p3, p4, p5, p6, p7);
                    break;
                case Architecture.Arm64:
                    J2CBridge_Arm64_initCallback(p1, p2, p3, p4, p5, p6, p7);
                    break;
                default:
                    throw new InvalidOperationException($"Unable to find entry point for {RuntimeInformation.ProcessArchitecture}. Check installation or contact vendor.");
            }
        }

        /// <summary>
        /// Returns the hash of the referenced type's MyTypeRef; when anything throws, the error
        /// goes to ThrowException and 0 is returned.
        /// </summary>
        static private int Java_org_selronix_jcobridge_JCType_hashCodeNativeHandler(System.IntPtr env, System.IntPtr caller, Int64 bridgeRef, Int64 objectRef)
        {
            J2CBridge bridge = null;
            try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null)
                {
                    // Thrown inside the try, so an unknown bridge id reaches Java through
                    // ThrowException like any other error.
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                }

                // Binds this call's JNI environment to the bridge for the conversions below. The
                // finally block undoes this only when a bridge was found, since otherwise it was
                // never set.
                bridge.SetJniEnv(env);

                var typeFromReference = bridge.GetType(objectRef);

                return typeFromReference.MyTypeRef.GetHashCode();
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null)
                {
                    bridge.ResetJniEnv();
                }
            }
            return 0;
        }
        static private IntPtr Java_org_selronix_jcobridge_JCType_toStringNativeHandler(System.IntPtr env, System.IntPtr caller, Int64 bridgeRef, Int64 objectRef)
        {
            J2CBridge bridge = null;
            try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null)
                {
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                }

                bridge.SetJniEnv(env);

                var typeFromReference = bridge.GetType(objectRef);

                // The string form of MyTypeRef is converted into a JNI value; after an error,
                // IntPtr.Zero is returned.
                return J2CBridgeHelper.ToJNINative(bridge, typeFromReference.MyTypeRef.ToString());
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null)
                {
                    bridge.ResetJniEnv();
                }
            }

            return IntPtr.Zero;
        }
        static private IntPtr Java_org_selronix_jcobridge_JCType_newObjectHandler(System.IntPtr env, System.IntPtr caller, Int64 bridgeRef, Int64 typeRef, System.IntPtr jparams)
        {
            J2CBridge bridge = null;
            try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null)
                {
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                }

                bridge.SetJniEnv(env);

                // jparams is handed to the bridge unconverted, unlike the invoke handler, which
                // converts its parameters first.
                var res = bridge.NewObject(typeRef, jparams);

                return J2CBridgeHelper.ToJNINative(bridge, res);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null)
                {
                    bridge.ResetJniEnv();
                }
            }

            return IntPtr.Zero;
        }
        static private IntPtr Java_org_selronix_jcobridge_JCType_invokeHandler(System.IntPtr env, System.IntPtr caller, Int64 bridgeRef, Int64 typeRef, System.Boolean jonType, System.IntPtr jmethodName, System.IntPtr jparams)
        {
            J2CBridge bridge = null;
            try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null)
                {
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                }

                bridge.SetJniEnv(env);

                // The method name and parameter array are converted from JNI before the call;
                // jonType is passed straight through to Invoke.
                var methodName = J2CBridgeHelper.FromJNINativeString(bridge, jmethodName);
                var parameters = J2CBridgeHelper.FromJNINativeArray(bridge, jparams);
                var typeWrapper = bridge.GetType(typeRef);

                var res = typeWrapper.Invoke(jonType, methodName, parameters);

                return J2CBridgeHelper.ToJNINative(bridge, res);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null)
                {
                    bridge.ResetJniEnv();
                }
            }

            return IntPtr.Zero;

        }
        static private IntPtr Java_org_selronix_jcobridge_JCType_getHandler(System.IntPtr env, System.IntPtr caller, Int64 bridgeRef, Int64 typeRef, System.Boolean jonField, System.Boolean jonType, System.IntPtr jfieldName)
        {
            J2CBridge bridge = null;
            try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null)
                {
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                }

                bridge.SetJniEnv(env);

                var fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
                var typeWrapper = bridge.GetType(typeRef);

                // Both flags go unchanged to Get, which decides what is read; the result is then
                // converted back to a JNI value.
                var res = typeWrapper.Get(jonField, jonType, fieldName);

                return J2CBridgeHelper.ToJNINative(bridge, res);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null)
                {
                    bridge.ResetJniEnv();
                }
            }

            return IntPtr.Zero;

        }
        static private IntPtr Java_org_selronix_jcobridge_JCType_setHandler(System.IntPtr env, System.IntPtr caller, Int64 bridgeRef, Int64 typeRef, System.Boolean jonField, System.Boolean jonType, System.IntPtr jfieldName, System.IntPtr jvalue)
        {
            J2CBridge bridge = null;
            try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null)
                {
                    throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                }

                bridge.SetJniEnv(env);

                var fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
                var value = J2CBridgeHelper.FromJNINative(bridge, jvalue);
                var typeWrapper = bridge.GetType(typeRef);

                typeWrapper.Set(jonField, jonType, fieldName, value);

                // On success the caller's own jvalue reference is returned, not a converted copy
                // of the stored value; after an error, IntPtr.Zero is returned.
                return jvalue;
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null)
                {
                    bridge.ResetJniEnv();
                }
            }

            return IntPtr.Zero;
        }
        
        static private void Java_org_selronix_jcobridge_JCType_releaseHandler(System.IntPtr env, System.IntPtr caller, Int64 bridgeRef, Int64 typeRef)
        {
            J2CBridge bridge = null;
            try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null)
                {
                    // Unlike the other handlers, an unknown bridge id is not treated as an error
                    // here: the release is simply skipped and no environment is bound.
                    return;
                }

                bridge.SetJniEnv(env);

                bridge.ReleaseType(typeRef);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null)
                {
                    bridge.ResetJniEnv();
                }
            }
        }
    }
}
