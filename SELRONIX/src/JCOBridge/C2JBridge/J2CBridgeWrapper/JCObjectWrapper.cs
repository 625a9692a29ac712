/*
 * Routes calls that Java objects make on their native methods back to managed objects tracked by a
 * J2CBridge. CallbackInitializer wraps twelve static handlers in delegates and registers them
 * through the initCallback export of the native library for the running architecture. Each handler
 * follows one pattern: it resolves the bridge from bridgeRef and binds the incoming JNI
 * environment with SetJniEnv. It then converts JNI handles to managed values through
 * J2CBridgeHelper, acts on the object found by objectRef and converts any result back. Exceptions
 * go to ThrowException with the same environment, and ResetJniEnv runs in finally whenever a
 * bridge was found.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
	internal class JCObjectWrapper : JCCommonWrapper
    {
		private const string J2CBridgeEntryPoint = "JCObject_initCallback";
        private static IJVMWrapper JVMWrapper;
        private static IJVMWrapperInternalCore JVMWrapperInternalCore;

		/// <summary>
		/// The twelve parameters are positional, and their order differs from the order in which
		/// the delegate types are declared below. Any change must keep the native export's
		/// parameter list, all four imports and the four switch calls in step.
		/// </summary>
		[DllImport("J2CBridge_x86", EntryPoint = J2CBridgeEntryPoint)]
		private static extern void J2CBridge_x86_initCallback(Java_org_selronix_jcobridge_JCObject_cloneNative p1, Java_org_selronix_jcobridge_JCObject_equalsNative p2, Java_org_selronix_jcobridge_JCObject_hashCodeNative p3, Java_org_selronix_jcobridge_JCObject_toStringNative p4, Java_org_selronix_jcobridge_JCObject_invoke p5, Java_org_selronix_jcobridge_JCObject_get p6, Java_org_selronix_jcobridge_JCObject_set p7, Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p8, Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p9, Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p10, Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p11, Java_org_selronix_jcobridge_JCObject_release p12);
		
		[DllImport("J2CBridge_x64", EntryPoint = J2CBridgeEntryPoint)]
		private static extern void J2CBridge_x64_initCallback(Java_org_selronix_jcobridge_JCObject_cloneNative p1, Java_org_selronix_jcobridge_JCObject_equalsNative p2, Java_org_selronix_jcobridge_JCObject_hashCodeNative p3, Java_org_selronix_jcobridge_JCObject_toStringNative p4, Java_org_selronix_jcobridge_JCObject_invoke p5, Java_org_selronix_jcobridge_JCObject_get p6, Java_org_selronix_jcobridge_JCObject_set p7, Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p8, Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p9, Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p10, Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p11, Java_org_selronix_jcobridge_JCObject_release p12);
		
		[DllImport("J2CBridge_Arm", EntryPoint = J2CBridgeEntryPoint)]
		private static extern void J2CBridge_Arm_initCallback(Java_org_selronix_jcobridge_JCObject_cloneNative p1, Java_org_selronix_jcobridge_JCObject_equalsNative p2, Java_org_selronix_jcobridge_JCObject_hashCodeNative p3, Java_org_selronix_jcobridge_JCObject_toStringNative p4, Java_org_selronix_jcobridge_JCObject_invoke p5, Java_org_selronix_jcobridge_JCObject_get p6, Java_org_selronix_jcobridge_JCObject_set p7, Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p8, Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p9, Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p10, Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p11, Java_org_selronix_jcobridge_JCObject_release p12);
		
		[DllImport("J2CBridge_Arm64", EntryPoint = J2CBridgeEntryPoint)]
		private static extern void J2CBridge_Arm64_initCallback(Java_org_selronix_jcobridge_JCObject_cloneNative p1, Java_org_selronix_jcobridge_JCObject_equalsNative p2, Java_org_selronix_jcobridge_JCObject_hashCodeNative p3, Java_org_selronix_jcobridge_JCObject_toStringNative p4, Java_org_selronix_jcobridge_JCObject_invoke p5, Java_org_selronix_jcobridge_JCObject_get p6, Java_org_selronix_jcobridge_JCObject_set p7, Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p8, Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p9, Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p10, Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p11, Java_org_selronix_jcobridge_JCObject_release p12);
		
		/// <summary>
		/// Each delegate mirrors one native method: env and caller are the usual JNI environment
		/// and calling object, bridgeRef and objectRef are 64-bit numbers that J2CBridgeHelper.Get
		/// and J2CBridge.GetObject turn into managed instances, and IntPtr parameters and results
		/// are JNI handles converted through J2CBridgeHelper.
		/// </summary>
		private delegate IntPtr Java_org_selronix_jcobridge_JCObject_cloneNative(IntPtr env, IntPtr caller, long bridgeRef, long objectRef);
		private delegate bool Java_org_selronix_jcobridge_JCObject_equalsNative(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jparam);
		/// <summary>
		/// jonField and jonType arrive from the native caller and are only forwarded, unchanged, to
		/// Get and Set in this file.
		/// </summary>
		private delegate IntPtr Java_org_selronix_jcobridge_JCObject_get(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, bool jonField, bool jonType, IntPtr jfieldName);
		private delegate int Java_org_selronix_jcobridge_JCObject_hashCodeNative(IntPtr env, IntPtr caller, long bridgeRef, long objectRef);
		private delegate IntPtr Java_org_selronix_jcobridge_JCObject_invoke(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, bool jonType, IntPtr jmethodName, IntPtr jparams);
		/// <summary>
		/// The long suffix is JNI overload mangling for (long, long, String, emitter). It tells the
		/// two registerEventListener overloads apart only by their last parameter type,
		/// IJCEventEmit here and IJCVoidEventEmit on the next line; the two unregister delegates
		/// are split the same way.
		/// </summary>
		private delegate void Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jeventName, IntPtr jtargetValue);
		private delegate void Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jeventName, IntPtr jtargetValue);
		private delegate void Java_org_selronix_jcobridge_JCObject_release(IntPtr env, IntPtr caller, long bridgeRef, long objectRef);
		private delegate IntPtr Java_org_selronix_jcobridge_JCObject_set(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, bool jonField, bool jonType, IntPtr jfieldName, IntPtr jvalue);
		private delegate IntPtr Java_org_selronix_jcobridge_JCObject_toStringNative(IntPtr env, IntPtr caller, long bridgeRef, long objectRef);
		private delegate void Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jeventName, IntPtr jtargetValue);
		private delegate void Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jeventName, IntPtr jtargetValue);

		/// <summary>
		/// Held in static fields so the delegates, and the function pointers native code obtained
		/// from them, are not reclaimed by the garbage collector while the native library may still
		/// call them.
		/// </summary>
		private static Java_org_selronix_jcobridge_JCObject_cloneNative p1;
		private static Java_org_selronix_jcobridge_JCObject_equalsNative p2;
		private static Java_org_selronix_jcobridge_JCObject_hashCodeNative p3;
		private static Java_org_selronix_jcobridge_JCObject_toStringNative p4;
		private static Java_org_selronix_jcobridge_JCObject_invoke p5;
		private static Java_org_selronix_jcobridge_JCObject_get p6;
		private static Java_org_selronix_jcobridge_JCObject_set p7;
		private static Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p8;
		private static Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p9;
		private static Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2 p10;
		private static Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2 p11;
		private static Java_org_selronix_jcobridge_JCObject_release p12;

		/// <summary>
		/// Must run before the native library calls any handler; calling it again builds new
		/// delegates and registers them once more.
		/// </summary>
		public static void CallbackInitializer(IJVMWrapper wrapper)
		{
			JVMWrapper = wrapper;
			JVMWrapperInternalCore = JVMWrapper as IJVMWrapperInternalCore;


			p1 = new Java_org_selronix_jcobridge_JCObject_cloneNative(Java_org_selronix_jcobridge_JCObject_cloneNativeHandler);
			p2 = new Java_org_selronix_jcobridge_JCObject_equalsNative(Java_org_selronix_jcobridge_JCObject_equalsNativeHandler);
			p3 = new Java_org_selronix_jcobridge_JCObject_hashCodeNative(Java_org_selronix_jcobridge_JCObject_hashCodeNativeHandler);
			p4 = new Java_org_selronix_jcobridge_JCObject_toStringNative(Java_org_selronix_jcobridge_JCObject_toStringNativeHandler);
			p5 = new Java_org_selronix_jcobridge_JCObject_invoke(Java_org_selronix_jcobridge_JCObject_invokeHandler);
			p6 = new Java_org_selronix_jcobridge_JCObject_get(Java_org_selronix_jcobridge_JCObject_getHandler);
			p7 = new Java_org_selronix_jcobridge_JCObject_set(Java_org_selronix_jcobridge_JCObject_setHandler);
			p8 = new Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2(Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2Handler);
			p9 = new Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2(Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2Handler);
			p10 = new Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2(Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2Handler);
			p11 = new Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2(Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2Handler);
			p12 = new Java_org_selronix_jcobridge_JCObject_release(Java_org_selronix_jcobridge_JCObject_releaseHandler);

            // Only the import for RuntimeInformation.ProcessArchitecture is called, so only that
            // library is loaded; any other architecture gets an InvalidOperationException and no
            // handler is registered.
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86:J2CBridge_x86_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12); break;
                case Architecture.X64: J2CBridge_x64_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12); break;
                case Architecture.Arm: J2CBridge_Arm_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12); break;
                case Architecture.Arm64:J2CBridge_Arm64_initCallback(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12); break;
				default: throw new InvalidOperationException($"Unable to find entry point for {RuntimeInformation.ProcessArchitecture}. Check installation or contact vendor.");
			}

		}

		/// <summary>
		/// Returns a JNI handle for the clone of the object behind objectRef, or IntPtr.Zero after
		/// ThrowException when any step fails.
		/// </summary>
		private static IntPtr Java_org_selronix_jcobridge_JCObject_cloneNativeHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef)
		{
			J2CBridge bridge = null;
			try
            {
                // Get returns null for a number with no live bridge. For example, bridgeRef 5 with
                // nothing stored under 5 raises an exception naming 5, which the catch hands to
                // ThrowException, while the finally skips ResetJniEnv because bridge is still
                // null.
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				// SetJniEnv comes before every lookup and conversion on the bridge, and the
				// finally block pairs it with ResetJniEnv on both success and failure, so this
				// call's environment is not left bound after the handler returns.
				bridge.SetJniEnv(env);
				var target = bridge.GetObject(objectRef);
				var ret = target.Clone();
				// ret is converted through the same bridge, so the clone reaches the native caller
				// as a JNI handle rather than a managed reference.
				return J2CBridgeHelper.ToJNINative(bridge, ret);
            }
            catch (Exception ex)
            {
                // After ThrowException the handler must still return a value to native code:
                // IntPtr.Zero here, false or 0 in the equals and hash handlers, and nothing in the
                // void handlers.
                ThrowException(env, ex);
				return IntPtr.Zero;
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
        }

		/// <summary>
		/// Returns whether the tracked object equals the converted argument; false covers both
		/// inequality and a failure reported through ThrowException.
		/// </summary>
		private static bool Java_org_selronix_jcobridge_JCObject_equalsNativeHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jparam)
		{
			J2CBridge bridge = null;
			try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				var target = J2CBridgeHelper.FromJNINative(bridge, jparam);
				// Equals is called on the object returned by GetObject, with jparam first
				// converted by FromJNINative, whereas the hash and string handlers below work on
				// its MyObjectRef.
				return bridge.GetObject(objectRef).Equals(target);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
				return false;
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		/// <summary>
		/// Gives Java a hash taken from the managed object behind objectRef.
		/// </summary>
		private static int Java_org_selronix_jcobridge_JCObject_hashCodeNativeHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef)
		{
			J2CBridge bridge = null;
			try
			{
				bridge = J2CBridgeHelper.Get(bridgeRef);
				if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				// The hash comes from MyObjectRef, not from the wrapper returned by GetObject; a
				// failure returns 0 after ThrowException.
				return bridge.GetObject(objectRef).MyObjectRef.GetHashCode();
			}
			catch (Exception ex)
			{
				ThrowException(env, ex);
				return 0;
			}
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		/// <summary>
		/// Gives Java the text of the tracked object, or IntPtr.Zero after ThrowException.
		/// </summary>
		private static IntPtr Java_org_selronix_jcobridge_JCObject_toStringNativeHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef)
		{
			J2CBridge bridge = null;
			try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				var target = bridge.GetObject(objectRef);
				// The string of MyObjectRef is converted with ToJNINative, so the native caller
				// receives a JNI handle to the converted text.
				return J2CBridgeHelper.ToJNINative(bridge, target.MyObjectRef.ToString());
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
				return IntPtr.Zero;
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		/// <summary>
		/// Calls a method named by Java on the object behind objectRef and returns the result as a
		/// JNI handle; a failure returns IntPtr.Zero after ThrowException.
		/// </summary>
		private static IntPtr Java_org_selronix_jcobridge_JCObject_invokeHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, bool jonType, IntPtr jmethodName, IntPtr jparams)
		{
			J2CBridge bridge = null;
			try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				// The method name and the Java array of arguments are both converted before the
				// call, so a conversion failure stops the handler before Invoke runs.
				var methodName = J2CBridgeHelper.FromJNINativeString(bridge, jmethodName);
				var methodParams = J2CBridgeHelper.FromJNINativeArray(bridge, jparams);
				// jonType is passed to Invoke unchanged; any exception from the lookup, the call
				// or the conversion of the result lands in the catch below.
				var retObj = bridge.GetObject(objectRef).Invoke(jonType, methodName, methodParams);
				return J2CBridgeHelper.ToJNINative(bridge, retObj);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
				return IntPtr.Zero;
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		/// <summary>
		/// Reads a named member of the object behind objectRef and hands it back to Java as a JNI
		/// handle.
		/// </summary>
		private static IntPtr Java_org_selronix_jcobridge_JCObject_getHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, bool jonField, bool jonType, IntPtr jfieldName)
		{
			J2CBridge bridge = null;
			try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				var fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
				// The field name is converted first, and jonField and jonType reach Get exactly as
				// received; the value read is returned through ToJNINative.
				var retObj = bridge.GetObject(objectRef).Get(jonField, jonType, fieldName);
				return J2CBridgeHelper.ToJNINative(bridge, retObj);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
				return IntPtr.Zero;
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		/// <summary>
		/// Writes a converted value into a named member of the object behind objectRef.
		/// </summary>
		private static IntPtr Java_org_selronix_jcobridge_JCObject_setHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, bool jonField, bool jonType, IntPtr jfieldName, IntPtr jvalue)
		{
			J2CBridge bridge = null;
			try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				var fieldName = J2CBridgeHelper.FromJNINativeString(bridge, jfieldName);
				var value = J2CBridgeHelper.FromJNINative(bridge, jvalue);
				bridge.GetObject(objectRef).Set(jonField, jonType, fieldName, value);				
				// The incoming jvalue handle is returned as is, not a conversion of what Set
				// stored; value is used only for the managed Set call.
				return jvalue;
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
				return IntPtr.Zero;
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		/// <summary>
		/// Registers a Java emitter with the object behind objectRef for the named event, through
		/// RegisterVoidEvent.
		/// </summary>
		private static void Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2Handler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jeventName, IntPtr jtargetValue)
		{
			J2CBridge bridge = null;
			try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				var eventName = J2CBridgeHelper.FromJNINativeString(bridge, jeventName);
                var target = bridge.GetObject(objectRef);
				// The emitter is looked up through the bridge's wrapper by its JNI handle, and the
				// as-cast passes null to RegisterVoidEvent when the result is not an IJavaObject.
				var emitter = bridge.Wrapper.GetObject(jtargetValue, true);
                target.RegisterVoidEvent(eventName, emitter as IJavaObject);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		/// <summary>
		/// Same steps as the void-event registration above, but the emitter goes to RegisterEvent.
		/// </summary>
		private static void Java_org_selronix_jcobridge_JCObject_registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2Handler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jeventName, IntPtr jtargetValue)
		{
			J2CBridge bridge = null;
			try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				var eventName = J2CBridgeHelper.FromJNINativeString(bridge, jeventName);
                var target = bridge.GetObject(objectRef);
				var emitter = bridge.Wrapper.GetObject(jtargetValue, true);
                target.RegisterEvent(eventName, emitter as IJavaObject);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		private static void Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2Handler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jeventName, IntPtr jtargetValue)
		{
			J2CBridge bridge = null;
			try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				var eventName = J2CBridgeHelper.FromJNINativeString(bridge, jeventName);
				// Unregistration uses the event name only; jtargetValue is not read, so the
				// emitter Java passes does not affect which registration is removed.
				bridge.GetObject(objectRef).UnregisterVoidEvent(eventName);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		/// <summary>
		/// Mirrors the void-event unregistration and calls UnregisterEvent by name, again without
		/// reading jtargetValue.
		/// </summary>
		private static void Java_org_selronix_jcobridge_JCObject_unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2Handler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef, IntPtr jeventName, IntPtr jtargetValue)
		{
			J2CBridge bridge = null;
			try
			{
				bridge = J2CBridgeHelper.Get(bridgeRef);
				if (bridge == null) throw new InvalidOperationException($"Unknown reference bridge instance number {bridgeRef}. Maybe it was removed from the garbage collector, revise your code.");

				bridge.SetJniEnv(env);
				var eventName = J2CBridgeHelper.FromJNINativeString(bridge, jeventName);
				bridge.GetObject(objectRef).UnregisterEvent(eventName);
			}
			catch (Exception ex)
			{
				ThrowException(env, ex);
			}
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}

		/// <summary>
		/// Releases the managed object tracked under objectRef in the bridge.
		/// </summary>
		private static void Java_org_selronix_jcobridge_JCObject_releaseHandler(IntPtr env, IntPtr caller, long bridgeRef, long objectRef)
		{
			J2CBridge bridge = null;
			try
            {
                bridge = J2CBridgeHelper.Get(bridgeRef);
                // Unlike every other handler, an unknown bridgeRef is not an error here: the call
                // returns quietly, and because bridge stays null the finally resets nothing.
                if (bridge == null) return;

				bridge.SetJniEnv(env);
				bridge.ReleaseObject(objectRef);
            }
            catch (Exception ex)
            {
                ThrowException(env, ex);
            }
			finally
			{
				if (bridge != null) bridge.ResetJniEnv();
			}
		}


	}
}
