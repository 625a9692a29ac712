/*
 * Wraps java.lang.Throwable to read an exception's message, cause and stack trace from .NET, using
 * method IDs resolved once in the constructor. For the stack trace, the array is unpacked by
 * JavaType.TakeArray and each StackTraceElement is turned into text with JObjectClass.ToString.
 * Each element's local reference is then deleted, so a deep trace does not pile up local
 * references.
 */
using System;
using System.Linq;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop.CoreClassProxies
{
    /// <summary>
    /// Proxy of java.lang.Throwable
    /// </summary>
    internal class JThrowableClass : IDisposable
    {
        protected readonly IJniWrapper _vm;
        readonly IntPtr _getMessage, _getCause, _getStackTrace;

        public JThrowableClass(IJniWrapper vm)
        {
            _vm = vm;
            IntPtr cls = _vm.FindClass("java/lang/Throwable");
            _getMessage = _vm.GetMethodID(cls, "getMessage", "()Ljava/lang/String;");
            _getCause = _vm.GetMethodID(cls, "getCause", "()Ljava/lang/Throwable;");
            _getStackTrace = _vm.GetMethodID(cls, "getStackTrace", "()[Ljava/lang/StackTraceElement;");
        }

        public string GetMessage(IntPtr throwable) => JavaType.TakeString(_vm, _vm.CallObjectMethod(throwable, _getMessage));

        /// <summary>
        /// The cause as a local reference, zero when there is none
        /// </summary>
        public IntPtr GetCause(IntPtr throwable) => _vm.CallObjectMethod(throwable, _getCause);

        /// <summary>
        /// One line per frame, StackTraceElement.toString, innermost first
        /// </summary>
        public string[] GetStackTrace(IntPtr throwable) => JavaType.TakeArray(_vm, _vm.CallObjectMethod(throwable, _getStackTrace)).Select(e => { string frame = _vm.JObjectClass.ToString(e); _vm.DeleteLocalRef(e); return frame; }).ToArray();

        public void Dispose() { }
    }
}
