/*
 * Holds one option string and its extra-info pointer; both are set once in the constructor and can
 * only be read afterwards.
 */
using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// One option handed to JNI_CreateJavaVM
    /// </summary>
    internal class JavaOption
    {
        /// <summary>
        /// When extraInfo is omitted, it is IntPtr.Zero.
        /// </summary>
        public JavaOption(string optionString, IntPtr extraInfo = default)
        {
            OptionString = optionString;
            ExtraInfo = extraInfo;
        }

        public string OptionString { get; }

        public IntPtr ExtraInfo { get; }
    }
}
