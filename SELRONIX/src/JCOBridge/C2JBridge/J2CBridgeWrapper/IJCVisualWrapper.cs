using System;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    /// <summary>
    /// Interface that represent a JVisual wrapper
    /// </summary>
    public interface IJCVisualWrapper
    {
        /// <summary>
        /// The window handle of the container of the wrapper
        /// </summary>
        IntPtr ContainerHWND { get; set; }

        /// <summary>
        /// The reference object
        /// </summary>
        object ReferenceObject { get; }

        /// <summary>
        /// If <see cref="ReferenceObject"/> is a WPF object
        /// </summary>
        bool IsWPF { get; }

        /// <summary>
        /// Lock interactions with visual components
        /// </summary>
        void Lock();

        /// <summary>
        /// Release interactions with visual components
        /// </summary>
        void Release();

        /// <summary>
        /// Unlock interactions with visual components
        /// </summary>
        void Unlock();

        /// <summary>
        /// Invokes the method passed as parameter
        /// </summary>
        object Invoke(string methodName, params object[] param);
        /// <summary>
        /// Get the value of a variable from the remote object
        /// </summary>
        object Get(string fieldName);
        /// <summary>
        /// Set the value of a variable from the remote object
        /// </summary>
        void Set(string fieldName, object value);
        /// <summary>
        /// Update size of the component
        /// </summary>
        void PositionAndResize(bool isShowing, int x, int y, int width, int height);
    }
}
