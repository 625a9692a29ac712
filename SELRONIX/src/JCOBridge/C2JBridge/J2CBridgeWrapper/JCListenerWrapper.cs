/*
 * Connects the native J2CBridge library's listener callbacks to managed listeners.
 * CallbackInitializer stores the JVM wrapper in static fields, wraps two static handlers in
 * delegates and passes them to the initCallback export of the library for the running process
 * architecture. Native code then calls the raise handler with a key and an event name; the key is
 * resolved to a registered listener, which gets ActionPerformed. The release handler resolves the
 * key the same way and passes the listener to ReleaseListener.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
	internal class JCListenerWrapper : JCCommonWrapper
    {
		private const string J2CBridgeEntryPoint = "JCListener_initCallback";
        private static IJVMWrapper JVMWrapper;
        private static IJVMWrapperInternalJni JVMWrapperInternalJni;
        private static IJVMWrapperInternalCore JVMWrapperInternalCore;

		/// <summary>
		/// All four imports bind the same export name in differently named libraries; P/Invoke
		/// loads a library only on its first call, so only the one picked by the switch below has
		/// to be present.
		/// </summary>
		[DllImport("J2CBridge_x86", EntryPoint = J2CBridgeEntryPoint)]
		private static extern void J2CBridge_x86_initCallback(Java_org_selronix_jcobridge_JCListener_raiseEventNative p1, Java_org_selronix_jcobridge_JCListener_releaseNative p2);
		[DllImport("J2CBridge_x64", EntryPoint = J2CBridgeEntryPoint)]
		private static extern void J2CBridge_x64_initCallback(Java_org_selronix_jcobridge_JCListener_raiseEventNative p1, Java_org_selronix_jcobridge_JCListener_releaseNative p2);
		[DllImport("J2CBridge_Arm", EntryPoint = J2CBridgeEntryPoint)]
		private static extern void J2CBridge_Arm_initCallback(Java_org_selronix_jcobridge_JCListener_raiseEventNative p1, Java_org_selronix_jcobridge_JCListener_releaseNative p2);
		[DllImport("J2CBridge_Arm64", EntryPoint = J2CBridgeEntryPoint)]
		private static extern void J2CBridge_Arm64_initCallback(Java_org_selronix_jcobridge_JCListener_raiseEventNative p1, Java_org_selronix_jcobridge_JCListener_releaseNative p2);

		private delegate void Java_org_selronix_jcobridge_JCListener_raiseEventNative(IntPtr env, IntPtr caller, IntPtr key, IntPtr jeventName);
		private delegate void Java_org_selronix_jcobridge_JCListener_releaseNative(IntPtr env, IntPtr caller, IntPtr key);

		/// <summary>
		/// Kept in static fields so the delegates stay reachable while native code holds the
		/// function pointers made from them; a collected delegate would leave those pointers
		/// dangling.
		/// </summary>
		private static Java_org_selronix_jcobridge_JCListener_raiseEventNative p1;
		private static Java_org_selronix_jcobridge_JCListener_releaseNative p2;

		public static void CallbackInitializer(IJVMWrapper wrapper)
		{
			JVMWrapper = wrapper;
			// Both as-casts give null when the wrapper lacks the interface, and the handlers
			// dereference these fields, so the wrapper must implement both and this method must
			// run before native code raises any callback.
			JVMWrapperInternalJni = JVMWrapper as IJVMWrapperInternalJni;
            JVMWrapperInternalCore = JVMWrapper as IJVMWrapperInternalCore;


            p1 = new Java_org_selronix_jcobridge_JCListener_raiseEventNative(Java_org_selronix_jcobridge_JCListener_raiseEventNativeHandler);
			p2 = new Java_org_selronix_jcobridge_JCListener_releaseNative(Java_org_selronix_jcobridge_JCListener_releaseNativeHandler);

            switch (RuntimeInformation.ProcessArchitecture)
			{
				case Architecture.X86:J2CBridge_x86_initCallback(p1, p2); break;
				case Architecture.X64: J2CBridge_x64_initCallback(p1, p2); break;
				case Architecture.Arm: J2CBridge_Arm_initCallback(p1, p2); break;
				case Architecture.Arm64:J2CBridge_Arm64_initCallback(p1, p2); break;
				default: throw new InvalidOperationException($"Unable to find entry point for {RuntimeInformation.ProcessArchitecture}. Check installation or contact vendor.");
			}

		}

		static void Java_org_selronix_jcobridge_JCListener_raiseEventNativeHandler(IntPtr env, IntPtr caller, IntPtr key, IntPtr jeventName)
		{
			var name = JVMWrapperInternalJni.JniWrapper.GetString(key);
			var eventName = JVMWrapperInternalJni.JniWrapper.GetString(jeventName);
            // An unknown key, or a listener that is not ICLRListenerInternal, gives null, and the
            // event is then dropped without error.
            var target = JVMWrapperInternalCore.GetListener(name) as ICLRListenerInternal;
			target?.ActionPerformed(eventName);
        }
		static void Java_org_selronix_jcobridge_JCListener_releaseNativeHandler(IntPtr env, IntPtr caller, IntPtr key)
		{
			var name = JVMWrapperInternalJni.JniWrapper.GetString(key);
			var target = JVMWrapperInternalCore.GetListener(name) as ICLRListenerInternal;
			if (target != null)
			{
				JVMWrapper.ReleaseListener(target as ICLRListener);
            }
		}
	}
}
