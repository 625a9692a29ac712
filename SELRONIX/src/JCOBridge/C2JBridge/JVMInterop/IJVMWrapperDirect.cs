namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represent the JniWrapper exposure varibles and methods 
    /// </summary>
    public interface IJVMWrapperDirect
    {
        /// <summary>
        /// Imports a package in the set available for <see cref="IJavaType"/> loaders
        /// </summary>
        /// <remarks>Enables usage of unique <see cref="IJavaType.Name"/> that belongs to the packageName</remarks>
        void ImportPackage(string packageName);

        /// <summary>
        /// Get an instance of <see cref="IJavaObject"/> passing the JNI reference
        /// </summary>
        IJavaObjectBase GetObject(System.IntPtr jniRef, bool setGlobal);

        /// <summary>
        /// Convert an object in the JVM <see cref="System.IntPtr"/> value
        /// </summary> 
        System.IntPtr ConvertObject(object param);

        /// <summary>
        /// Get an instance of <see cref="IJavaType"/> passing full name of the Java type
        /// </summary>
        /// <param name="className">The full name of the type</param>
        IJavaType GetClass(string className);

        /// <summary>
        /// Create a new instance of the type using passed arguments to identify the correct constructor, as an instance of <see cref="IJavaObject"/>
        /// </summary> 
        IJavaObjectBase New(string className, params object[] args);

        /// <summary>
        /// Create a new instance of an array using passed arguments as elements to bring, as an instance of <see cref="IJavaObject"/>
        /// </summary> 
        IJavaArray NewArray(string baseClass, params object[] elements);

        /// <summary>
        /// Create a new instance of an array using passed arguments as elements to bring, as an instance of <see cref="IJavaObject"/>
        /// </summary> 
        IJavaArray NewArray<TArrayType>(params TArrayType[] elements);
    }
}
