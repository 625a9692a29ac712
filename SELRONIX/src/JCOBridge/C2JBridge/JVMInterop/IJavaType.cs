using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represent a JVM type
    /// </summary>
    public interface IJavaType : IDisposable
    {
        /// <summary>
        /// Check if the type can be converted in a C# primitive type
        /// </summary>
        bool IsPrimitiveConvertible { get; }

        /// <summary>
        /// Check if the type is an array
        /// </summary>
        bool IsArray { get; }

        /// <summary>
        /// Get the name of the type
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Get JNI Class name
        /// </summary>
        string JniClassName { get; }

        /// <summary>
        /// Get a reference to the super class of this type
        /// </summary>
        IJavaType SuperClass { get; }

        /// <summary>
        /// Create a new instance of the type using passed arguments to identify the correct constructor, as an instance of <see cref="IJavaObject"/>
        /// </summary> 
        IJavaObject New(params object[] args);

        /// <summary>
        /// Invokes the method passed as parameter
        /// </summary>
        object Invoke(string methodName, params object[] args);

        /// <summary>
        /// Invokes the method passed as parameter
        /// </summary>
        TReturn Invoke<TReturn>(string methodName, params object[] args);

        /// <summary>
        /// Get the value of a variable from the remote type
        /// </summary>
        object GetField(string fieldName);

        /// <summary>
        /// Get the value of a variable from the remote type
        /// </summary>
        TReturn GetField<TReturn>(string fieldName);

        /// <summary>
        /// Set the value of a variable from the remote type
        /// </summary>
        void SetField(string fieldName, object val);
    }
}
