using System;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represent a JVM object instance
    /// </summary>
    public interface IJavaObjectBase
    {
        /// <summary>
        /// Get the pointer to the JNI variable
        /// </summary>
        IntPtr Pointer { get; }

        /// <summary>
        /// Get JNI Class name
        /// </summary>
        string JniClassName { get; }

        /// <summary>
        /// Get the <see cref="IJavaType"/> the object instance represent
        /// </summary>
        IJavaType JVMType { get; }

        /// <summary>
        /// Convert the <see cref="IJavaObjectBase"/> in the corresponding C# object
        /// </summary>
        object ToPrimitive();

        /// <summary>
        /// Convert the <see cref="IJavaObjectBase"/> in the corresponding C# object type <typeparamref name="T"/>
        /// </summary>
        T ToPrimitive<T>();

        /// <summary>
        /// Convert a java array <see cref="IJavaObjectBase"/> in the corresponding C# primitive array, while it is not a java array it will returns null.<br/>
        /// To check if an object is an array use the <see href="JVMType.IsArray"/> property
        /// </summary> 
        object ToArray();
    }
}
