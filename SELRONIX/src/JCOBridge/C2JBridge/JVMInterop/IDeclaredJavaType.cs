using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represent a declared instance of JVM type
    /// </summary>
    public interface IDeclaredJavaType : IJavaType, IDisposable
    {
        /// <summary>
        /// Create a new instance of the type using passed arguments to identify the correct constructor in declared scope, as an instance of <see cref="IDeclaredJavaObject"/>
        /// </summary> 
        IDeclaredJavaObject DeclaredNew(params object[] args);

        /// <summary>
        /// Invokes the method passed as parameter from declared <see cref="IDeclaredJavaType"/>
        /// </summary>
        object DeclaredInvoke(string methodName, params object[] args);

        /// <summary>
        /// Invokes the method passed as parameter from declared <see cref="IDeclaredJavaType"/>
        /// </summary>
        TReturn DeclaredInvoke<TReturn>(string methodName, params object[] args);

        /// <summary>
        /// Get the value of a variable from the remote type
        /// </summary>
        IJavaObject GetDeclaredField(string fieldName);

        /// <summary>
        /// Set the value of a variable from the remote type
        /// </summary>
        void SetDeclaredField(string fieldName, object val);
    }
}
