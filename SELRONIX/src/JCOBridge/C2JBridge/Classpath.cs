using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// General interface for graphic container representation
    /// </summary>
    public interface IJCGraphicContainer
    {
        /// <summary>
        /// <see cref="IJavaObject"/> managed by the remote container    
        /// </summary>
        IJavaObject RemoteContainer { get; }
        /// <summary>
        /// <see cref="IJavaObject"/> representing the remote java component 
        /// </summary>
        IJavaObject RemoteComponent { get; }
        /// <summary>
        /// The graphic object of the component
        /// </summary>
        object GraphicObject { get; }
        /// <summary>
        /// If media <see cref="GraphicObject"/> is a WPF item
        /// </summary>
        bool IsWPF { get; }
        /// <summary>
        ///  If media <see cref="GraphicObject"/> is alive
        /// </summary>        
        bool IsDetached { get; }
        /// <summary>
        /// If <see cref="RemoteContainer"/> is the one responsible to manage <see cref="RemoteComponent"/>
        /// </summary>
        bool IsRemoteManaged { get; }
    }

    /// <summary>
    /// Basic interface used from all the bridged classes that represent a remote <see cref="IJavaType"/>
    /// </summary>
    public interface IJVMBridgeBaseStatic : IJVMBridgeBase
    {
        /// <summary>
        /// Dynamic handle to the remote Java type, so members can be reached without a typed
        /// wrapper.
        /// </summary>
        object DynClazz { get; }
        /// <summary>
        /// The remote Java type itself; static bridged classes are reached through this rather than
        /// through an instance.
        /// </summary>
        IJavaType Clazz { get; }
    }

    /// <summary>
    /// Base interface for all the generated classes
    /// </summary>
    public interface IJVMBridgeDefinition
    {
        /// <summary>
        /// The name of the represented java type
        /// </summary>
        string ClassName { get; }

        /// <summary>
        /// If the type is static
        /// </summary>
        bool IsStatic { get; }

        /// <summary>
        /// If the represented class implement <see cref="IDisposable"/>
        /// </summary>
        bool IsCloseable { get; }
    }

    /// <summary>
    /// General hook interface to manager the core of the library
    /// </summary>
    public interface IJVMBridgeCore
    {
        /// <summary>
        /// Reference to the Dynamic <see cref="IJVMWrapperDirect"/>
        /// </summary>
        dynamic DynJVM { get; }
        /// <summary>
        /// Reference to <see cref="IJVMWrapperDirect"/>
        /// </summary>
        IJVMWrapperDirect JVM { get; }
        /// <summary>
        /// Reference to <see cref="IJVMWrapperManagement"/>
        /// </summary>
        IJVMWrapperManagement Management { get; }
    }

    /// <summary>
    /// General hook interface to manage initialization of the object
    /// </summary>
    internal interface ISetupJVMBridgeCore : ISetupJVMBridgeContainer
    {
        /// <summary>
        /// To setup the generated base classes
        /// </summary>
        void Initialize(params object[] args);
    }

    /// <summary>
    /// General hook interface to manage automatic definition of object in container classes
    /// </summary>
    internal interface ISetupJVMBridgeContainer
    {
        /// <summary>
        /// To setup the core of generated classes
        /// </summary>
        void SetParent(IJVMBridgeCore parent);
        /// <summary>
        /// To setup the instance of static generated classes
        /// </summary>  
        void SetInstance(IJavaObject instance);
    }

    /// <summary>
    /// General interface to initialize the data of an event bridged between Java and C#
    /// </summary>
    internal interface ICLREventDataInternal
    {
        /// <summary>
        /// Binds the event data to the listener that raised it and to the Java object that carries
        /// the event payload.
        /// </summary>
        void Initialize(ICLRListener listener, IJavaObject actionData);
    }

    /// <summary>
    /// General interface of a listener bridged between Java and C#
    /// </summary>
    public interface ICLRListener : IJVMBridgeBase, IDisposable
    {
        /// <summary>
        /// The <see cref="IJavaObject"/> of the listener
        /// </summary>
        [Obsolete("Will be removed in future versions.")]
        IJavaObject Listener { get; }
        /// <summary>
        /// The dynamic reference of the listener
        /// </summary>
        [Obsolete("Will be removed in future versions.")]
        object DynListener { get; }
    }

    /// <summary>
    /// General hook interface to manage the internal state of a <see cref="ICLRListener"/>
    /// </summary>
    internal interface ICLRListenerInternal
    {
        /// <summary>
        /// Identifies the listener; the internal core looks listeners up by this string when events
        /// arrive.
        /// </summary>
        string Key { get; }
        /// <summary>
        /// Tells whether Initialize has already bound this listener to a wrapper.
        /// </summary>
        bool Initialized { get; }
        /// <summary>
        /// Called with the event name when the Java side fires an event on this listener.
        /// </summary>
        void ActionPerformed(string eventName);
        /// <summary>
        /// Binds the listener to the wrapper that will route its events.
        /// </summary>
        void Initialize(IJVMWrapper wrapper);
        /// <summary>
        /// Releases the listener's hold on the wrapper and on its remote counterpart.
        /// </summary>
        void Release();
    }

    /// <summary>
    /// General hook interface to report internal binding exceptions
    /// </summary>
    internal interface ISetupJVMWrapperReporting
    {
        /// <summary>
        /// Holds the most recent exception raised while binding internally, so it can be read after
        /// a call returns.
        /// </summary>
        Exception LastInternalBindingException { get; set; }
        /// <summary>
        /// Clears the stored binding exception so an old failure is not reported again.
        /// </summary>
        void LastInternalBindingExceptionClean();
    }

    /// <summary>
    /// General hook interface to manage initialization of <see cref="IJavaObject"/>
    /// </summary>
    internal interface ISetupJVMWrapper : ISetupJVMWrapperReporting
    {
        /// <summary>
        /// Settings read when the JVM wrapper is set up: licence location, JDK and JVM paths, class
        /// path, options, packages and JNI tracing.
        /// </summary>
        string LicensePath { get; }
        string JDKHome { get; }
        string JVMPath { get; }
        string ClassPath { get; }
        /// <summary>
        /// Key and value pairs passed to the JVM as start-up options.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> JVMOptions { get; }
        /// <summary>
        /// Packages to import, so their types can be named without the package prefix.
        /// </summary>
        IEnumerable<string> JVMPackages { get; }
        string JNIVerbosity { get; }
        string JNIOutputFile { get; }
        /// <summary>
        /// Arguments left after the options the wrapper handles itself have been removed.
        /// </summary>
        string[] FilteredArgs { get; }
    }

    /// <summary>
    /// General interface that allows to test if an object has a reference to remote object.<br/>
    /// This interface is implemented from all objects but <see cref="IJavaArray"/> 
    /// since it is not represented as direct object instance    
    /// </summary>
    public interface IJVMBridgeBase : IJVMBridgeDefinition
    {
        /// <summary>
        /// Reference to the Dynamic <see cref="IJavaObject"/>
        /// </summary>
        dynamic DynInstance { get; }
        /// <summary>
        /// Reference to the instance of the remote object.<br/>
        /// If <see cref="IJVMBridgeBase"/> is not static <see cref="Instance"/> is not null;
        /// if <see cref="IJVMBridgeBase"/> is static <see cref="Instance"/> is null.<br/>
        /// Instance of static classes are represented by <see cref="IJVMBridgeBaseStatic.Clazz"/>
        /// </summary>
        IJavaObject Instance { get; }
    }

    /// <summary>
    /// General converter interface that brings conversion from an input type to another type
    /// </summary>
    /// <typeparam name="TIn">The input <see cref="Type"/></typeparam>
    /// <typeparam name="TOut">The output <see cref="Type"/></typeparam>
    public interface IJVMBridgeBaseConvert<TIn, TOut>
    {
        /// <summary>
        /// Converts a value of the input type into the output type.
        /// </summary>
        TOut Convert(TIn input);
    }
}
