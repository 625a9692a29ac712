using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// Base class for JVMBridge use
    /// </summary>
    public abstract class JVMBridgeBase : DynamicObject, IJVMBridgeBase, ISetupJVMBridgeContainer
    {
        /// <summary>
        /// Shared by every Wraps overload, every JVMBridgeBase&lt;TClass&gt;.New and every
        /// JVMBridgeBase&lt;TClass&gt;.prepareClazz, so wrapping and class preparation are
        /// serialized across all closed generic types.
        /// </summary>
        internal static readonly object prepareClazzLock = new object();
        /// <summary>
        /// Set only while prepareClazzLock is held; it tells the JVMBridgeBase&lt;TClass&gt;
        /// constructor to skip creating a Java object because the caller will attach one itself.
        /// </summary>
        internal static bool preparingClazz = false;

        /// <summary>
        /// Stays null until SetParent runs, so DynJVM, JVM and Management throw
        /// NullReferenceException on an instance that was never given a parent.
        /// </summary>
        IJVMBridgeCore _parent;
        /// <summary>
        /// Exposes the instance of the <see cref="IJavaObject"/> class
        /// </summary>
        public dynamic DynInstance => Instance;
        /// <summary>
        /// Exposes the instance of the <see cref="IJavaObject"/> class
        /// </summary>
        public IJavaObject Instance { get; protected set; }
        /// <summary>
        /// Returns false, because this object is dynamic
        /// </summary>
        public virtual bool IsStatic { get { return false; } }
        /// <summary>
        /// Returns always false
        /// </summary>
        public virtual bool IsCloseable { get { return false; } }
        /// <summary>
        /// Expose the <see cref="IJVMWrapperDirect"/> object related to the JVM where the instance is created
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public dynamic DynJVM => _parent.DynJVM;
        /// <summary>
        /// Expose the <see cref="IJVMWrapperDirect"/> object related to the JVM where the instance is created
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IJVMWrapperDirect JVM => _parent.JVM;

        /// <summary>
        /// Expose the <see cref="IJVMWrapperManagement"/> object related to the JVM where the instance is created
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IJVMWrapperManagement Management => _parent.Management;

        /// <summary>
        /// The fully qualified name of the class managed by <see cref="JVMBridgeBase"/>
        /// </summary>
        public abstract string ClassName { get; }
        /// <summary>
        /// Executes the main class managed by <see cref="JVMBridgeBase"/>
        /// </summary>
        /// <typeparam name="T">The <see langword="class"/> of the elements of <paramref name="args"/></typeparam>
        /// <param name="args">An array <typeparamref name="T"/> of parameters</param>
        public abstract void Execute<T>(params T[] args);

        /// <summary>
        /// Called by the Wraps overloads and JVMBridgeBase&lt;TClass&gt;.New right after
        /// Activator.CreateInstance, before SetInstance.
        /// </summary>
        void ISetupJVMBridgeContainer.SetParent(IJVMBridgeCore parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Explicit implementation keeps the setter off the public surface; the Wraps overloads use
        /// it to attach an existing Java object to a freshly created wrapper.
        /// </summary>
        void ISetupJVMBridgeContainer.SetInstance(IJavaObject instance)
        {
            Instance = instance;
        }
        /// <summary>
        /// if <see cref="IsCloseable"/> is <see langword="true"/> then invoke the internal "close" method of the <see cref="IJavaObject"/> contained in the class
        /// </summary>
        public virtual void Dispose()
        {
            // Skipped when Instance is null, so disposing a wrapper that never received a Java
            // object does not throw.
            if (IsCloseable && (Instance != null)) IExecute("close");
        }

        /// <summary>
        /// Override of <see cref="object.ToString()"/> invoking directly internal "toString" method
        /// </summary>
        /// <returns>The object returned by the execution of the internal "toString" method</returns>
        public override string ToString()
        {
            // Goes through IJavaObject rather than string so ToPrimitive performs the conversion;
            // without an instance it falls back to the .NET type name.
            if (Instance != null) return IExecute<IJavaObject>("toString").ToPrimitive<string>();
            else return base.ToString();
        }
        /// <summary>
        /// Override of <see cref="object.Equals(object)"/> and if both objects are valid class internally invoking "equals" method
        /// </summary>
        public override bool Equals(object obj)
        {
            // When both sides are bridge wrappers the underlying Java objects are compared, so two
            // wrappers around equal Java objects are Equals.
            if (obj is JVMBridgeBase)
            {
                // Passing another wrapper whose Instance is null sends a null argument to the Java
                // equals method.
                if (Instance != null) return (bool)IExecute("equals", (obj as JVMBridgeBase).Instance);
                else return base.Equals(obj);
            }
            // Any other argument, including null, is handed to the Java equals method as is; the
            // result is cast to bool.
            if (Instance != null) return (bool)IExecute("equals", obj);
            return base.Equals(obj);
        }
        /// <summary>
        /// Override of <see cref="object.GetHashCode"/> invoking directly internal "hashCode" method
        /// </summary>
        /// <returns>The object returned by the execution of the internal "hashCode" method</returns>
        public override int GetHashCode()
        {
            // The Java hashCode result is cast to int, which keeps GetHashCode consistent with the
            // Java-based Equals above.
            if (Instance != null) return (int)IExecute("hashCode");
            else return base.GetHashCode();
        }
        /// <summary>
        /// Executes internally the method <paramref name="methodName"/> on the <see cref="IJavaObject"/> instance created.
        /// </summary>
        /// <param name="methodName">The method name to be executed</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An <see cref="object"/> as reurned by executed method, or null if nothing is returned.</returns>
        public object IExecute(string methodName, params object[] args)
        {
            // Guard shared by every instance call, so a wrapper without a Java object fails with
            // InvalidOperationException instead of NullReferenceException.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Arguments go through ToNative first, so wrapper arguments reach the JVM as their
            // Java objects.
            return Instance.Invoke(methodName, args.ToNative());
        }
        /// <summary>
        /// Executes internally the method <paramref name="methodName"/> on the <see cref="IJavaObject"/> instance created.
        /// </summary>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <param name="methodName">The method name to be executed</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An TReturn as reurned by executed method, or null if nothing is returned.</returns>
        public TReturn IExecute<TReturn>(string methodName, params object[] args)
        {
            // The guard repeats here because the wrapper-typed branch below calls Wraps rather
            // than Instance.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Wrapper return types get the raw Java result wrapped into TReturn; any other type is
            // converted by Invoke<TReturn>.
            if (typeof(IJVMBridgeBase).IsAssignableFrom(typeof(TReturn)))
            {
                // A null result or a result that is not an IJavaObject becomes default(TReturn).
                return Wraps<TReturn>(IExecute(methodName, args) as IJavaObject);
            }
            else return Instance.Invoke<TReturn>(methodName, args.ToNative());
        }
        /// <summary>
        /// Executes internally the method <paramref name="methodName"/> on the <see cref="IJavaObject"/> instance created.
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of return object</typeparam>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <param name="methodName">The method name to be executed</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An TReturn as reurned by executed method, or null if nothing is returned.</returns>
        public TReturn IExecute<TNewClass, TReturn>(string methodName, params object[] args) where TNewClass : IJVMBridgeBase, TReturn
        {
            // The guard repeats here because the wrapper-typed branch below calls Wraps rather
            // than Instance.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // The test is on TReturn, not on TNewClass; TNewClass is only used as the concrete
            // type to create.
            if (typeof(IJVMBridgeBase).IsAssignableFrom(typeof(TReturn)))
            {
                // TNewClass is instantiated and returned as TReturn; interfaces are resolved
                // through JCOBridge.GetWrapper.
                return Wraps<TNewClass, TReturn>(IExecute(methodName, args) as IJavaObject);
            }
            else return Instance.Invoke<TReturn>(methodName, args.ToNative());
        }
        /// <summary>
        /// Executes internally the method <paramref name="methodName"/> on the <see cref="IJavaObject"/> instance created.
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of return object</typeparam>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <typeparam name="TConverter">Converter of returned object</typeparam>
        /// <param name="methodName">The method name to be executed</param>
        /// <param name="args">An array of parameters to be passed to method</param>
        /// <returns>An TReturn as returned by executed method, or null if nothing is returned.</returns>
        public TReturn IExecute<TNewClass, TReturn, TConverter>(string methodName, params object[] args) where TNewClass : IJVMBridgeBase, TReturn where TConverter : IJVMBridgeBaseConvert<TNewClass, TReturn>, new()
        {
            // The guard repeats here because the wrapper-typed branch below calls Wraps rather
            // than Instance.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // The converter is used only when TReturn is a wrapper type; otherwise TConverter is
            // ignored and Invoke<TReturn> converts the value.
            if (typeof(IJVMBridgeBase).IsAssignableFrom(typeof(TReturn)))
            {
                // A null Java result is wrapped as default and still reaches the converter, which
                // must accept that.
                return new TConverter().Convert(Wraps<TNewClass>(IExecute(methodName, args) as IJavaObject));
            }
            else return Instance.Invoke<TReturn>(methodName, args.ToNative());
        }

#pragma warning disable CS1591
        #region DynamicObject
        /// <summary>
        /// Sealed so derived wrappers cannot change how the dynamic binder resolves members.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override IEnumerable<string> GetDynamicMemberNames()
        {
            // The base DynamicObject implementation is kept, so no Java member names are
            // enumerated.
            return base.GetDynamicMemberNames();
        }
        /// <summary>
        /// Sealed so the meta-object stays the DynamicObject default, which routes each operation
        /// to the Try overrides below.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override DynamicMetaObject GetMetaObject(System.Linq.Expressions.Expression parameter)
        {
            // Returning the base meta-object is what makes the Try overrides below reachable from
            // dynamic call sites.
            return base.GetMetaObject(parameter);
        }
        /// <summary>
        /// Each Try override forwards the dynamic operation to the Java instance; this one handles
        /// binary operators.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryBinaryOperation(BinaryOperationBinder binder, object arg, out object result)
        {
            // Each Try override throws instead of returning false when no Java object is attached,
            // so the binder never falls back silently.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on the IJavaObject implementation deriving from DynamicObject; otherwise the
            // cast yields null and the call throws NullReferenceException.
            return (Instance as DynamicObject).TryBinaryOperation(binder, arg, out result);
        }

        /// <summary>
        /// Forwards dynamic conversions such as explicit casts on a dynamic variable to the Java
        /// instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryConvert(ConvertBinder binder, out object result)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TryConvert(binder, out result);
        }

        /// <summary>
        /// Forwards dynamic instance creation to the Java instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryCreateInstance(CreateInstanceBinder binder, object[] args, out object result)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TryCreateInstance(binder, args, out result);
        }

        /// <summary>
        /// Forwards dynamic index deletion to the Java instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryDeleteIndex(DeleteIndexBinder binder, object[] indexes)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TryDeleteIndex(binder, indexes);
        }

        /// <summary>
        /// Forwards dynamic member deletion to the Java instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryDeleteMember(DeleteMemberBinder binder)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TryDeleteMember(binder);
        }

        /// <summary>
        /// Forwards dynamic index reads to the Java instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TryGetIndex(binder, indexes, out result);
        }

        /// <summary>
        /// Forwards dynamic member reads, so Java fields are reached through the wrapper.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TryGetMember(binder, out result);
        }

        /// <summary>
        /// Forwards invoking the wrapper itself as a delegate to the Java instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryInvoke(InvokeBinder binder, object[] args, out object result)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TryInvoke(binder, args, out result);
        }

        /// <summary>
        /// Forwards dynamic method calls, so any Java method can be called on the wrapper by name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TryInvokeMember(binder, args, out result);
        }

        /// <summary>
        /// Forwards dynamic index writes to the Java instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TrySetIndex(binder, indexes, value);
        }

        /// <summary>
        /// Forwards dynamic member writes to the Java instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TrySetMember(binder, value);
        }

        /// <summary>
        /// Forwards unary operators to the Java instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool TryUnaryOperation(UnaryOperationBinder binder, out object result)
        {
            // Throws when no Java object is attached.
            if (Instance == null) throw new InvalidOperationException("Instance is null.");
            // Depends on Instance deriving from DynamicObject.
            return (Instance as DynamicObject).TryUnaryOperation(binder, out result);
        }
        #endregion
#pragma warning restore CS1591

        /// <summary>
        /// Get the wrapped object from an instance of <see cref="IJavaObject"/>
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of return object</typeparam>
        /// <param name="javaObject">The instance of <see cref="IJavaObject"/> to be used to create the class</param>
        /// <returns>An instance of <typeparamref name="TNewClass"/> if the conversion is possible, otherwise an exception is thrown</returns>
        public static TNewClass Wraps<TNewClass>(IJavaObject javaObject)
        {
            // The lock is reentrant, so the nested Wraps(Type, IJavaObject) call on the same
            // thread takes it again without blocking.
            lock (prepareClazzLock)
            {
                // The finally resets preparingClazz even on early return or exception, so later
                // constructors are not left skipping initialization.
                try
                {
                    // A missing or Java-null object yields default(TNewClass) with no wrapper
                    // created.
                    if (javaObject == null || javaObject.IsNull) return default;

                    // Interfaces cannot be instantiated, so they are swapped for the wrapper class
                    // that JCOBridge.GetWrapper returns.
                    Type type = typeof(TNewClass);
                    if (type.IsInterface)
                    {
                        // Only interfaces are remapped; concrete types are instantiated as given.
                        type = JCOBridge.GetWrapper(type);
                    }
                    // The cast throws InvalidCastException if the created wrapper is not a
                    // TNewClass. Returned while the lock is still held; the finally then clears
                    // preparingClazz.
                    return (TNewClass)Wraps(type, javaObject);
                }
                finally
                {
                    // Clears preparingClazz even if the nested call has already done so, which is
                    // harmless under the lock.
                    preparingClazz = false;
                }
            }
        }
        /// <summary>
        /// Get the wrapped object from an instance of <see cref="IJavaObject"/>
        /// </summary>
        /// <param name="type">The new <see langword="class"/> of return object, it can be an <see langword="interface"/> too</param>
        /// <param name="javaObject">The instance of <see cref="IJavaObject"/> to be used to create the class</param>
        /// <returns>An instance of <typeparamref name="TNewClass"/> if the conversion is possible, otherwise <see langword="null"/>. An exception is thrown in case <paramref name="type"/> is <see langword="null"/>  or <see cref="IJVMBridgeBase"/> is no more supported</returns>
        public static IJVMBridgeBase Wraps(Type type, IJavaObject javaObject)
        {
            // Serialized with class preparation so preparingClazz cannot be seen by the wrong
            // constructor.
            lock (prepareClazzLock)
            {
                // The finally resets preparingClazz whether CreateInstance succeeds, throws or
                // returns early.
                try
                {
                    // The type is checked before the Java object, so a null type throws even when
                    // javaObject is null.
                    if (type == null) throw new ArgumentNullException(nameof(type));
                    // A missing or Java-null object returns null without creating anything.
                    if (javaObject == null || javaObject.IsNull) return null;
                    // An interface is swapped for the wrapper class registered for it.
                    if (type.IsInterface) type = JCOBridge.GetWrapper(type);

                    // Must be set before CreateInstance so the JVMBridgeBase<TClass> constructor
                    // returns early instead of creating a new Java object.
                    preparingClazz = true;
                    // Requires a public parameterless constructor; the "as" cast turns an
                    // incompatible type into null for the check below.
                    IJVMBridgeBase retVal = Activator.CreateInstance(type) as IJVMBridgeBase;
                    // Rejects types that do not implement IJVMBridgeBase.
                    if (retVal == null) throw new ArgumentException(String.Format("Type {0} does not support interface IJVMBridgeBase", type));
                    // A type that implements IJVMBridgeBase but not ISetupJVMBridgeContainer gives
                    // null here and fails on the next line.
                    ISetupJVMBridgeContainer retValContainer = retVal as ISetupJVMBridgeContainer;
                    // The parent is always the global bridge, never the caller's own parent.
                    retValContainer.SetParent(JCOBridge.Global);
                    // SetInstance attaches the existing Java object in place of the one the
                    // constructor skipped.
                    retValContainer.SetInstance(javaObject);
                    // Returned while the lock is still held; the finally then clears
                    // preparingClazz.
                    return retVal;
                }
                finally
                {
                    // Clears preparingClazz so later direct constructions create their own Java
                    // objects.
                    preparingClazz = false;
                }
            }
        }

        /// <summary>
        /// Get the wrapped returned value from an instance of <see cref="IJavaObject"/>
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of return object</typeparam>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <param name="javaObject">The instance of <see cref="IJavaObject"/> to be used to create the class</param>
        /// <returns>An instance of <typeparamref name="TReturn"/> if conversion is possible, otherwise an exception is thrown</returns>
        public static TReturn Wraps<TNewClass, TReturn>(IJavaObject javaObject)
        {
            // Reentrant lock; the nested Wraps<TReturn>(Type, IJavaObject) call takes it again on
            // the same thread.
            lock (prepareClazzLock)
            {
                // The finally resets preparingClazz on every exit path.
                try
                {
                    // A missing or Java-null object yields default(TReturn).
                    if (javaObject == null || javaObject.IsNull) return default;

                    // TNewClass chooses the class to create; TReturn is only the type the result
                    // is cast to.
                    Type type = typeof(TNewClass);
                    if (type.IsInterface)
                    {
                        // Only interfaces are remapped; concrete types are instantiated as given.
                        type = JCOBridge.GetWrapper(type);
                    }
                    // The nested call performs creation, parent and instance setup under the same
                    // lock; its result is returned while the lock is still held.
                    return Wraps<TReturn>(type, javaObject);
                }
                finally
                {
                    // Clears preparingClazz so later direct constructions create their own Java
                    // objects.
                    preparingClazz = false;
                }
            }
        }
        /// <summary>
        /// Get the wrapped returned value from an instance of <see cref="IJavaObject"/>
        /// </summary>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <param name="type">The new <see langword="class"/> of return object, it can be an <see langword="interface"/> too</param>
        /// <param name="javaObject">The instance of <see cref="IJavaObject"/> to be used to create the class</param>
        /// <returns>An instance of <typeparamref name="TReturn"/> if the conversion is possible, otherwise <see langword="default"/>. An exception is thrown in case <paramref name="type"/> is <see langword="null"/>  or <see cref="IJVMBridgeBase"/> is no more supported</returns>
        public static TReturn Wraps<TReturn>(Type type, IJavaObject javaObject)
        {
            // Serialized with class preparation so preparingClazz cannot be seen by the wrong
            // constructor.
            lock (prepareClazzLock)
            {
                // The finally resets preparingClazz on every exit path.
                try
                {
                    // The type is checked before the Java object, so a null type throws even when
                    // javaObject is null.
                    if (type == null) throw new ArgumentNullException(nameof(type));
                    // A missing or Java-null object yields default(TReturn).
                    if (javaObject == null || javaObject.IsNull) return default;
                    // An interface is swapped for the wrapper class registered for it.
                    if (type.IsInterface) type = JCOBridge.GetWrapper(type);

                    // Must be set before CreateInstance so the JVMBridgeBase<TClass> constructor
                    // skips creating its own Java object.
                    preparingClazz = true;
                    // Requires a public parameterless constructor; the "as" cast turns an
                    // incompatible type into null for the check below.
                    IJVMBridgeBase wrapped = Activator.CreateInstance(type) as IJVMBridgeBase;
                    // Rejects types that do not implement IJVMBridgeBase.
                    if (wrapped == null) throw new ArgumentException(String.Format("Type {0} does not support interface IJVMBridgeBase", type));
                    // A type without ISetupJVMBridgeContainer gives null here and fails on the
                    // next line.
                    ISetupJVMBridgeContainer wrappedContainer = wrapped as ISetupJVMBridgeContainer;
                    // The parent is always the global bridge.
                    wrappedContainer.SetParent(JCOBridge.Global);
                    // SetInstance attaches the existing Java object in place of the one the
                    // constructor skipped.
                    wrappedContainer.SetInstance(javaObject);

                    // Throws InvalidCastException if the created type is not a TReturn. Returned
                    // while the lock is still held.
                    return (TReturn)wrapped;
                }
                finally
                {
                    // Clears preparingClazz so later direct constructions create their own Java
                    // objects.
                    preparingClazz = false;
                }
            }
        }

        /// <summary>
        /// Get the wrapped object from an instance of <see cref="IJavaObject"/>
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of return object</typeparam>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <typeparam name="TConverter">The converter class</typeparam>
        /// <param name="javaObject">The instance of <see cref="IJavaObject"/> to be used to create the class</param>
        /// <returns>An instance of <typeparamref name="TReturn"/> if the conversion is possible, otherwise an exception is thrown</returns>
        public static TReturn Wraps<TNewClass, TReturn, TConverter>(IJavaObject javaObject) where TNewClass : IJVMBridgeBase where TConverter : IJVMBridgeBaseConvert<TNewClass, TReturn>, new()
        {
            // Serialized with class preparation so preparingClazz cannot be seen by the wrong
            // constructor.
            lock (prepareClazzLock)
            {
                // The finally resets preparingClazz on every exit path.
                try
                {
                    // A null or Java-null object does not skip the converter: Convert receives
                    // default(TNewClass) and decides the result.
                    if (javaObject == null || javaObject.IsNull) return new TConverter().Convert(default);

                    // Must be set before CreateInstance so the JVMBridgeBase<TClass> constructor
                    // skips creating its own Java object.
                    preparingClazz = true;
                    // TNewClass chooses the class to create and is the type the converter
                    // receives.
                    Type type = typeof(TNewClass);
                    if (type.IsInterface)
                    {
                        // Only interfaces are remapped; concrete types are instantiated as given.
                        type = JCOBridge.GetWrapper(type);
                    }
                    // A direct cast is used here, so an incompatible type throws
                    // InvalidCastException instead of the ArgumentException used elsewhere.
                    var instance = (TNewClass)Activator.CreateInstance(type);
                    // A type without ISetupJVMBridgeContainer gives null here and fails on the
                    // next line.
                    ISetupJVMBridgeContainer instanceContainer = instance as ISetupJVMBridgeContainer;
                    // The parent is always the global bridge.
                    instanceContainer.SetParent(JCOBridge.Global);
                    // SetInstance attaches the existing Java object in place of the one the
                    // constructor skipped.
                    instanceContainer.SetInstance(javaObject);
                    // A new converter is created for every call; TConverter must not rely on state
                    // kept between calls.
                    return new TConverter().Convert(instance);
                }
                finally
                {
                    // Clears preparingClazz so later direct constructions create their own Java
                    // objects.
                    preparingClazz = false;
                }
            }
        }

        /// <summary>
        /// Get the wrapped object from an instance of <see cref="IJavaObject"/>
        /// </summary>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <typeparam name="TConverter">The converter class</typeparam>
        /// <param name="type">The new <see langword="class"/> of return object, it can be an <see langword="interface"/> too</param>
        /// <param name="javaObject">The instance of <see cref="IJavaObject"/> to be used to create the class</param>
        /// <returns>An instance of <typeparamref name="TReturn"/> if the conversion is possible, otherwise an exception is thrown</returns>
        public static TReturn Wraps<TReturn, TConverter>(Type type, IJavaObject javaObject) where TConverter : IJVMBridgeBaseConvert<object, TReturn>, new()
        {
            // Serialized with class preparation so preparingClazz cannot be seen by the wrong
            // constructor.
            lock (prepareClazzLock)
            {
                // The finally resets preparingClazz on every exit path.
                try
                {
                    // The type is checked before the Java object, so a null type throws even when
                    // javaObject is null.
                    if (type == null) throw new ArgumentNullException(nameof(type));
                    // A null or Java-null object still goes through the converter, which then
                    // receives null.
                    if (javaObject == null || javaObject.IsNull) return new TConverter().Convert(null);
                    // An interface is swapped for the wrapper class registered for it.
                    if (type.IsInterface) type = JCOBridge.GetWrapper(type);

                    // Must be set before CreateInstance so the JVMBridgeBase<TClass> constructor
                    // skips creating its own Java object.
                    preparingClazz = true;
                    // Requires a public parameterless constructor; the "as" cast turns an
                    // incompatible type into null for the check below.
                    var instance = Activator.CreateInstance(type) as IJVMBridgeBase;
                    // Rejects types that do not implement IJVMBridgeBase.
                    if (instance == null) throw new ArgumentException(String.Format("Type {0} does not support interface IJVMBridgeBase", type));
                    (instance as ISetupJVMBridgeContainer).SetParent(JCOBridge.Global);
                    (instance as ISetupJVMBridgeContainer).SetInstance(javaObject);
                    // A new converter is created for every call; TConverter must not rely on state
                    // kept between calls.
                    return new TConverter().Convert(instance);
                }
                finally
                {
                    // Clears preparingClazz so later direct constructions create their own Java
                    // objects.
                    preparingClazz = false;
                }
            }
        }

        /// <summary>
        /// Used to instantiate a new class. Deprecated use <see cref="IExecute(string, object[])"/>
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of the returned object</typeparam>
        /// <param name="methodName">The method name to be executed to retrieve new instance</param>
        /// <param name="args">An array of parameters</param>
        /// <returns>The new instance of the <typeparamref name="TNewClass"/> class</returns>
        [Obsolete("Use IExecute instead", true)]
        public TNewClass New<TNewClass>(string methodName, params object[] args)
        {
            // Marked obsolete as an error, so callers cannot compile against it.
            return Wraps<TNewClass>(IExecute<IJavaObject>(methodName, args));
        }
        /// <summary>
        /// Used to instantiate a new class. Deprecated use <see cref="IExecute{TReturn}(string, object[])"/>
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of the returned object</typeparam>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <param name="methodName">The method name to be executed to retrieve new instance</param>
        /// <param name="args">An array of parameters</param>
        /// <returns>The new instance of the <typeparamref name="TReturn"/> class</returns>
        [Obsolete("Use IExecute instead", true)]
        public TReturn New<TNewClass, TReturn>(string methodName, params object[] args) where TNewClass : IJVMBridgeBase, TReturn
        {
            // Marked obsolete as an error, so callers cannot compile against it.
            return Wraps<TNewClass, TReturn>(IExecute<IJavaObject>(methodName, args));
        }
        /// <summary>
        /// Used to instantiate a new class. Deprecated use <see cref="IExecute{TReturn}(string, object[])"/>
        /// </summary>
        /// <typeparam name="TNewClass">The new <see langword="class"/> of the returned object</typeparam>
        /// <typeparam name="TReturn">The return <see langword="class"/></typeparam>
        /// <typeparam name="TConverter">The converter class to be used</typeparam>
        /// <param name="methodName">The method name to be executed to retrieve new instance</param>
        /// <param name="args">An array of parameters</param>
        /// <returns>The new instance of the <typeparamref name="TReturn"/> class</returns>
        [Obsolete("Use IExecute instead", true)]
        public TReturn New<TNewClass, TReturn, TConverter>(string methodName, params object[] args) where TNewClass : IJVMBridgeBase where TConverter : IJVMBridgeBaseConvert<TNewClass, TReturn>, new()
        {
            // The Java object is wrapped as TNewClass before the converter sees it; a null result
            // reaches Convert as default.
            return new TConverter().Convert(Wraps<TNewClass>(IExecute<IJavaObject>(methodName, args)));
        }
    }
}
