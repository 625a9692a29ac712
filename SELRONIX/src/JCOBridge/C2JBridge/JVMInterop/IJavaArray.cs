using System.Collections;

namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represent a JVM object representing an array.<br/>    
    /// </summary>
    public interface IJavaArray : IJavaObjectBase, IEnumerable
    {
        /// <summary>
        /// Get the length of the array
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Get the value of an index of the array
        /// </summary>
        object Get(int index);
        /// <summary>
        /// Set the value of an index of the array
        /// </summary>
        void Set(int index, object value);
    }
}
