using System;
using System.Collections.Generic;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// An exception raised in the JVM: its Java class, message and stack trace, with its Java cause as inner exception
    /// </summary>
    public class JavaException : Exception
    {
        internal JavaException(string javaExceptionClass, string message, string[] stackTrace, JavaException cause = null)
            : base(message, cause)
        {
            JavaExceptionClass = javaExceptionClass;
            JavaStackTrace = stackTrace ?? new string[0];
        }

        /// <summary>
        /// The name of the Java class of the exception
        /// </summary>
        public string JavaExceptionClass { get; }

        /// <summary>
        /// The lines of the Java stack trace
        /// </summary>
        public IEnumerable<string> JavaStackTrace { get; }
    }
}
