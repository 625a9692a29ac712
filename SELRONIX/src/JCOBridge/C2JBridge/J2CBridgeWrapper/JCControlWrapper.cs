/*
 * Registers managed callbacks with the J2CBridge native library. Their names follow the JNI naming
 * of org.selronix.jcobridge.JCControl native methods, so those native calls reach .NET visual
 * wrapper objects. CallbackInitializer builds fourteen delegates, keeps them in static fields, and
 * hands them in one call to the initCallback entry point of the library that matches the process
 * architecture. Every handler then follows the same path: find the J2CBridge by bridgeRef, attach
 * the JNI env, convert the incoming JNI strings, arrays or values, resolve the target object or
 * type, run the operation under a lock, convert the result back, and detach the env in finally.
 * The direct handlers lock the single IJCVisualWrapper, while the dispatcher handlers go through
 * IJCVisualWrapperHelper and its dispatcher exception lock. Exceptions are caught and passed to
 * ThrowException with the env, and a zero handle, 0 or false is returned in their place.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    /// <summary>
    /// Implements bindings for J2CBridge native library for wrappers
    /// </summary>
    internal class JCControlWrapper : JCCommonWrapper
    {
        // delegates for import
        private delegate long Java_org_selronix_jcobridge_JCControl_allocateRemote(IntPtr env, IntPtr caller, long bridgeRef, IntPtr jtypeName);
        /// <summary>
        /// Every signature begins with env and caller, the two leading arguments of a JNI native
        /// method. bridgeRef and the object refs are 64-bit longs, matching Java's 64-bit long. The
        /// parameter order must match the native side exactly, because the delegates are marshalled
        /// as plain function pointers.
        /// </summary>
        private delegate void Java_org_selronix_jcobridge_JCControl_release(IntPtr env, IntPtr caller, long bridgeRef, long windowRef);
        /// <summary>
        /// Returns a JNI handle built by J2CBridgeHelper.ToJNINative from the call result, or
        /// IntPtr.Zero when the handler caught an exception.
        /// </summary>
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_invoke(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jmethodName, IntPtr jparams);
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_get(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jfieldName);
        /// <summary>
        /// The set callbacks return a handle as well. The handlers shown send back the incoming
        /// jvalue itself rather than a converted result.
        /// </summary>
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_set(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jfieldName, IntPtr jvalue);
        /// <summary>
        /// Position arrives as two doubles and size as two ints. The handler rounds the doubles to
        /// int before resizing.
        /// </summary>
        private delegate void Java_org_selronix_jcobridge_JCControl_executePaint(IntPtr env, IntPtr caller, long bridgeRef, long windowRef, bool isShowing, IntPtr toplevelAncestor, double jx, double jy, int jwidth, int jheight);
        /// <summary>
        /// Returns the wrapper's ReferenceObject converted to a JNI handle.
        /// </summary>
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_getReferenceObject(IntPtr env, IntPtr caller, long bridgeRef, long windowRef);
        /// <summary>
        /// Returns the wrapper's IsWPF flag, or false when the handler fails.
        /// </summary>
        private delegate bool Java_org_selronix_jcobridge_JCControl_getIsWPF(IntPtr env, IntPtr caller, long bridgeRef, long windowRef);
        /// <summary>
        /// The three dispatcher "object" callbacks act on an instance found by objectRef, and go
        /// through IJCVisualWrapperHelper rather than the wrapper's own Invoke, Get and Set.
        /// </summary>
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_dispatcherinvokeobject(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jmethodName, IntPtr jparams);
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_dispatchergetobject(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jfieldName);
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_dispatchersetobject(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jfieldName, IntPtr jvalue);
        /// <summary>
        /// The three dispatcher "type" callbacks read objectRef as a type reference and pass a null
        /// instance, so they reach members of the type itself.
        /// </summary>
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_dispatcherinvoketype(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jmethodName, IntPtr jparams);
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_dispatchergettype(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jfieldName);
        private delegate IntPtr Java_org_selronix_jcobridge_JCControl_dispatchersettype(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jfieldName, IntPtr jvalue);

        /// <summary>
        /// One entry point name is shared by all four architecture-specific imports; only the
        /// library name differs between them.
        /// </summary>
        private const string J2CBridgeEntryPoint = @"JCControl_initCallback";

        /// <summary>
        /// Set once by CallbackInitializer. JVMWrapperInternalCore is the same wrapper seen through
        /// IJVMWrapperInternalCore, and it is null when the wrapper does not implement that
        /// interface.
        /// </summary>
        static IJVMWrapper JVMWrapper;
        static IJVMWrapperInternalCore JVMWrapperInternalCore;
        /// <summary>
        /// p1 to p14 hold the delegates passed to native code. Static fields keep them reachable,
        /// so the garbage collector cannot reclaim them while the native library still holds their
        /// function pointers.
        /// </summary>
        static Java_org_selronix_jcobridge_JCControl_allocateRemote p1;
        static Java_org_selronix_jcobridge_JCControl_release p2;
        static Java_org_selronix_jcobridge_JCControl_invoke p3;
        static Java_org_selronix_jcobridge_JCControl_get p4;
        static Java_org_selronix_jcobridge_JCControl_set p5;
        static Java_org_selronix_jcobridge_JCControl_executePaint p6;
        static Java_org_selronix_jcobridge_JCControl_getReferenceObject p7;
        static Java_org_selronix_jcobridge_JCControl_getIsWPF p8;
        static Java_org_selronix_jcobridge_JCControl_dispatcherinvokeobject p9;
        static Java_org_selronix_jcobridge_JCControl_dispatchergetobject p10;
        static Java_org_selronix_jcobridge_JCControl_dispatchersetobject p11;
        static Java_org_selronix_jcobridge_JCControl_dispatcherinvoketype p12;
        static Java_org_selronix_jcobridge_JCControl_dispatchergettype p13;
        static Java_org_selronix_jcobridge_JCControl_dispatchersettype p14;
        /// <summary>
        /// Four imports that differ only in library name. P/Invoke binds a library on its first
        /// call, so only the library for the running architecture has to be present.
        /// </summary>
        [DllImport("J2CBridge_x86", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_x86_initCallback(Java_org_selronix_jcobridge_JCControl_allocateRemote p1, Java_org_selronix_jcobridge_JCControl_release p2, Java_org_selronix_jcobridge_JCControl_invoke p3, Java_org_selronix_jcobridge_JCControl_get p4, Java_org_selronix_jcobridge_JCControl_set p5, Java_org_selronix_jcobridge_JCControl_executePaint p6, Java_org_selronix_jcobridge_JCControl_getReferenceObject p7, Java_org_selronix_jcobridge_JCControl_getIsWPF p8, Java_org_selronix_jcobridge_JCControl_dispatcherinvokeobject p9, Java_org_selronix_jcobridge_JCControl_dispatchergetobject p10, Java_org_selronix_jcobridge_JCControl_dispatchersetobject p11, Java_org_selronix_jcobridge_JCControl_dispatcherinvoketype p12, Java_org_selronix_jcobridge_JCControl_dispatchergettype p13, Java_org_selronix_jcobridge_JCControl_dispatchersettype p14);
        [DllImport("J2CBridge_x64", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_x64_initCallback(Java_org_selronix_jcobridge_JCControl_allocateRemote p1, Java_org_selronix_jcobridge_JCControl_release p2, Java_org_selronix_jcobridge_JCControl_invoke p3, Java_org_selronix_jcobridge_JCControl_get p4, Java_org_selronix_jcobridge_JCControl_set p5, Java_org_selronix_jcobridge_JCControl_executePaint p6, Java_org_selronix_jcobridge_JCControl_getReferenceObject p7, Java_org_selronix_jcobridge_JCControl_getIsWPF p8, Java_org_selronix_jcobridge_JCControl_dispatcherinvokeobject p9, Java_org_selronix_jcobridge_JCControl_dispatchergetobject p10, Java_org_selronix_jcobridge_JCControl_dispatchersetobject p11, Java_org_selronix_jcobridge_JCControl_dispatcherinvoketype p12, Java_org_selronix_jcobridge_JCControl_dispatchergettype p13, Java_org_selronix_jcobridge_JCControl_dispatchersettype p14);
        [DllImport("J2CBridge_Arm", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_Arm_initCallback(Java_org_selronix_jcobridge_JCControl_allocateRemote p1, Java_org_selronix_jcobridge_JCControl_release p2, Java_org_selronix_jcobridge_JCControl_invoke p3, Java_org_selronix_jcobridge_JCControl_get p4, Java_org_selronix_jcobridge_JCControl_set p5, Java_org_selronix_jcobridge_JCControl_executePaint p6, Java_org_selronix_jcobridge_JCControl_getReferenceObject p7, Java_org_selronix_jcobridge_JCControl_getIsWPF p8, Java_org_selronix_jcobridge_JCControl_dispatcherinvokeobject p9, Java_org_selronix_jcobridge_JCControl_dispatchergetobject p10, Java_org_selronix_jcobridge_JCControl_dispatchersetobject p11, Java_org_selronix_jcobridge_JCControl_dispatcherinvoketype p12, Java_org_selronix_jcobridge_JCControl_dispatchergettype p13, Java_org_selronix_jcobridge_JCControl_dispatchersettype p14);
        [DllImport("J2CBridge_Arm64", EntryPoint = J2CBridgeEntryPoint)]
        private static extern void J2CBridge_Arm64_initCallback(Java_org_selronix_jcobridge_JCControl_allocateRemote p1, Java_org_selronix_jcobridge_JCControl_release p2, Java_org_selronix_jcobridge_JCControl_invoke p3, Java_org_selronix_jcobridge_JCControl_get p4, Java_org_selronix_jcobridge_JCControl_set p5, Java_org_selronix_jcobridge_JCControl_executePaint p6, Java_org_selronix_jcobridge_JCControl_getReferenceObject p7, Java_org_selronix_jcobridge_JCControl_getIsWPF p8, Java_org_selronix_jcobridge_JCControl_dispatcherinvokeobject p9, Java_org_selronix_jcobridge_JCControl_dispatchergetobject p10, Java_org_selronix_jcobridge_JCControl_dispatchersetobject p11, Java_org_selronix_jcobridge_JCControl_dispatcherinvoketype p12, Java_org_selronix_jcobridge_JCControl_dispatchergettype p13, Java_org_selronix_jcobridge_JCControl_dispatchersettype p14);

        /// <summary>
        /// Is implicitly called by the class loaded from JVM spec to instantiate the assembly
        /// </summary>
        /// <param name="wrapper"></param>
        public static void CallbackInitializer(IJVMWrapper wrapper)
        {
            // The wrapper is stored before the delegates are built and registered, so it is
            // already in place when native code first calls a handler.
            JVMWrapper = wrapper;
            JVMWrapperInternalCore = JVMWrapper as IJVMWrapperInternalCore;
            // Each pN wraps the handler of the same name. The delegates must be assigned to the
            // fields before they are passed, because the fields are what keep them alive.
            p1 = new Java_org_selronix_jcobridge_JCControl_allocateRemote(Java_org_selronix_jcobridge_JCControl_allocateRemoteHandler);
            p2 = new Java_org_selronix_jcobridge_JCControl_release(Java_org_selronix_jcobridge_JCControl_releaseHandler);
            p3 = new Java_org_selronix_jcobridge_JCControl_invoke(Java_org_selronix_jcobridge_JCControl_invokeHandler);
            p4 = new Java_org_selronix_jcobridge_JCControl_get(Java_org_selronix_jcobridge_JCControl_getHandler);
            p5 = new Java_org_selronix_jcobridge_JCControl_set(Java_org_selronix_jcobridge_JCControl_setHandler);
            p6 = new Java_org_selronix_jcobridge_JCControl_executePaint(Java_org_selronix_jcobridge_JCControl_executePaintHandler);
            p7 = new Java_org_selronix_jcobridge_JCControl_getReferenceObject(Java_org_selronix_jcobridge_JCControl_getReferenceObjectHandler);
            p8 = new Java_org_selronix_jcobridge_JCControl_getIsWPF(Java_org_selronix_jcobridge_JCControl_getIsWPFHandler);
            p9 = new Java_org_selronix_jcobridge_JCControl_dispatcherinvokeobject(Java_org_selronix_jcobridge_JCControl_dispatcherinvokeobjectHandler);
            p10 = new Java_org_selronix_jcobridge_JCControl_dispatchergetobject(Java_org_selronix_jcobridge_JCControl_dispatchergetobjectHandler);
            p11 = new Java_org_selronix_jcobridge_JCControl_dispatchersetobject(Java_org_selronix_jcobridge_JCControl_dispatchersetobjectHandler);
            p12 = new Java_org_selronix_jcobridge_JCControl_dispatcherinvoketype(Java_org_selronix_jcobridge_JCControl_dispatcherinvoketypeHandler);
            p13 = new Java_org_selronix_jcobridge_JCControl_dispatchergettype(Java_org_selronix_jcobridge_JCControl_dispatchergettypeHandler);
            p14 = new Java_org_selronix_jcobridge_JCControl_dispatchersettype(Java_org_selronix_jcobridge_JCControl_dispatchersettypeHandler);
            // The switch picks the import that matches the process architecture. For example, a
            // 64-bit x64 process loads J2CBridge_x64, and only that library is touched.
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86:
                {
                    J2CBridge_x86_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14);
                    break;
                }
                case Architecture.X64:
                {
                    J2CBridge_x64_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14);
                    break;
                }
                case Architecture.Arm:
                {
                    J2CBridge_Arm_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14);
                    break;
                }
                case Architecture.Arm64:
                {
                    J2CBridge_Arm64_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14);
                    break;
                }
                // Any architecture without a dedicated J2CBridge library ends here. The exception
                // reaches the caller of CallbackInitializer directly, because this is not a native
                // callback.
                default:
                {
                    throw new InvalidOperationException(String.Format("Unable to find entry point for {0}. Check installation or contact vendor.", RuntimeInformation.ProcessArchitecture));
                }
            }
        }

        /// <summary>
        /// Creates a visual object from a JNI type name and returns its MyRef. The other handlers
        /// take such a number back as windowRef or objectRef and look it up through GetObject.
        /// </summary>
        static Int64 Java_org_selronix_jcobridge_JCControl_allocateRemoteHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, IntPtr jtypeName)
        {
            J2CBridge currentBridge = null;
            try
            {
                // IJCVisualWrapperHelper.Load runs before the bridge lookup, so it happens on
                // every allocation, including ones that later fail on an unknown bridgeRef.
                IJCVisualWrapperHelper.Load();
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                // A missing bridge becomes an exception here. The catch below reports it through
                // ThrowException, and the method returns 0.
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                // The env must be attached before any JNI string or array conversion.
                // FromJNINativeString receives the bridge, not the env.
                currentBridge.SetJniEnv(env);
                string ltypeName = J2CBridgeHelper.FromJNINativeString(currentBridge, jtypeName);
                var result = currentBridge.NewVisualObject(ltypeName);
                // Only the numeric reference crosses back to the native side; the managed object
                // stays behind in the bridge.
                return result.MyRef;
            }
            catch (Exception e)
            {
                // Catching here keeps managed exceptions from leaving the native callback. 0
                // stands in as the failure result.
                ThrowException(env, e);
                return 0;
            }
            finally
            {
                // currentBridge can still be null if the lookup failed or threw, hence the
                // null-conditional call. Otherwise the env is always detached, whatever the
                // outcome.
                currentBridge?.ResetJniEnv();
            }
        }

        /// <summary>
        /// Releases a visual object and then drops its reference from the bridge. Unlike the other
        /// handlers, it ends quietly when the bridge is unknown.
        /// </summary>
        static void Java_org_selronix_jcobridge_JCControl_releaseHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null)
                {
                    // An unknown bridgeRef means there is nothing to release. No exception is
                    // reported, so repeated or late releases pass silently.
                    return;
                }
                currentBridge.SetJniEnv(env);
                // The object registered under windowRef is expected to be an IJCVisualWrapper. The
                // as-cast yields null for any other type.
                var window = currentBridge.GetObject(windowRef).MyObjectRef as IJCVisualWrapper;
                try
                {
                    window.Lock();
                    // Release runs while the wrapper's lock is held, and the lock is given back in
                    // finally before the bridge forgets the reference.
                    window.Release();
                }
                finally
                {
                    window.Unlock();
                }
                // The reference is removed only after Release returns. If Release throws, the
                // catch below skips this step and the object stays registered.
                currentBridge.ReleaseObject(windowRef);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
        }

        /// <summary>
        /// Calls a named method on a visual wrapper with parameters converted from a JNI array, and
        /// returns the boxed result as a JNI handle.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_invokeHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jmethodName, IntPtr jparams)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                string methodName = J2CBridgeHelper.FromJNINativeString(currentBridge, jmethodName);
                // The parameters are converted before the wrapper is locked, so conversion
                // failures never touch the lock.
                object[] lparams = J2CBridgeHelper.FromJNINativeArray(currentBridge, jparams);
                var lobject = currentBridge.GetObject(objectRef);
                var ljUIObject = lobject.MyObjectRef as IJCVisualWrapper;
                // Logging is gated by CanLog, so the String.Format cost is paid only when logging
                // is on.
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling Invoke methodName={0}", methodName));
                Object result = null;
                try
                {
                    // Lock and Unlock bracket both Invoke and BoxIfNeeded. The lock is released
                    // before ToJNINative runs.
                    ljUIObject.Lock();
                    result = ljUIObject.Invoke(methodName, lparams);
                    result = currentBridge.BoxIfNeeded(result);
                }
                finally
                {
                    ljUIObject.Unlock();
                }
                // Conversion to a JNI handle happens outside the lock. A null result is passed to
                // ToJNINative like any other value.
                return J2CBridgeHelper.ToJNINative(currentBridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            // Reached only after the catch, because the try block returns on success. IntPtr.Zero
            // is the failure value.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads a named member from a visual wrapper under its lock and returns it converted to a
        /// JNI handle.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_getHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                string fieldName = J2CBridgeHelper.FromJNINativeString(currentBridge, jfieldName);
                var lobject = currentBridge.GetObject(objectRef);
                var ljUIObject = lobject.MyObjectRef as IJCVisualWrapper;

                object result = null;
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling Get fieldName={0}", fieldName));
                try
                {
                    ljUIObject.Lock();
                    // Get and BoxIfNeeded both run while the wrapper is locked, the same order the
                    // invoke handler uses.
                    result = ljUIObject.Get(fieldName);
                    result = currentBridge.BoxIfNeeded(result);
                }
                finally
                {
                    ljUIObject.Unlock();
                }
                return J2CBridgeHelper.ToJNINative(currentBridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Converts a JNI value, writes it to a named member of the wrapper under its lock, and
        /// echoes the incoming handle on success.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_setHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName, IntPtr jvalue)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                string fieldName = J2CBridgeHelper.FromJNINativeString(currentBridge, jfieldName);
                // The value is converted with the env attached and before locking. It is also the
                // value written to the log below.
                object fieldValue = J2CBridgeHelper.FromJNINative(currentBridge, jvalue);
                var lobject = currentBridge.GetObject(objectRef);
                var ljUIObject = lobject.MyObjectRef as IJCVisualWrapper;
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling Set fieldName={0} fieldValue={1}", fieldName, fieldValue));
                try
                {
                    ljUIObject.Lock();
                    ljUIObject.Set(fieldName, fieldValue);
                }
                finally
                {
                    ljUIObject.Unlock();
                }
                // The original jvalue handle is returned rather than a new conversion, so the
                // caller gets back exactly what it passed in.
                return jvalue;
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Positions and resizes a visual wrapper on paint. It first finds the native container
        /// window handle from the top-level ancestor and caches it on the wrapper.
        /// </summary>
        static void Java_org_selronix_jcobridge_JCControl_executePaintHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef, bool isShowing, IntPtr toplevelAncestor, double jx, double jy, int jwidth, int jheight)
        {
            // Without a top-level ancestor nothing can be placed, so the handler returns before
            // even looking up the bridge or attaching the env.
            if (toplevelAncestor == IntPtr.Zero)
            {
                return;
            }
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                var ljUIObject = currentBridge.GetObject(windowRef).MyObjectRef as IJCVisualWrapper;
                // ContainerHWND is resolved only while it is still zero. After the first success
                // it is reused on every later paint.
                if (ljUIObject.ContainerHWND == IntPtr.Zero)
                {
                    ljUIObject.ContainerHWND = JCWrapperContainerWrapper.GetHWNDHandler(env, toplevelAncestor);
                    // If no handle can be found, this paint is skipped without an error, and the
                    // next paint tries again because the field is still zero.
                    if (ljUIObject.ContainerHWND == IntPtr.Zero)
                    {
                        return;
                    }

                    if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("ContainerHWND is {0}", ljUIObject.ContainerHWND));
                }
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("Calling PositionAndResize x={0} y={1} width={2} height={3}", jx, jy, jwidth, jheight));
                try
                {
                    ljUIObject.Lock();
                    // Convert.ToInt32 rounds half to even. For example, jx 10.5 becomes 10 and jy
                    // 11.5 becomes 12, while width and height pass through unchanged.
                    ljUIObject.PositionAndResize(isShowing, Convert.ToInt32(jx), Convert.ToInt32(jy), jwidth, jheight);
                }
                finally
                {
                    ljUIObject.Unlock();
                }
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
        }

        /// <summary>
        /// Returns the wrapper's ReferenceObject, passed through BoxIfNeeded and converted to a JNI
        /// handle. Unlike invoke, get and set, it takes no wrapper lock.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_getReferenceObjectHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                var ljUIObject = currentBridge.GetObject(windowRef).MyObjectRef as IJCVisualWrapper;
                // ReferenceObject is read without Lock. The other handlers in this file lock the
                // wrapper only around its Invoke, Get, Set, Release and PositionAndResize calls.
                object result = currentBridge.BoxIfNeeded(ljUIObject.ReferenceObject);
                return J2CBridgeHelper.ToJNINative(currentBridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reports the wrapper's IsWPF flag. It holds no wrapper lock, and a failure yields false,
        /// the same value as a genuine false.
        /// </summary>
        static bool Java_org_selronix_jcobridge_JCControl_getIsWPFHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 windowRef)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                var ljUIObject = currentBridge.GetObject(windowRef).MyObjectRef as IJCVisualWrapper;
                // Returning inside try still runs finally, so the env is detached before the flag
                // reaches native code.
                return ljUIObject.IsWPF;
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            return false;
        }

        /// <summary>
        /// Invokes a method on an instance through IJCVisualWrapperHelper.DispatcherInvoke, passing
        /// both the stored type reference and the object. Parameters may be updated after the call.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_dispatcherinvokeobjectHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jmethodName, IntPtr jparams)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                string methodName = J2CBridgeHelper.FromJNINativeString(currentBridge, jmethodName);
                object[] wrappedParams = J2CBridgeHelper.FromJNINativeArray(currentBridge, jparams);
                // GetObject gives both MyTypeRef and MyObjectRef. The dispatcher receives the pair
                // instead of going through the IJCVisualWrapper cast.
                var lobject = currentBridge.GetObject(objectRef);
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherInvoke methodName={0}", methodName));
                Object result = null;
                try
                {
                    // Buildparam reports whether any parameters need copying back after the call,
                    // for example by-reference values. The call gets the built ones, and
                    // Unbuildparam then writes them into the wrapped array.
                    bool checkBuildAtEnd = false;
                    var lparams = J2CBridgeHelper.Buildparam(wrappedParams, ref checkBuildAtEnd);
                    // The dispatcher exception lock is taken just before the call and released in
                    // finally.
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    result = IJCVisualWrapperHelper.DispatcherInvoke(lobject.MyTypeRef, lobject.MyObjectRef, methodName, lparams);
                    // Unbuildparam runs only when Buildparam signalled it, and before the result
                    // is boxed, so updated parameters are in place when the handler returns.
                    if (checkBuildAtEnd) J2CBridgeHelper.Unbuildparam(wrappedParams, lparams);
                    result = currentBridge.BoxIfNeeded(result);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }
                // ToJNINative runs after the dispatcher lock is released, as in the direct
                // handlers.
                return J2CBridgeHelper.ToJNINative(currentBridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads a named member of an instance through IJCVisualWrapperHelper.DispatcherGet,
        /// passing the stored type and object references.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_dispatchergetobjectHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                string fieldName = J2CBridgeHelper.FromJNINativeString(currentBridge, jfieldName);
                var lobject = currentBridge.GetObject(objectRef);
                Object result = null;
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherGet fieldName={0}", fieldName));
                try
                {
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    // DispatcherGet and BoxIfNeeded run inside the dispatcher exception lock. The
                    // conversion back to JNI happens after it is released.
                    result = IJCVisualWrapperHelper.DispatcherGet(lobject.MyTypeRef, lobject.MyObjectRef, fieldName);
                    result = currentBridge.BoxIfNeeded(result);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }
                return J2CBridgeHelper.ToJNINative(currentBridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Writes a converted JNI value to a named member of an instance through
        /// IJCVisualWrapperHelper.DispatcherSet, and echoes jvalue on success.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_dispatchersetobjectHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName, IntPtr jvalue)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                string fieldName = J2CBridgeHelper.FromJNINativeString(currentBridge, jfieldName);
                // The value is converted and logged before the dispatcher lock is taken, so only
                // DispatcherSet runs while it is held.
                object fieldValue = J2CBridgeHelper.FromJNINative(currentBridge, jvalue);
                var lobject = currentBridge.GetObject(objectRef);
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherSet fieldName={0} fieldValue={1}", fieldName, fieldValue));
                try
                {
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    IJCVisualWrapperHelper.DispatcherSet(lobject.MyTypeRef, lobject.MyObjectRef, fieldName, fieldValue);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }
                // As in the direct set handler, the incoming handle is sent back unchanged rather
                // than a re-converted value.
                return jvalue;
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Invokes a method through the dispatcher with a null instance, so the call targets the
        /// type found by objectRef. Parameters are built and written back as in the instance
        /// variant.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_dispatcherinvoketypeHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jmethodName, IntPtr jparams)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                string methodName = J2CBridgeHelper.FromJNINativeString(currentBridge, jmethodName);
                object[] wrappedParams = J2CBridgeHelper.FromJNINativeArray(currentBridge, jparams);
                // Here objectRef is resolved with GetType, not GetObject. Passing an object
                // reference would look up the wrong table.
                var jtype = currentBridge.GetType(objectRef);
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherInvoke methodName={0}", methodName));
                Object result = null;
                try
                {
                    bool checkBuildAtEnd = false;
                    var lparams = J2CBridgeHelper.Buildparam(wrappedParams, ref checkBuildAtEnd);
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    // The null second argument is the only difference from the instance call;
                    // MyTypeRef alone selects the member.
                    result = IJCVisualWrapperHelper.DispatcherInvoke(jtype.MyTypeRef, null, methodName, lparams);
                    if (checkBuildAtEnd) J2CBridgeHelper.Unbuildparam(wrappedParams, lparams);
                    result = currentBridge.BoxIfNeeded(result);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }
                return J2CBridgeHelper.ToJNINative(currentBridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);
            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads a named member through the dispatcher with a null instance, on the type found by
        /// objectRef through GetType.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_dispatchergettypeHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                string fieldName = J2CBridgeHelper.FromJNINativeString(currentBridge, jfieldName);
                var jtype = currentBridge.GetType(objectRef);
                Object result = null;
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherGet fieldName={0}", fieldName));
                try
                {
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    // A null instance with the type reference asks the dispatcher for a member of
                    // the type itself. The result is boxed while still under the dispatcher lock.
                    result = IJCVisualWrapperHelper.DispatcherGet(jtype.MyTypeRef, null, fieldName);
                    result = currentBridge.BoxIfNeeded(result);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }
                return J2CBridgeHelper.ToJNINative(currentBridge, result);
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Writes a converted JNI value to a named member of the type found by objectRef, through
        /// the dispatcher with a null instance.
        /// </summary>
        static IntPtr Java_org_selronix_jcobridge_JCControl_dispatchersettypeHandler(IntPtr env, IntPtr caller, Int64 bridgeRef, Int64 objectRef, IntPtr jfieldName, IntPtr jvalue)
        {
            J2CBridge currentBridge = null;
            try
            {
                currentBridge = J2CBridgeHelper.Get(bridgeRef);
                if (currentBridge == null) throw new InvalidOperationException(String.Format("Unknown reference bridge instance number {0}. Maybe it was removed from the garbage collector, revise your code.", bridgeRef));
                currentBridge.SetJniEnv(env);
                string fieldName = J2CBridgeHelper.FromJNINativeString(currentBridge, jfieldName);
                object fieldValue = J2CBridgeHelper.FromJNINative(currentBridge, jvalue);
                var jtype = currentBridge.GetType(objectRef);
                if (JCLogger.CanLog) JCLogger.EmitEventLog(String.Format("JCControl Calling DispatcherSet fieldName={0} fieldValue={1}", fieldName, fieldValue));
                try
                {
                    IJCVisualWrapperHelper.DispatcherExceptionLock();
                    // The stored type reference and a null instance go to DispatcherSet, mirroring
                    // the type-level get and invoke handlers.
                    IJCVisualWrapperHelper.DispatcherSet(jtype.MyTypeRef, null, fieldName, fieldValue);
                }
                finally
                {
                    IJCVisualWrapperHelper.DispatcherExceptionUnlock();
                }
                // On success the incoming jvalue handle goes back unchanged.
                return jvalue;
            }
            catch (Exception e)
            {
                ThrowException(env, e);

            }
            finally
            {
                currentBridge?.ResetJniEnv();
            }
            // Reached only after an exception has been handed to ThrowException; IntPtr.Zero marks
            // the failure to the native caller.
            return IntPtr.Zero;
        }        
    }
}
