namespace SELRONIX.JCOBridge.C2JBridge.JVMInterop
{
    /// <summary>
    /// Interface that represent the management methods of JniWrapper 
    /// </summary>
    public interface IJVMWrapperManagement
    {
        /// <summary>
        /// Register an instance in the CLR side, object references are never dismissed by JVM side
        /// </summary>
        void RegisterCLRGlobal(string key, object obj);

        /// <summary>
        /// Release an instance in the CLR side, object references are never dismissed by JVM side
        /// </summary>
        void UnregisterCLRGlobal(string key);

        /// <summary>
        /// Get an instance in the JVM side, object references are never dismissed by JVM side
        /// </summary>
        IJavaObject GetJVMGlobal(string key);

        /// <summary>
        /// Get an instance in the CLR side, object references are never dismissed by JVM side
        /// </summary>
        object GetCLRGlobal(string key);

        /// <summary>
        /// Initializes a <see cref="ICLRListener"/>
        /// </summary>
        void InitializeListener(ICLRListener listener);

        /// <summary>
        /// Gets a <see cref="ICLRListener"/> passing an <see cref="IJavaObject"/>
        /// </summary>
        ICLRListener GetListener(IJavaObject eventListener);

        /// <summary>
        /// Release a <see cref="ICLRListener"/>
        /// </summary>        
        void ReleaseListener(ICLRListener listener);

        /// <summary>
        /// Creates an instance of <see cref="IJCGraphicContainer"/> that represents a graphic component
        /// </summary>
        /// <param name="className">Name of the class to initialize</param>
        /// <param name="isWPF">True if the component will be used as Windows WPF component, false if it will be Windows Forms</param>
        IJCGraphicContainer GetJCGraphicContainer(string className, bool isWPF);

        /// <summary>
        /// Creates an instance of <see cref="IJCGraphicContainer"/> that represents a graphic component
        /// </summary>
        /// <param name="isWPF">True if the component will be used as Windows WPF component, false if it will be Windows Forms</param>
        IJCGraphicContainer GetJCGraphicContainer(IJavaObject graphicObject, bool isWPF);

        /// <summary>
        /// Release a <see cref="IJCGraphicContainer"/>
        /// </summary>        
        void ReleaseJCGraphicContainer(IJCGraphicContainer container);
    }
}
