using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Runtime;
using System.Text;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// Base class for <see cref="Exception"/> extensions.
    /// </summary>
    /// <remarks>
    /// For each <see cref="Exception"/> defined in <see cref="JCOBridge"/>, please suffix the name with <b>"Exception"</b>.
    /// </remarks>
    /// <typeparam name="TException">The <see cref="Type"/> of the managed <see cref="JVMBridgeException{TException}"/></typeparam>
    public abstract class JVMBridgeException<TException> : JVMBridgeException where TException : JVMBridgeException
    {
        /// <summary>
        /// Creates an object of <see cref="JVMBridgeException"/> 
        /// </summary>
        public JVMBridgeException() : base()
        {
        }

        /// <summary>
        /// Converts <paramref name="jException"/> to <typeparamref name="TException"/>
        /// </summary>
        /// <param name="jException"><see cref="JavaException"/> to convert to <see cref="JVMBridgeException"/></param>
        /// <returns>Returns the correct instance of <typeparamref name="TException"/></returns>
        /// <exception cref="ArgumentException"></exception>
        public static TException Convert(JavaException jException)
        {
            // The exception type is created through its parameterless constructor, so every
            // TException must have one; its ClassName is then read to check the match.
            TException result = (TException)Activator.CreateInstance(typeof(TException));
            // A Java exception of another class is refused instead of being wrapped under a
            // misleading .NET type.
            if (result.ClassName != jException.JavaExceptionClass)
            {
                throw new ArgumentException(string.Format(@"jException has class {0} while {1} manages {2}", jException.JavaExceptionClass, typeof(TException), result.ClassName));
            }

            // The message and stack trace are copied onto the base fields so the .NET exception
            // reports the Java text instead of its own.
            result._message = jException.Message;

            StringBuilder sb = new StringBuilder();
            // Each Java frame becomes one line, so the stored trace keeps the Java frame order.
            foreach (string line in jException.JavaStackTrace)
            {
                sb.AppendLine(line);
            }

            result._StackTrace = sb.ToString();

            return result;
        }
    }
}
