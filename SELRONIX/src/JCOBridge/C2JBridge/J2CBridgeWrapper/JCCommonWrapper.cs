using System;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    /// <summary>
    /// Base of the wrappers whose callbacks Java reaches through the native library
    /// </summary>
    internal class JCCommonWrapper
    {
        /// <summary>
        /// Raises <paramref name="e"/> in Java as a JCNativeException (J2CBridgeHelper.ThrowException); the callback then returns to Java, which sees it
        /// </summary>
        internal static void ThrowException(IntPtr env, Exception e)
        {
            try
            {
                J2CBridgeHelper.ThrowException(e);
            }
            catch
            {
                // Nothing can be reported from here: the callback returns to Java anyway
            }
        }
    }
}
