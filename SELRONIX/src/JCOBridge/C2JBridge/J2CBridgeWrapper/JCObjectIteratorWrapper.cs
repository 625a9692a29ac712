/*
 * Registers six managed callbacks with a native bridge library so that Java iterator objects can
 * walk the enumerators of a .NET object through it. CallbackInitializer stores the delegates in
 * static fields and hands them to the library built for the process architecture. After that,
 * native code calls the handlers. Each handler looks up a J2CBridge by bridgeRef, attaches the JNI
 * env for the duration of the call, resolves the JCObject by objectRef and works on one of its
 * enumerators by iteratorRef. An iterator's life runs as createIterator, then repeated hasNext and
 * next, then release, all sharing the handle returned by the first call.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    /// <summary>
    /// Every member is static and there is no per-instance state, so one registration serves all
    /// bridges, which are told apart only by the bridgeRef argument of each call.
    /// </summary>
    internal class JCObjectIteratorWrapper : JCCommonWrapper
    {
        /// <summary>
        /// Signatures of the native callbacks: env and caller come first, then the bridge and
        /// object handles, then, in every delegate except createIterator, the iterator handle that
        /// the bridge issued.
        /// </summary>
        delegate long Java_org_selronix_jcobridge_JCObjectIterator_createIterator(IntPtr env, IntPtr caller, long bridgeRef, long objectRef);
        delegate bool Java_org_selronix_jcobridge_JCObjectIterator_hasNextNative(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef);
        delegate int Java_org_selronix_jcobridge_JCObjectIterator_hashCodeNative(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef);
        delegate IntPtr Java_org_selronix_jcobridge_JCObjectIterator_nextNative(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef);
        delegate void Java_org_selronix_jcobridge_JCObjectIterator_release(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef);
        delegate IntPtr Java_org_selronix_jcobridge_JCObjectIterator_toStringNative(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef);

        /// <summary>
        /// All four architecture libraries export this same name; only the DLL name differs between
        /// the imports below.
        /// </summary>
        const string J2CBridgeEntryPoint = "JCObjectIterator_initCallback";
        static IJVMWrapper JVMWrapper;
        static IJVMWrapperInternalCore JVMWrapperInternalCore;
        /// <summary>
        /// These static fields keep the delegates reachable for as long as the process runs. The
        /// native library holds only function pointers to them, which would dangle if the delegates
        /// were collected.
        /// </summary>
        static Java_org_selronix_jcobridge_JCObjectIterator_hashCodeNative p1;
        static Java_org_selronix_jcobridge_JCObjectIterator_toStringNative p2;
        static Java_org_selronix_jcobridge_JCObjectIterator_createIterator p3;
        static Java_org_selronix_jcobridge_JCObjectIterator_hasNextNative p4;
        static Java_org_selronix_jcobridge_JCObjectIterator_nextNative p5;
        static Java_org_selronix_jcobridge_JCObjectIterator_release p6;

        /// <summary>
        /// Delegate arguments are marshaled as function pointers bound by position, not by name, so
        /// this argument order (hashCode first, release last) must stay identical across all four
        /// imports and the calls in CallbackInitializer.
        /// </summary>
        [DllImport("J2CBridge_x86", EntryPoint = J2CBridgeEntryPoint)]
        static extern void J2CBridge_x86_initCallback(Java_org_selronix_jcobridge_JCObjectIterator_hashCodeNative p1, Java_org_selronix_jcobridge_JCObjectIterator_toStringNative p2, Java_org_selronix_jcobridge_JCObjectIterator_createIterator p3, Java_org_selronix_jcobridge_JCObjectIterator_hasNextNative p4, Java_org_selronix_jcobridge_JCObjectIterator_nextNative p5, Java_org_selronix_jcobridge_JCObjectIterator_release p6);

        [DllImport("J2CBridge_x64", EntryPoint = J2CBridgeEntryPoint)]
        static extern void J2CBridge_x64_initCallback(Java_org_selronix_jcobridge_JCObjectIterator_hashCodeNative p1, Java_org_selronix_jcobridge_JCObjectIterator_toStringNative p2, Java_org_selronix_jcobridge_JCObjectIterator_createIterator p3, Java_org_selronix_jcobridge_JCObjectIterator_hasNextNative p4, Java_org_selronix_jcobridge_JCObjectIterator_nextNative p5, Java_org_selronix_jcobridge_JCObjectIterator_release p6);

        [DllImport("J2CBridge_Arm", EntryPoint = J2CBridgeEntryPoint)]
        static extern void J2CBridge_Arm_initCallback(Java_org_selronix_jcobridge_JCObjectIterator_hashCodeNative p1, Java_org_selronix_jcobridge_JCObjectIterator_toStringNative p2, Java_org_selronix_jcobridge_JCObjectIterator_createIterator p3, Java_org_selronix_jcobridge_JCObjectIterator_hasNextNative p4, Java_org_selronix_jcobridge_JCObjectIterator_nextNative p5, Java_org_selronix_jcobridge_JCObjectIterator_release p6);

        [DllImport("J2CBridge_Arm64", EntryPoint = J2CBridgeEntryPoint)]
        static extern void J2CBridge_Arm64_initCallback(Java_org_selronix_jcobridge_JCObjectIterator_hashCodeNative p1, Java_org_selronix_jcobridge_JCObjectIterator_toStringNative p2, Java_org_selronix_jcobridge_JCObjectIterator_createIterator p3, Java_org_selronix_jcobridge_JCObjectIterator_hasNextNative p4, Java_org_selronix_jcobridge_JCObjectIterator_nextNative p5, Java_org_selronix_jcobridge_JCObjectIterator_release p6);

        /// <summary>
        /// Must run before Java uses any iterator, because until it returns the native side has no
        /// handlers to call. Calling it again replaces the stored delegates and registers them
        /// again.
        /// </summary>
        public static void CallbackInitializer(IJVMWrapper wrapper)
        {
            JVMWrapper = wrapper;
            // The as cast yields null rather than throwing when wrapper does not implement
            // IJVMWrapperInternalCore.
            JVMWrapperInternalCore = JVMWrapper as IJVMWrapperInternalCore;

            p1 = Java_org_selronix_jcobridge_JCObjectIterator_hashCodeNativeHandler;
            p2 = Java_org_selronix_jcobridge_JCObjectIterator_toStringNativeHandler;
            p3 = Java_org_selronix_jcobridge_JCObjectIterator_createIteratorHandler;
            p4 = Java_org_selronix_jcobridge_JCObjectIterator_hasNextNativeHandler;
            p5 = Java_org_selronix_jcobridge_JCObjectIterator_nextNativeHandler;
            p6 = Java_org_selronix_jcobridge_JCObjectIterator_releaseHandler;
            // Picks the library matching the running process; for example, a 64-bit x64 process
            // calls into J2CBridge_x64. Any other architecture throws before anything is
            // registered with native code.
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86:
                    J2CBridge_x86_initCallback(p1, p2, p3, p4, p5, p6);
                    break;
                case Architecture.X64:
                    J2CBridge_x64_initCallback(p1, p2, p3, p4, p5, p6);
                    break;
                case Architecture.Arm:
                    J2CBridge_Arm_initCallback(p1, p2, p3, p4, p5, p6);
                    break;
                case Architecture.Arm64:
                    J2CBridge_Arm64_initCallback(p1, p2, p3, p4, p5, p6);
                    break;
                default:
                    throw new InvalidOperationException($"Unable to find entry point for {RuntimeInformation.ProcessArchitecture}. Check installation or contact vendor.");
            }
        }

#pragma warning disable CS0169
#pragma warning disable CS0414
        /// <summary>
        /// Returns the hash of the enumerator found by iteratorRef, not the hash of the collection
        /// object itself.
        /// </summary>
        static int Java_org_selronix_jcobridge_JCObjectIterator_hashCodeNativeHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef)
        {
            // bridge is declared outside try so that finally can tell whether the lookup
            // succeeded; if it failed, no env was attached and none is reset.
            J2CBridge bridge = null; try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                // A JNI env pointer is valid only on the calling thread for this call, so it is
                // attached here and detached in finally, even when the body throws.
                bridge.SetJniEnv(env);
                JCObject thisObj = bridge.GetObject(objectRef);

                return thisObj.GetEnumerator(iteratorRef).GetHashCode();
            }
            catch (System.Exception ex)
            {
                // Failures are passed to ThrowException together with env instead of propagating,
                // because a managed exception must not unwind through the native caller's frames.
                // The default value returned below is what the caller receives in that case.
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }

            return default(int);
        }
        static IntPtr Java_org_selronix_jcobridge_JCObjectIterator_toStringNativeHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef)
        {
            J2CBridge bridge = null; try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                JCObject thisObj = bridge.GetObject(objectRef);

                var retVal = thisObj.GetEnumerator(iteratorRef).ToString();
                // The managed string is converted through the bridge into a native handle for the
                // Java side; on failure a zero pointer is returned instead.
                return J2CBridgeHelper.ToJNINative(bridge, retVal);
            }
            catch (System.Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }

            return default(IntPtr);
        }
        static long Java_org_selronix_jcobridge_JCObjectIterator_createIteratorHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef)
        {
            J2CBridge bridge = null; try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                JCObject thisObj = bridge.GetObject(objectRef);

                // Returns a long handle for a new enumerator, which the Java iterator passes back
                // as iteratorRef on each later call up to release.
                return thisObj.CreateEnumerator();
            }
            catch (System.Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }

            return default(long);
        }
        static bool Java_org_selronix_jcobridge_JCObjectIterator_hasNextNativeHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef)
        {
            J2CBridge bridge = null; try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                JCObject thisObj = bridge.GetObject(objectRef);

                // The result crosses back as the native return value. On failure false is
                // returned, which reads like an exhausted enumerator unless the reported exception
                // is checked.
                return thisObj.HasNext(iteratorRef);
            }
            catch (System.Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }

            return default(bool);
        }
        static IntPtr Java_org_selronix_jcobridge_JCObjectIterator_nextNativeHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef)
        {
            J2CBridge bridge = null; try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");
                bridge.SetJniEnv(env);
                JCObject thisObj = bridge.GetObject(objectRef);

                // The element is converted to a native handle through the bridge; on failure a
                // zero pointer is returned instead.
                var retVal = thisObj.Next(iteratorRef);
                return J2CBridgeHelper.ToJNINative(bridge, retVal);
            }
            catch (System.Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }

            return default(IntPtr);
        }
        /// <summary>
        /// Unlike the other handlers, this one returns quietly for an unknown bridgeRef, so a
        /// release that names no live bridge raises no error.
        /// </summary>
        static void Java_org_selronix_jcobridge_JCObjectIterator_releaseHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, long iteratorRef)
        {
            J2CBridge bridge = null; try
            {
                if ((bridge = J2CBridgeHelper.Get(bridgeRef)) == null) return;
                bridge.SetJniEnv(env);
                JCObject thisObj = bridge.GetObject(objectRef);

                // Hands the enumerator handle obtained from createIterator back to the JCObject.
                thisObj.ReleaseEnumerator(iteratorRef);
            }
            catch (System.Exception ex)
            {
                ThrowException(env, ex);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
        }
#pragma warning restore CS0414
#pragma warning restore CS0169
    }
}
