/*
 * Connects events raised by Java listener objects to .NET event handlers. CLRListener registers a
 * wrapper under a unique key and creates the Java listener of ClassName with that key. It also
 * keeps a map from action names to handlers. When ActionPerformed arrives with an event name, the
 * listener re-initializes that handler's CLRListenerEventArgs with its own Java instance and then
 * invokes the handler. The args build a CLREventData, or a subclass, which reads event data and
 * extra data by calling methods on that Java instance; return data is read and written on the same
 * object.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SELRONIX.JCOBridge.C2JBridge
{
    public class CLREventData
    {
        /// <summary>
        /// May be null; then the properties below return null, false or 0 without calling into
        /// Java.
        /// </summary>
        IJavaObject actionReference;


        public CLREventData(IJavaObject reference) { actionReference = reference; }
        
        public virtual object EventData
        {
            get
            {
                return (actionReference != null) ? actionReference.Invoke("getEventData") : null;
            }
        }
        
        /// <summary>
        /// Same value as EventData, typed dynamic so that its members resolve at run time.
        /// </summary>
        public dynamic DynEventData
        {
            get
            {
                return EventData;
            }
        }

        public bool HasExtraData
        {
            get
            {
                // The && short-circuits, so with a null reference hasExtraData is never invoked.
                return actionReference != null && (bool)(actionReference.Invoke("hasExtraData"));
            }
        }

        public int ExtraDataLength
        {
            get
            {
                // The Java result is unboxed straight to int; with no reference the length is 0.
                return (actionReference != null) ? (int)(actionReference.Invoke("extraDataLength")) : 0;
            }
        }

        public IJavaArray ExtraData
        {
            get
            {
                // HasExtraData is checked first, so extraData is only requested when the Java side
                // reports some. Each read makes fresh Invoke calls.
                if (HasExtraData)
                {
                    return actionReference.Invoke("extraData") as IJavaArray;
                }
                return null;
            }
        }

        public object DynExtraData
        {
            get
            {
                if (HasExtraData)
                {
                    return actionReference.Invoke("extraData");
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the element at index, or null when there is no extra data, when the element is
        /// not an IJavaObject, or when it is a Java null. Only the upper bound is checked here:
        /// with ExtraDataLength 3, index 3 throws with the message "Maximum value can be 2".
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (HasExtraData)
                {
                    if (index >= ExtraDataLength)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Maximum value can be {0}", ExtraDataLength - 1));
                    }
                    IJavaObject retVal = (actionReference.Invoke("extraData") as IJavaArray).Get(index) as IJavaObject;
                    if (retVal != null && !retVal.IsNull)
                    {
                        return retVal;
                    }
                }
                return null;
            }
        }
    }

    public class CLREventData<TObject> : CLREventData
    {
        /// <summary>
        /// Computed once in the constructor, so TypedEventData does not repeat the reflection test
        /// on every read.
        /// </summary>
        private readonly bool tObjectIsIJVMBridgeBase;
        private readonly Type tObjectType = typeof(TObject);

        public CLREventData(IJavaObject actionReference) : base(actionReference) {
            tObjectIsIJVMBridgeBase = typeof(IJVMBridgeBase).IsAssignableFrom(tObjectType);
        }

        
        /// <summary>
        /// Bridge types are built around the Java object with Wraps; any other TObject goes through
        /// Convert.
        /// </summary>
        public virtual TObject TypedEventData
        {
            get
            {
                if (tObjectIsIJVMBridgeBase)
                {
                    return JVMBridgeBase.Wraps<TObject>(EventData as IJavaObject);
                }
                return EventData.Convert<TObject>();
            }
        }

        /// <summary>
        /// Uses the same lookup and upper-bound rule as the indexer, then types the result: a
        /// bridge type is wrapped and anything else is converted. Returns default(TReturn) when
        /// there is no extra data, or when the element is null or not an IJavaObject.
        /// </summary>
        public TReturn GetAt<TReturn>(int index)
        {
            if (HasExtraData)
            {
                if (index >= ExtraDataLength)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Maximum value can be {0}", ExtraDataLength - 1));
                }
                IJavaObject retVal = ExtraData.Get(index) as IJavaObject;
                if (retVal != null && !retVal.IsNull)
                {
                    if (typeof(IJVMBridgeBase).IsAssignableFrom(typeof(TReturn)))
                    {
                        return JVMBridgeBase.Wraps<TReturn>(retVal);
                    }
                    return retVal.Convert<TReturn>();
                }
            }
            return default;
        }
    }

    /// <summary>
    /// One instance is created per handler at registration and reused for every event of that
    /// action. Initialize replaces Listener and EventData each time, so handlers should not hold on
    /// to them across events.
    /// </summary>
    public class CLRListenerEventArgs<TDataClass> : EventArgs, ICLREventDataInternal where TDataClass : CLREventData
    {
        void ICLREventDataInternal.Initialize(ICLRListener listener, IJavaObject actionData)
        {
            Listener = listener;
            // TDataClass needs a constructor taking one IJavaObject, or CreateInstance throws
            // here.
            EventData = Activator.CreateInstance(typeof(TDataClass), actionData) as TDataClass;
        }

        public ICLRListener Listener { get; private set; }

        public TDataClass EventData { get; private set; }

        /// <summary>
        /// Bridge objects are replaced by their Java Instance before being handed to setReturnData;
        /// other values pass through as given.
        /// </summary>
        public void SetReturnValue(object value)
        {
            object toSet = value;
            if (value is IJVMBridgeBase)
            {
                toSet = (value as IJVMBridgeBase).Instance;
            }
            Listener.Instance.Invoke("setReturnData", toSet);
        }

        /// <summary>
        /// Reads getReturnData from the same Java listener instance that SetReturnValue writes to.
        /// </summary>
        public TReturn GetReturnValue<TReturn>()
        {
            if (typeof(IJVMBridgeBase).IsAssignableFrom(typeof(TReturn)))
            {
                return JVMBridgeBase.Wraps<TReturn>(Listener.Instance.Invoke("getReturnData") as IJavaObject);
            }
            return Listener.Instance.Invoke("getReturnData").Convert<TReturn>();
        }
    }

    public class CLRListener : ICLRListener, ICLRListenerInternal
    {
        public class CLRListenerWrapper
        {
            ICLRListenerInternal listenerInternal;
            internal CLRListenerWrapper(ICLRListener listener)
            {
                listenerInternal = listener as ICLRListenerInternal;
            }

            public void ActionPerformed(string eventName)
            {
                listenerInternal.ActionPerformed(eventName);
            }
        }

        /// <summary>
        /// Static and shared by every listener, so keys run CLRListener_1, CLRListener_2 and so on
        /// across the process.
        /// </summary>
        static long index;
        string key;
        IJVMWrapper Wrapper;
        bool _Initialized;
        CLRListenerWrapper listenerWrapper;

        [Obsolete("Will be removed in future versions. Use ClassName instead")]
        public virtual string JniClass => null;

        public virtual string ClassName => JniClass;

        /// <summary>
        /// Read in the base constructor, before any derived constructor body runs, so an override
        /// must not depend on derived fields. Dispose also releases only when this is true.
        /// </summary>
        public virtual bool AutoInit => true;

        public CLRListener()
        {
            if (AutoInit) JCOBridge.Global.Management.InitializeListener(this);
        }

        struct eventHandlerData
        {
            public Delegate handler;
            public object handlerData;
        }
        
        IDictionary<string, eventHandlerData> ActionMapper = new Dictionary<string, eventHandlerData>();

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the action is already mapped. Plain handlers
        /// store no args object and are invoked with null as their EventArgs.
        /// </summary>
        protected void AddEventHandler(string action, EventHandler handler)
        {
            eventHandlerData data = new eventHandlerData { handler = handler, handlerData = null };
            ActionMapper.Add(action, data);
        }

        protected void AddEventHandler<TDataClass>(string action, EventHandler<CLRListenerEventArgs<TDataClass>> handler) where TDataClass : CLREventData
        {
            eventHandlerData data = new eventHandlerData { handler = handler, handlerData = new CLRListenerEventArgs<TDataClass>() };
            ActionMapper.Add(action, data);
        }

        [Obsolete("Will be removed in future versions.")]
        public IJavaObject Listener => Instance;

        [Obsolete("Will be removed in future versions.")]
        public dynamic DynListener => DynInstance;

        public bool IsStatic => false;

        public bool IsCloseable => false;

        public IJavaObject Instance { get; private set; }

        public dynamic DynInstance => Instance;

        public void Dispose()
        {
            if (AutoInit) this.ReleaseListener();
        }

        void ICLRListenerInternal.ActionPerformed(string eventName)
        {
            // Any exception, the missing-handler one included, is caught below and not passed back
            // to the caller.
            try
            {
                eventHandlerData actionHandler;
                if (!ActionMapper.TryGetValue(eventName, out actionHandler)) throw new InvalidOperationException(string.Format("Missing event handler for {0}", eventName));
                if (actionHandler.handler != null)
                {
                    // The listener's own Java Instance is the action data, so CLREventData reads
                    // getEventData and extraData from it.
                    if (actionHandler.handlerData != null) (actionHandler.handlerData as ICLREventDataInternal).Initialize(this, Instance);
                    actionHandler.handler.DynamicInvoke(new object[] { this, actionHandler.handlerData });
                }
            }
            catch
            {

            }
        }

        string ICLRListenerInternal.Key => key;

        bool ICLRListenerInternal.Initialized => _Initialized;

        void ICLRListenerInternal.Initialize(IJVMWrapper wrapper)
        {
            // The value Increment returns is this listener's own, even when another listener
            // increments index at the same time.
            long listenerIndex = System.Threading.Interlocked.Increment(ref index);
            Wrapper = wrapper;
            key = string.Format("CLRListener_{0}", listenerIndex);
            listenerWrapper = new CLRListenerWrapper(this);
            // The wrapper is registered under the key before New, which receives the same key.
            // Initialized becomes true only after both calls succeed.
            Wrapper.RegisterCLRGlobal(key, listenerWrapper);
            Instance = Wrapper.New(ClassName, key) as IJavaObject;
            _Initialized = true;
        }

        void ICLRListenerInternal.Release()
        {
            // Reverses Initialize: the key is unregistered, the Java object is told to release,
            // and the references are dropped so that Initialized reads false.
            Wrapper.UnregisterCLRGlobal(key);
            Instance.Invoke("release");
            Wrapper = null;
            Instance = null;
            _Initialized = false;
        }
    }
}
