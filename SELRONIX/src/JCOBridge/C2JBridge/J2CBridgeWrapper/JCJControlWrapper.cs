/*
 * Connects calls from Java control objects to .NET visual wrappers by registering fourteen managed
 * handlers with the native bridge library built for the current process architecture.
 * CallbackInitializer wraps each handler in a delegate kept in a static field and passes all
 * fourteen, in a fixed order, to that library's initCallback export. A handler resolves a
 * J2CBridge from bridgeRef, gives it the JNI environment, converts JNI arguments to managed
 * values, does its work, converts any result back, and resets the environment in a finally block.
 * Control handlers hold the wrapper's own Lock/Unlock, while dispatcher handlers take a shared
 * dispatcher lock and act on an instance or, with a null instance, on a type.
 */
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    /// <summary>
    /// Every member is static, so one set of callbacks serves all controls. Inside each handler's
    /// try block, an exception is passed with env to ThrowException, inherited from
    /// JCCommonWrapper, and the handler then returns a default value instead of letting the
    /// exception reach native code.
    /// </summary>
    internal class JCJControlWrapper : JCCommonWrapper
    {
        /// <summary>
        /// Shared by all four DllImport declarations below. Each architecture-specific library
        /// exports its registration function under this single name, and the managed methods get
        /// distinct names so that all four can be declared in one class.
        /// </summary>
        private const string J2CBridgeEntryPoint = "JCJControl_initCallback";

        /// <summary>
        /// Set by CallbackInitializer from its argument, and replaced if that method runs again.
        /// </summary>
        private static JVMInterop.IJVMWrapper JVMWrapper;
        /// <summary>
        /// Obtained with an as cast, so it is null rather than an exception when the supplied
        /// wrapper does not implement IJVMWrapperInternalCore.
        /// </summary>
        private static JVMInterop.IJVMWrapperInternalCore JVMWrapperInternalCore;

        /// <summary>
        /// The delegates handed to native code are stored in static fields so they stay reachable.
        /// A delegate marshalled as a function pointer may be collected once nothing managed refers
        /// to it, and a native call through that pointer afterwards would fail. The numbering p1 to
        /// p14 follows the parameter order of initCallback.
        /// </summary>
        private static Java_org_selronix_jcobridge_JCJControl_allocateRemote p1;
        private static Java_org_selronix_jcobridge_JCJControl_release p2;
        private static Java_org_selronix_jcobridge_JCJControl_invoke p3;
        private static Java_org_selronix_jcobridge_JCJControl_get p4;
        private static Java_org_selronix_jcobridge_JCJControl_set p5;
        private static Java_org_selronix_jcobridge_JCJControl_executePaint p6;
        private static Java_org_selronix_jcobridge_JCJControl_getReferenceObject p7;
        private static Java_org_selronix_jcobridge_JCJControl_getIsWPF p8;
        private static Java_org_selronix_jcobridge_JCJControl_dispatcherinvokeobject p9;
        private static Java_org_selronix_jcobridge_JCJControl_dispatchergetobject p10;
        private static Java_org_selronix_jcobridge_JCJControl_dispatchersetobject p11;
        private static Java_org_selronix_jcobridge_JCJControl_dispatcherinvoketype p12;
        private static Java_org_selronix_jcobridge_JCJControl_dispatchergettype p13;
        private static Java_org_selronix_jcobridge_JCJControl_dispatchersettype p14;

        #region Java Callbacks definition
        /// <summary>
        /// Each delegate mirrors one native callback slot. env is passed unchanged to SetJniEnv and
        /// ThrowException, bridgeRef is the number J2CBridgeHelper.Get resolves to a bridge, and
        /// objectRef or windowRef is the number the bridge resolves to a stored object or type.
        /// IntPtr results are JNI references built by J2CBridgeHelper.ToJNINative, with IntPtr.Zero
        /// returned after a failure.
        /// </summary>
        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_get(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName);

        private delegate bool Java_org_selronix_jcobridge_JCJControl_getIsWPF(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef);

        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_getReferenceObject(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef);

        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_invoke(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jmethodName, IntPtr jparams);

        /// <summary>
        /// Returns the MyRef of the newly created visual object, the number the other handlers
        /// later resolve through GetObject; 0 comes back when creation fails.
        /// </summary>
        private delegate long Java_org_selronix_jcobridge_JCJControl_allocateRemote(IntPtr env, IntPtr caller, Int64 bridgeRef, IntPtr jtypeName);

        private delegate void Java_org_selronix_jcobridge_JCJControl_release(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef);

        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_set(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName, IntPtr jvalue);

        /// <summary>
        /// jx and jy arrive as doubles but are truncated to int before they reach
        /// PositionAndResize, while jwidth and jheight are already int.
        /// </summary>
        private delegate void Java_org_selronix_jcobridge_JCJControl_executePaint(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef, bool isShowing, IntPtr toplevelAncestor, double jx, double jy, int jwidth, int jheight);

        /// <summary>
        /// The six dispatcher delegates form pairs: the object variants act on a stored instance,
        /// and the type variants act on a stored type with no instance.
        /// </summary>
        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_dispatcherinvokeobject(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jmethodName, IntPtr jparams);

        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_dispatchergetobject(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName);

        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_dispatchersetobject(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName, IntPtr jvalue);

        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_dispatcherinvoketype(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jmethodName, IntPtr jparams);

        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_dispatchergettype(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName);

        private delegate IntPtr Java_org_selronix_jcobridge_JCJControl_dispatchersettype(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName, IntPtr jvalue);
        #endregion

        #region PInvoke methods
        /// <summary>
        /// DllImport loads a library only when its method is first called, so only the library
        /// matching the process architecture needs to be present; the switch in CallbackInitializer
        /// makes sure the other three are never called.
        /// </summary>
        [DllImport("J2CBridge_x86", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_x86_initCallback(
            Java_org_selronix_jcobridge_JCJControl_allocateRemote p1,
            Java_org_selronix_jcobridge_JCJControl_release p2,
            Java_org_selronix_jcobridge_JCJControl_invoke p3,
            Java_org_selronix_jcobridge_JCJControl_get p4,
            Java_org_selronix_jcobridge_JCJControl_set p5,
            Java_org_selronix_jcobridge_JCJControl_executePaint p6,
            Java_org_selronix_jcobridge_JCJControl_getReferenceObject p7,
            Java_org_selronix_jcobridge_JCJControl_getIsWPF p8,
            Java_org_selronix_jcobridge_JCJControl_dispatcherinvokeobject p9,
            Java_org_selronix_jcobridge_JCJControl_dispatchergetobject p10,
            Java_org_selronix_jcobridge_JCJControl_dispatchersetobject p11,
            Java_org_selronix_jcobridge_JCJControl_dispatcherinvoketype p12,
            Java_org_selronix_jcobridge_JCJControl_dispatchergettype p13,
            Java_org_selronix_jcobridge_JCJControl_dispatchersettype p14);

        [DllImport("J2CBridge_x64", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_x64_initCallback(
            Java_org_selronix_jcobridge_JCJControl_allocateRemote p1,
            Java_org_selronix_jcobridge_JCJControl_release p2,
            Java_org_selronix_jcobridge_JCJControl_invoke p3,
            Java_org_selronix_jcobridge_JCJControl_get p4,
            Java_org_selronix_jcobridge_JCJControl_set p5,
            Java_org_selronix_jcobridge_JCJControl_executePaint p6,
            Java_org_selronix_jcobridge_JCJControl_getReferenceObject p7,
            Java_org_selronix_jcobridge_JCJControl_getIsWPF p8,
            Java_org_selronix_jcobridge_JCJControl_dispatcherinvokeobject p9,
            Java_org_selronix_jcobridge_JCJControl_dispatchergetobject p10,
            Java_org_selronix_jcobridge_JCJControl_dispatchersetobject p11,
            Java_org_selronix_jcobridge_JCJControl_dispatcherinvoketype p12,
            Java_org_selronix_jcobridge_JCJControl_dispatchergettype p13,
            Java_org_selronix_jcobridge_JCJControl_dispatchersettype p14);

        [DllImport("J2CBridge_Arm", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_Arm_initCallback(
            Java_org_selronix_jcobridge_JCJControl_allocateRemote p1,
            Java_org_selronix_jcobridge_JCJControl_release p2,
            Java_org_selronix_jcobridge_JCJControl_invoke p3,
            Java_org_selronix_jcobridge_JCJControl_get p4,
            Java_org_selronix_jcobridge_JCJControl_set p5,
            Java_org_selronix_jcobridge_JCJControl_executePaint p6,
            Java_org_selronix_jcobridge_JCJControl_getReferenceObject p7,
            Java_org_selronix_jcobridge_JCJControl_getIsWPF p8,
            Java_org_selronix_jcobridge_JCJControl_dispatcherinvokeobject p9,
            Java_org_selronix_jcobridge_JCJControl_dispatchergetobject p10,
            Java_org_selronix_jcobridge_JCJControl_dispatchersetobject p11,
            Java_org_selronix_jcobridge_JCJControl_dispatcherinvoketype p12,
            Java_org_selronix_jcobridge_JCJControl_dispatchergettype p13,
            Java_org_selronix_jcobridge_JCJControl_dispatchersettype p14);

        [DllImport("J2CBridge_Arm64", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_Arm64_initCallback(
            Java_org_selronix_jcobridge_JCJControl_allocateRemote p1,
            Java_org_selronix_jcobridge_JCJControl_release p2,
            Java_org_selronix_jcobridge_JCJControl_invoke p3,
            Java_org_selronix_jcobridge_JCJControl_get p4,
            Java_org_selronix_jcobridge_JCJControl_set p5,
            Java_org_selronix_jcobridge_JCJControl_executePaint p6,
            Java_org_selronix_jcobridge_JCJControl_getReferenceObject p7,
            Java_org_selronix_jcobridge_JCJControl_getIsWPF p8,
            Java_org_selronix_jcobridge_JCJControl_dispatcherinvokeobject p9,
            Java_org_selronix_jcobridge_JCJControl_dispatchergetobject p10,
            Java_org_selronix_jcobridge_JCJControl_dispatchersetobject p11,
            Java_org_selronix_jcobridge_JCJControl_dispatcherinvoketype p12,
            Java_org_selronix_jcobridge_JCJControl_dispatchergettype p13,
            Java_org_selronix_jcobridge_JCJControl_dispatchersettype p14);
        #endregion

        /// <summary>
        /// Handlers become reachable from the native library only through the registration call at
        /// the end of this method. The delegates are created and stored first, then all are passed
        /// in one native call. Calling the method again replaces the stored wrapper and delegates
        /// and registers the new pointers.
        /// </summary>
        public static void CallbackInitializer(JVMInterop.IJVMWrapper wrapper)
        {
            JVMWrapper = wrapper;
            JVMWrapperInternalCore = JVMWrapper as JVMInterop.IJVMWrapperInternalCore;

            #region Set up delegates pointers
            // Each delegate wraps the handler of the same name. The argument order in the native
            // call must match the slot order of initCallback, because the native side tells the
            // callbacks apart only by their position.
            p1 = new Java_org_selronix_jcobridge_JCJControl_allocateRemote(Java_org_selronix_jcobridge_JCJControl_allocateRemoteHandler);
            p2 = new Java_org_selronix_jcobridge_JCJControl_release(Java_org_selronix_jcobridge_JCJControl_releaseHandler);
            p3 = new Java_org_selronix_jcobridge_JCJControl_invoke(Java_org_selronix_jcobridge_JCJControl_invokeHandler);
            p4 = new Java_org_selronix_jcobridge_JCJControl_get(Java_org_selronix_jcobridge_JCJControl_getHandler);
            p5 = new Java_org_selronix_jcobridge_JCJControl_set(Java_org_selronix_jcobridge_JCJControl_setHandler);
            p6 = new Java_org_selronix_jcobridge_JCJControl_executePaint(Java_org_selronix_jcobridge_JCJControl_executePaintHandler);
            p7 = new Java_org_selronix_jcobridge_JCJControl_getReferenceObject(Java_org_selronix_jcobridge_JCJControl_getReferenceObjectHandler);
            p8 = new Java_org_selronix_jcobridge_JCJControl_getIsWPF(Java_org_selronix_jcobridge_JCJControl_getIsWPFHandler);
            p9 = new Java_org_selronix_jcobridge_JCJControl_dispatcherinvokeobject(Java_org_selronix_jcobridge_JCJControl_dispatcherinvokeobjectHandler);
            p10 = new Java_org_selronix_jcobridge_JCJControl_dispatchergetobject(Java_org_selronix_jcobridge_JCJControl_dispatchergetobjectHandler);
            p11 = new Java_org_selronix_jcobridge_JCJControl_dispatchersetobject(Java_org_selronix_jcobridge_JCJControl_dispatchersetobjectHandler);
            p12 = new Java_org_selronix_jcobridge_JCJControl_dispatcherinvoketype(Java_org_selronix_jcobridge_JCJControl_dispatcherinvoketypeHandler);
            p13 = new Java_org_selronix_jcobridge_JCJControl_dispatchergettype(Java_org_selronix_jcobridge_JCJControl_dispatchergettypeHandler);
            p14 = new Java_org_selronix_jcobridge_JCJControl_dispatchersettype(Java_org_selronix_jcobridge_JCJControl_dispatchersettypeHandler);
            #endregion

            #region Call C Library function PInvoke
            // ProcessArchitecture describes the running process, not the machine: a 32-bit process
            // on a 64-bit Windows system reports X86 and registers through J2CBridge_x86.
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86:
                    J2CBridge_x86_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14);
                    break;
                case Architecture.X64:
                    J2CBridge_x64_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14);
                    break;
                case Architecture.Arm:
                    J2CBridge_Arm_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14);
                    break;
                case Architecture.Arm64:
                    J2CBridge_Arm64_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14);
                    break;
                // Any value outside these four throws before any native library is loaded, so no
                // handler is registered. The message embeds the architecture value through its
                // ToString, so the unsupported architecture appears by name.
                default:
                    throw new InvalidOperationException(String.Format("Unable to find entry point for {0}. Check installation or contact vendor.", RuntimeInformation.ProcessArchitecture));
            }
            #endregion
        }

        #region static callbacks from C library
        /// <summary>
        /// Creates a visual object on the .NET side for the type name sent from Java and returns
        /// the bridge's number for it. IJCVisualWrapperHelper.Load runs before the bridge lookup,
        /// so it runs even when bridgeRef turns out to be unknown.
        /// </summary>
        private static Int64 Java_org_selronix_jcobridge_JCJControl_allocateRemoteHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, IntPtr jtypeName)
        {
            J2CBridge bridge = null;
            try
            {
                IJCVisualWrapperHelper.Load();
                bridge = J2CBridgeHelper.Get(bridgeRef);
                // An unknown bridgeRef is turned into an exception so that it is reported through
                // the catch below. For bridgeRef 7 with no registered bridge, the message names 7
                // and the method returns 0.
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                // The environment has to be set before any FromJNI or ToJNI conversion, because
                // those helpers receive the bridge, not env, as their JNI context.
                bridge.SetJniEnv(env);

                string typeName = J2CBridgeHelper.FromJNINativeString(bridge, jtypeName);
                var obj = bridge.NewVisualObject(typeName);

                return obj.MyRef;
            }
            catch (Exception e)
            {
                // The object created above is not returned on this path. Control leaves the catch,
                // finally resets the environment, and the method ends at the return 0 below.
                ThrowException(env, e);
            }
            finally
            {
                // Runs on success and on failure alike. The null check is needed because bridge
                // stays null when the lookup failed, and in that case SetJniEnv was never called.
                if (bridge != null) bridge.ResetJniEnv();
            }
            // Reached only through the catch block; 0 is the value the native caller receives
            // together with the reported exception.
            return 0;
        }

        /// <summary>
        /// Tears down a visual object by releasing its wrapper under the wrapper lock and then
        /// calling ReleaseObject for windowRef. Unlike the other handlers, an unknown bridgeRef
        /// returns quietly without an exception, so a release that arrives after the bridge is gone
        /// does nothing.
        /// </summary>
        private static void Java_org_selronix_jcobridge_JCJControl_releaseHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    return;
                }
                bridge.SetJniEnv(env);

                // The wrapper is fetched and released before ReleaseObject is called for
                // windowRef, so the wrapper's own cleanup runs while its bridge entry still
                // exists.
                var obj = bridge.GetObject(windowRef);
                var ow = obj.MyObjectRef as IJCVisualWrapper;
                try
                {
                    ow.Lock();
                    ow.Release();
                }
                finally
                {
                    // Unlock sits in finally so that a failing Release does not leave the wrapper
                    // locked. The exception then continues to the outer catch, and ReleaseObject
                    // is skipped.
                    ow.Unlock();
                }

                bridge.ReleaseObject(windowRef);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
        }

        /// <summary>
        /// Calls a named method on a visual wrapper. The name and the parameter array are converted
        /// first, the call and BoxIfNeeded run under the wrapper lock, and the result is converted
        /// to a JNI reference only after Unlock, so the lock is not held during that conversion.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_invokeHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jmethodName, IntPtr jparams)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                string methodName = J2CBridgeHelper.FromJNINativeString(bridge, jmethodName);
                // FromJNINativeArray turns the Java parameter array into managed objects, which
                // are passed as the argument list to Invoke.
                object[] param = J2CBridgeHelper.FromJNINativeArray(bridge, jparams);
                var obj = bridge.GetObject(objectRef);

                var ow = obj.MyObjectRef as IJCVisualWrapper;
                // The CanLog check skips building the String.Format text entirely when logging is
                // off.
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCJControl Calling Invoke methodName={0}", methodName));
                object result = null;
                try
                {
                    ow.Lock();
                    result = ow.Invoke(methodName, param);
                    // BoxIfNeeded runs inside the lock, so the raw result is converted before
                    // another caller can use the wrapper. The bridge is looked up again here by
                    // the same bridgeRef.
                    result = J2CBridgeHelper.Get(bridgeRef).BoxIfNeeded(result);
                }
                finally
                {
                    ow.Unlock();
                }

                // A null result is still passed through ToJNINative, which decides what the Java
                // side receives for it.
                return J2CBridgeHelper.ToJNINative(bridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            // Only reached after an exception; IntPtr.Zero is the null JNI reference.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads a named member of a visual wrapper in the same order as invokeHandler: convert the
        /// name, read and box under the wrapper lock, then convert the result after Unlock.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_getHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                string fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
                var obj = bridge.GetObject(objectRef);

                var ow = obj.MyObjectRef as IJCVisualWrapper;
                object result = null;

                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCJControl Calling Get fieldName={0}", fieldName));
                try
                {
                    ow.Lock();
                    result = ow.Get(fieldName);
                    result = J2CBridgeHelper.Get(bridgeRef).BoxIfNeeded(result);
                }
                finally
                {
                    ow.Unlock();
                }

                return J2CBridgeHelper.ToJNINative(bridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Writes a named member on a visual wrapper. The value is converted from JNI before the
        /// lock is taken. On success the incoming jvalue reference is handed back unchanged, rather
        /// than a new reference built from what the wrapper stored.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_setHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName, IntPtr jvalue)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                string fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
                var value = J2CBridgeHelper.FromJNINative(bridge, jvalue);

                var obj = bridge.GetObject(objectRef);
                var ow = obj.MyObjectRef as IJCVisualWrapper;
                // String.Format prints a null value as empty text, so a null assignment shows as
                // an empty fieldValue in the log.
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling Set fieldName={0} fieldValue={1}", fieldName, value));

                try
                {
                    ow.Lock();
                    ow.Set(fieldName, value);
                }
                finally
                {
                    ow.Unlock();
                }

                return jvalue;
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Positions and sizes the hosted .NET window to match the Java component. When
        /// toplevelAncestor is IntPtr.Zero the method returns before the bridge lookup, so no
        /// environment is set and an unknown bridgeRef goes unreported in that case.
        /// </summary>
        private static void Java_org_selronix_jcobridge_JCJControl_executePaintHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef, bool isShowing, IntPtr toplevelAncestor, double jx, double jy, int jwidth, int jheight)
        {
            if (toplevelAncestor == IntPtr.Zero) return;

            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                var obj = bridge.GetObject(windowRef);
                var ow = obj.MyObjectRef as IJCVisualWrapper;

                // The container handle is looked up only while ContainerHWND is zero and is then
                // cached on the wrapper, so later paints skip the lookup.
                if (ow.ContainerHWND == IntPtr.Zero)
                {
                    // Get the window handle from the given object, we only want the HWND
                    ow.ContainerHWND = JCWrapperContainerWrapper.GetHWNDHandler(env, toplevelAncestor);
                    // When no handle is found the paint is skipped. The return passes through
                    // finally, so the environment is still reset, and because ContainerHWND stays
                    // zero the next paint tries the lookup again.
                    if (ow.ContainerHWND == IntPtr.Zero) return;
                    if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("ContainerHWND is {0}", ow.ContainerHWND));
                }

                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("Calling PositionAndResize x={0} y={1} width={2} height={3}", jx, jy, jwidth, jheight));

                try
                {
                    ow.Lock();
                    // The casts truncate toward zero: jx 12.9 becomes 12 and jy -3.7 becomes -3.
                    // Width and height pass through unchanged, and isShowing goes along with them.
                    ow.PositionAndResize(isShowing, (int)jx, (int)jy, jwidth, jheight);
                }
                finally
                {
                    ow.Unlock();
                }
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
        }

        /// <summary>
        /// Returns the object the wrapper exposes as ReferenceObject, boxed where needed and
        /// converted to a JNI reference. BoxIfNeeded is called on the bridge found above rather
        /// than through a second lookup.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_getReferenceObjectHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                var obj = bridge.GetObject(windowRef);

                var ow = obj.MyObjectRef as IJCVisualWrapper;
                var result = bridge.BoxIfNeeded(ow.ReferenceObject);

                return J2CBridgeHelper.ToJNINative(bridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }


        /// <summary>
        /// Reports the wrapper's IsWPF flag. On failure the fallback false cannot be told apart
        /// from a genuine false by the return value alone.
        /// </summary>
        private static bool Java_org_selronix_jcobridge_JCJControl_getIsWPFHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                var obj = bridge.GetObject(windowRef);

                var ow = obj.MyObjectRef as IJCVisualWrapper;
                return ow.IsWPF;
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            return false;
        }


        /// <summary>
        /// Invokes a named method through IJCVisualWrapperHelper.DispatcherInvoke on the stored
        /// instance, and passes the instance's type reference as well. Instead of a per-wrapper
        /// lock it holds DispatcherExceptionLock, which takes no object argument and is used by all
        /// six dispatcher handlers.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_dispatcherinvokeobjectHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jmethodName, IntPtr jparams)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                string methodName = J2CBridgeHelper.FromJNINativeString(bridge, jmethodName);
                object[] param = J2CBridgeHelper.FromJNINativeArray(bridge, jparams);
                // No cast to IJCVisualWrapper takes place here, unlike invokeHandler; MyTypeRef
                // and MyObjectRef go to the dispatcher exactly as stored.
                var obj = bridge.GetObject(objectRef);

                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherInvoke methodName={0}", methodName));
                object result = null;
                try
                {
                    bool hasRefOut = false;
                    // Buildparam sets hasRefOut when a parameter is a by-ref or out holder. Only
                    // then are the values written back into the original array after the call, so
                    // by-ref results reach param.
                    var finalParam = J2CBridgeHelper.Buildparam(param, ref hasRefOut);
                    // The lock is released in finally, so an exception from the dispatcher call
                    // still releases it before the outer catch reports the exception.
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    result = IJCVisualWrapperHelper.DispatcherInvoke(obj.MyTypeRef, obj.MyObjectRef, methodName, finalParam);
                    if (hasRefOut)
                    {
                        J2CBridgeHelper.Unbuildparam(param, finalParam);
                    }
                    // Boxing happens after the by-ref copy-back and before the dispatcher lock is
                    // released.
                    result = J2CBridgeHelper.Get(bridgeRef).BoxIfNeeded(result);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }
                return J2CBridgeHelper.ToJNINative(bridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads a named member of the stored instance through DispatcherGet under the shared
        /// dispatcher lock. The result is boxed inside the lock and converted to JNI after it is
        /// released.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_dispatchergetobjectHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                string fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
                var obj = bridge.GetObject(objectRef);

                object result = null;

                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherGet fieldName={0}", fieldName));
                try
                {
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    result = IJCVisualWrapperHelper.DispatcherGet(obj.MyTypeRef, obj.MyObjectRef, fieldName);
                    result = J2CBridgeHelper.Get(bridgeRef).BoxIfNeeded(result);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }

                return J2CBridgeHelper.ToJNINative(bridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Writes a named member of the stored instance through DispatcherSet under the shared
        /// dispatcher lock. As in setHandler, the caller's jvalue reference is returned unchanged
        /// on success.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_dispatchersetobjectHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName, IntPtr jvalue)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                string fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
                var value = J2CBridgeHelper.FromJNINative(bridge, jvalue);

                var obj = bridge.GetObject(objectRef);
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherSet fieldName={0} fieldValue={1}", fieldName, value));

                try
                {
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    IJCVisualWrapperHelper.DispatcherSet(obj.MyTypeRef, obj.MyObjectRef, fieldName, value);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }

                return jvalue;
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Type-level counterpart of dispatcherinvokeobjectHandler. Here objectRef names a type
        /// entry, which is resolved with bridge.GetType instead of GetObject.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_dispatcherinvoketypeHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jmethodName, IntPtr jparams)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                string methodName = J2CBridgeHelper.FromJNINativeString(bridge, jmethodName);
                object[] param = J2CBridgeHelper.FromJNINativeArray(bridge, jparams);
                // Only the MyTypeRef of this entry is used by the dispatcher call below.
                var jtype = bridge.GetType(objectRef);

                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherInvoke methodName={0}", methodName));
                object result = null;
                try
                {
                    bool hasRefOut = false;
                    // By-ref and out holders are built and copied back in the same way as in the
                    // instance variant.
                    var finalParam = J2CBridgeHelper.Buildparam(param, ref hasRefOut);
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    // A null instance argument is what selects the static member. Passing jtype here
                    // would mean a different lookup, since jtype comes from GetType.
                    result = IJCVisualWrapperHelper.DispatcherInvoke(jtype.MyTypeRef, null, methodName, finalParam);
                    if (hasRefOut)
                    {
                        J2CBridgeHelper.Unbuildparam(param, finalParam);
                    }
                    result = J2CBridgeHelper.Get(bridgeRef).BoxIfNeeded(result);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }
                return J2CBridgeHelper.ToJNINative(bridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads a named member from a type entry with a null instance, under the shared dispatcher
        /// lock, and boxes the result before converting it to JNI.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_dispatchergettypeHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                string fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
                var jtype = bridge.GetType(objectRef);

                object result = null;

                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherGet fieldName={0}", fieldName));
                try
                {
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    result = IJCVisualWrapperHelper.DispatcherGet(jtype.MyTypeRef, null, fieldName);
                    result = J2CBridgeHelper.Get(bridgeRef).BoxIfNeeded(result);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }
                return J2CBridgeHelper.ToJNINative(bridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Writes a named member on a type entry with a null instance. On success the caller's
        /// jvalue reference is returned unchanged.
        /// </summary>
        private static IntPtr Java_org_selronix_jcobridge_JCJControl_dispatchersettypeHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName, IntPtr jvalue)
        {
            J2CBridge bridge = null;
            try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null)
                {
                    throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                }
                bridge.SetJniEnv(env);

                string fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
                var value = J2CBridgeHelper.FromJNINative(bridge, jvalue);

                var jtype = bridge.GetType(objectRef);
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherSet fieldName={0} fieldValue={1}", fieldName, value));

                try
                {
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    IJCVisualWrapperHelper.DispatcherSet(jtype.MyTypeRef, null, fieldName, value);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }

                return jvalue;
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                if (bridge != null) bridge.ResetJniEnv();
            }
            // Reached only after the catch, as in every other handler here that returns IntPtr.
            return IntPtr.Zero;
        }
        #endregion
    }
}
