using SELRONIX.JCOBridge.C2JBridge.JVMInterop.JniInterface;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    /// <summary>
    /// Base of the wrappers whose callbacks Java reaches through the native library
    /// </summary>
    internal class JCCommonWrapper
    {
        const string JCNativeExceptionClass = "org/selronix/jcobridge/JCNativeException";
        const string RuntimeExceptionClass = "java/lang/RuntimeException";

        /// <summary>
        /// Raises <paramref name="e"/> in Java on <paramref name="env"/>; the callback then returns to Java, which sees the exception
        /// </summary>
        /// <remarks>It uses the raw JNI function table of <paramref name="env"/>: the checked calls of the JNI wrapper would turn the pending exception back into a .NET one.
        /// The message is the one read back by the JNI wrapper when the exception reaches .NET again.</remarks>
        internal static void ThrowException(IntPtr env, Exception e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"CLRExceptionFromJVM [{e.GetType().FullName}]");
                sb.AppendLine(e.Message);
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    sb.AppendLine($"{inner.GetType().FullName}: {inner.Message}");
                }
                var jniEnv = Marshal.PtrToStructure<JniEnv>(env);
                // A failure leaves its own exception pending: it is cleared before the fallback
                if (!throwNew(env, jniEnv, JCNativeExceptionClass, sb.ToString()))
                {
                    jniEnv.GetDelegate<ExceptionClear>()(env);
                    throwNew(env, jniEnv, RuntimeExceptionClass, sb.ToString());
                }
            }
            catch
            {
                // Nothing can be reported from here: the callback returns to Java anyway
            }
        }

        /// <summary>
        /// ThrowNew needs a constructor taking the message: without it the JVM would raise its own NoSuchMethodError
        /// </summary>
        static bool throwNew(IntPtr env, JniEnv jniEnv, string className, string message)
        {
            var clazz = jniEnv.GetDelegate<FindClass>()(env, className);
            if (clazz == IntPtr.Zero) return false;
            try
            {
                return jniEnv.GetDelegate<GetMethodID>()(env, clazz, "<init>", "(Ljava/lang/String;)V") != IntPtr.Zero
                    && jniEnv.GetDelegate<ThrowNew>()(env, clazz, message) == 0;
            }
            finally
            {
                jniEnv.GetDelegate<DeleteLocalRef>()(env, clazz);
            }
        }
    }
}
