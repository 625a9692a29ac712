/*
 * Keeps three handle tables that map numbers to wrapped CLR assemblies, types and objects, plus
 * two string-keyed registries of JVM-side and CLR-side objects, so callers outside the CLR can
 * refer to CLR values by number. Handles come from per-table counters bumped with Interlocked, and
 * each dictionary is locked with Monitor on the dictionary itself. A value is loaded or created
 * (AddReference, J2CGetType, NewObject, BoxIfNeeded) and wrapped in a JCAssembly, JCType or
 * JCObject that carries this bridge's reference and the new handle. It is later resolved through
 * GetAssembly, GetType or GetObject and dropped through the Release methods. BoxIfNeeded and
 * UnboxIfNeeded convert between such wrappers and raw values, passing primitives and strings
 * through unchanged.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Used to mimic Java implementation")]
    class J2CBridge
    {
        /// <summary>
        /// Counters start at 0 and are pre-incremented, so the first handle in each table is 1 and
        /// 0 is never issued; handles are not reused after release, and Cleanup does not reset the
        /// counters.
        /// </summary>
        long objectReferenceCounter = 0;
        long typeReferenceCounter = 0;
        long assemblyReferenceCounter = 0;

        /// <summary>
        /// Each table has its own lock, so work on objects never blocks work on types or
        /// assemblies.
        /// </summary>
        Dictionary<long, JCObject> objectsReferences = new Dictionary<long, JCObject>();
        Dictionary<long, JCType> typesReferences = new Dictionary<long, JCType>();
        Dictionary<long, JCAssembly> assembliesReferences = new Dictionary<long, JCAssembly>();
        /// <summary>
        /// Keyed by caller-chosen strings rather than counters; Dictionary.Add throws on a
        /// duplicate or null key.
        /// </summary>
        Dictionary<string, IJavaObject> jvmObjects = new Dictionary<string, IJavaObject>();
        Dictionary<string, object> clrObjects = new Dictionary<string, object>();

        /// <summary>
        /// Passed into every JCAssembly, JCType and JCObject created here, so each wrapper records
        /// which bridge issued it.
        /// </summary>
        long m_myRef;
        IntPtr m_jvmRef;

        IJVMWrapper m_wrapper;
        /// <summary>
        /// Obtained with an 'as' cast in the constructor, so it is null when the wrapper does not
        /// implement IJVMWrapperInternal, and SetJniEnv and ResetJniEnv would then throw
        /// NullReferenceException.
        /// </summary>
        IJVMWrapperInternal m_wrapperInternal;

        public IJVMWrapperInternal WrapperInternal
        {
            get
            {
                return m_wrapperInternal;
            }
        }

        public IJVMWrapper Wrapper
        {
            get
            {
                return m_wrapper;
            }
        }

        public long MyRef
        {
            get
            {
                return m_myRef;
            }
        }

        /// <summary>
        /// Does nothing when sLogger is null or not an IJavaObject; otherwise it invokes the Java
        /// method FusionLog with the message.
        /// </summary>
        internal static void EmitFusionLog(object sLogger, string msg)
        {
            var obj = sLogger as IJavaObject;
            if (obj != null)
            {
                obj.Invoke("FusionLog", msg);
            }
        }

        /// <summary>
        /// Same pattern as EmitFusionLog, but calls the Java method EventLog.
        /// </summary>
        internal static void EmitEventLog(object sLogger, string msg)
        {
            var obj = sLogger as IJavaObject;
            if (obj != null)
            {
                obj.Invoke("EventLog", msg);
            }
        }

        internal void SetJniEnv(IntPtr ptr)
        {
            WrapperInternal.SetJniEnv(ptr);
        }

        internal void ResetJniEnv()
        {
            WrapperInternal.ResetJniEnv();
        }

        /// <summary>
        /// Returns null for a handle that was never issued, already released or cleared, so callers
        /// must check the result.
        /// </summary>
        internal JCAssembly GetAssembly(long assemblyRef)
        {
            JCAssembly assembly = null;

            try
            {
                Monitor.Enter(assembliesReferences);
                assembliesReferences.TryGetValue(assemblyRef, out assembly);
            }
            finally
            {
                Monitor.Exit(assembliesReferences);
            }

            return assembly;
        }

        /// <summary>
        /// The assembly is read under the lock, but type resolution happens outside it; an unknown
        /// handle leaves assembly null and the next step throws NullReferenceException.
        /// </summary>
        internal JCType GetTypeFromAssembly(long assemblyRef, string typeName)
        {
            JCAssembly assembly = null;

            try
            {
                Monitor.Enter(assembliesReferences);
                assembliesReferences.TryGetValue(assemblyRef, out assembly);
            }
            finally
            {
                Monitor.Exit(assembliesReferences);
            }

            // Each call registers a fresh type handle even for a type already registered, so every
            // returned JCType needs its own ReleaseType.
            Type myType = assembly.MyAssemblyRef.GetType(typeName);

            return addTypeReference(myType);
        }

        internal JCType GetType(long typeRef)
        {
            JCType type = null;

            try
            {
                Monitor.Enter(typesReferences);
                typesReferences.TryGetValue(typeRef, out type);
            }
            finally
            {
                Monitor.Exit(typesReferences);
            }

            return type;
        }

        internal JCObject GetObject(long objectRef)
        {
            JCObject jco = null;

            try
            {
                Monitor.Enter(objectsReferences);
                objectsReferences.TryGetValue(objectRef, out jco);
            }
            finally
            {
                Monitor.Exit(objectsReferences);
            }

            return jco;
        }

        /// <summary>
        /// Tables are cleared one at a time under separate locks, so another thread may add entries
        /// between steps; the jvmObjects and clrObjects registries are left untouched.
        /// </summary>
        internal void Cleanup()
        {
            try
            {
                Monitor.Enter(assembliesReferences);
                assembliesReferences.Clear();
            }
            finally
            {
                Monitor.Exit(assembliesReferences);
            }

            try
            {
                Monitor.Enter(typesReferences);
                typesReferences.Clear();
            }
            finally
            {
                Monitor.Exit(typesReferences);
            }

            try
            {
                Monitor.Enter(objectsReferences);
                objectsReferences.Clear();
            }
            finally
            {
                Monitor.Exit(objectsReferences);
            }
        }

        /// <summary>
        /// The handle is taken with Interlocked before the lock, which keeps it unique, so the
        /// later Add cannot collide with an existing key.
        /// </summary>
        protected JCAssembly addAssemblyReference(Assembly obj)
        {
            long reference = Interlocked.Increment(ref assemblyReferenceCounter);
            JCAssembly jca = new JCAssembly(m_myRef, reference, obj);
            try
            {
                Monitor.Enter(assembliesReferences);
                assembliesReferences.Add(reference, jca);
            }
            finally
            {
                Monitor.Exit(assembliesReferences);
            }
            return jca;
        }

        /// <summary>
        /// Dictionary.Remove on a missing key returns false, so releasing an unknown or
        /// already-released handle is a silent no-op.
        /// </summary>
        protected void releaseAssemblyReference(long reference)
        {
            try
            {
                Monitor.Enter(assembliesReferences);
                assembliesReferences.Remove(reference);
            }
            finally
            {
                Monitor.Exit(assembliesReferences);
            }
        }

        protected JCType addTypeReference(Type obj)
        {
            long reference = Interlocked.Increment(ref typeReferenceCounter);
            JCType jct = new JCType(m_myRef, reference, obj);
            try
            {
                Monitor.Enter(typesReferences);
                typesReferences.Add(reference, jct);
            }
            finally
            {
                Monitor.Exit(typesReferences);
            }
            return jct;
        }

        protected void releaseTypeReference(long reference)
        {
            try
            {
                Monitor.Enter(typesReferences);
                typesReferences.Remove(reference);
            }
            finally
            {
                Monitor.Exit(typesReferences);
            }
        }

        protected JCObject addObjectReference(object obj)
        {
            long reference = Interlocked.Increment(ref objectReferenceCounter);
            JCObject jco =  new JCObject(m_myRef, reference, obj);
            try
            {
                Monitor.Enter(objectsReferences);
                objectsReferences.Add(reference, jco);
            }
            finally
            {
                Monitor.Exit(objectsReferences);
            }
            return jco;
        }

        protected void releaseObjectReference(long reference)
        {
            try
            {
                Monitor.Enter(objectsReferences);
                objectsReferences.Remove(reference);
            }
            finally
            {
                Monitor.Exit(objectsReferences);
            }
        }

        /// <summary>
        /// reference becomes m_myRef, the bridge identifier copied into every wrapper it creates.
        /// </summary>
        public J2CBridge(IJVMWrapper wrapper, long reference, IntPtr jreference)
        {
            m_myRef = reference;
            m_jvmRef = jreference;
            m_wrapper = wrapper;
            m_wrapperInternal = m_wrapper as IJVMWrapperInternal;
        }

        public void Release()
        {

        }

        /// <summary>
        /// A zero pointer is ignored; otherwise the Java object is wrapped through the wrapper and
        /// handed to JCLogger.
        /// </summary>
        public void RegisterLogger(IntPtr jlogger)
        {
            if (jlogger == IntPtr.Zero) return;
            JCLogger.RegisterLogger(Wrapper.GetObject(jlogger, true));
        }

        /// <summary>
        /// Rejects null or empty input before passing the path to AssemblyFactoryResolverHelper.
        /// </summary>
        public void AddPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Cannot be null or empty", "path");
            }

            AssemblyFactoryResolverHelper.AddRepository(path);
        }

        public JCAssembly AddReference(string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentException("Cannot be null or empty", "assemblyName");
            }

            // Assembly.Load takes an assembly display name and throws if it cannot be found; each
            // call yields a new handle.
            Assembly obj = Assembly.Load(assemblyName);

            return addAssemblyReference(obj);
        }

        public JCType J2CGetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentException("Cannot be null or empty", "typeName");
            }

            // Passing true makes Type.GetType throw when the type is not found instead of
            // returning null; names outside mscorlib or the calling assembly must be
            // assembly-qualified.
            Type obj = Type.GetType(typeName, true);

            return addTypeReference(obj);
        }

        /// <summary>
        /// A second registration under the same key throws ArgumentException; call
        /// UnregisterJVMObject first to replace an entry.
        /// </summary>
        public void RegisterJVMObject(string key, IJavaObject obj)
        {
            try
            {
                Monitor.Enter(jvmObjects);
                jvmObjects.Add(key, obj);
            }
            finally
            {
                Monitor.Exit(jvmObjects);
            }
        }

        /// <summary>
        /// Removing a key that is not present does nothing.
        /// </summary>
        public void UnregisterJVMObject(string key)
        {
            try
            {
                Monitor.Enter(jvmObjects);
                jvmObjects.Remove(key);
            }
            finally
            {
                Monitor.Exit(jvmObjects);
            }
        }

        public void RegisterCLRObject(string key, object obj)
        {
            try
            {
                Monitor.Enter(clrObjects);
                clrObjects.Add(key, obj);
            }
            finally
            {
                Monitor.Exit(clrObjects);
            }
        }

        public void UnregisterCLRObject(string key)
        {
            try
            {
                Monitor.Enter(clrObjects);
                clrObjects.Remove(key);
            }
            finally
            {
                Monitor.Exit(clrObjects);
            }
        }

        /// <summary>
        /// Returns null when the key is not registered.
        /// </summary>
        public IJavaObject GetJVMObject(string key)
        {
            IJavaObject obj = null;

            try
            {
                Monitor.Enter(jvmObjects);
                jvmObjects.TryGetValue(key, out obj);
            }
            finally
            {
                Monitor.Exit(jvmObjects);
            }

            return obj;
        }

        /// <summary>
        /// The stored value is boxed on every read, so a non-primitive object gets a new object
        /// handle per call that the caller must release; a missing key yields null.
        /// </summary>
        public object GetCLRObject(string key)
        {
            object obj = null;

            try
            {
                Monitor.Enter(clrObjects);
                clrObjects.TryGetValue(key, out obj);
            }
            finally
            {
                Monitor.Exit(clrObjects);
            }

            return BoxIfNeeded(obj);
        }

        /// <summary>
        /// Converts element by element, keeping the length and order of the input.
        /// </summary>
        public object[] UnboxIfNeeded(params object[] objs)
        {
            List<object> newParam = new List<object>();
            foreach (var obj in objs)
            {
                object unboxed = UnboxIfNeeded(obj);
                newParam.Add(unboxed);
            }
            return newParam.ToArray();
        }

        /// <summary>
        /// Only an exact JCObject is replaced, by its MyObjectRef; the primitive branch and the
        /// final branch both return the value unchanged, and a subclass of JCObject fails the exact
        /// type test and passes through.
        /// </summary>
        public object UnboxIfNeeded(object obj)
        {
            if (obj == null) return obj;
            var objectType = obj.GetType();
            if (objectType == typeof(Boolean) || objectType == typeof(Byte) ||
                objectType == typeof(Char) ||
                objectType == typeof(Int16) || objectType == typeof(Int32) ||
                objectType == typeof(Int64) ||
                objectType == typeof(Single) ||
                objectType == typeof(Double) ||
                objectType == typeof(String))
            {
                return obj;
            }
            else if (objectType == typeof(JCObject))
            {
                return ((JCObject)obj).MyObjectRef;
            }
            else
            {
                return obj;
            }
        }

        /// <summary>
        /// Boxes element by element, keeping the length and order of the input.
        /// </summary>
        public object[] BoxIfNeeded(params object[] objs)
        {
            List<object> newParam = new List<object>();
            foreach (var obj in objs)
            {
                object boxed = BoxIfNeeded(obj);
                newParam.Add(boxed);
            }
            return newParam.ToArray();
        }

        /// <summary>
        /// Type checks are exact, so values such as SByte, UInt32, Decimal or an enum fall through
        /// and are registered as objects. For example, 42 (Int32) comes back as 42, while a
        /// List&lt;int&gt; becomes a JCObject with the next handle, say 5.
        /// </summary>
        public object BoxIfNeeded(object obj)
        {
            if (obj == null) return obj;
            var objectType = obj.GetType();
            if (objectType == typeof(Boolean) || objectType == typeof(Byte) ||
                objectType == typeof(Char) ||
                objectType == typeof(Int16) || objectType == typeof(Int32) ||
                objectType == typeof(Int64) ||
                objectType == typeof(Single) ||
                objectType == typeof(Double) ||
                objectType == typeof(String))
            {
                return obj;
            }
            else if (obj is Type)
            {
                return addTypeReference(obj as Type);
            }
            else
            {
                return addObjectReference(obj);
            }
        }

        public JCObject NewObject(long typeRef, IntPtr jparams)
        {
            // An unknown type handle makes GetType return null, so reading MyTypeRef throws
            // NullReferenceException.
            Type myType = GetType(typeRef).MyTypeRef;
            // The JNI array is converted by J2CBridgeHelper, which is given this bridge.
            object[] myParams = J2CBridgeHelper.FromJNINativeArray(this, jparams);

            return NewObject(myType, myParams);
        }

        public JCObject NewObject(string typeString, params object[] variableArgs)
        {
            if (string.IsNullOrEmpty(typeString))
                throw new ArgumentException("Cannot be null or empty", "typeString");

            // Throws when the type name cannot be resolved, as in J2CGetType.
            Type myTypeRef = Type.GetType(typeString, true);

            return NewObject(myTypeRef, variableArgs);
        }

        public JCObject NewObject(Type type, params object[] param)
        {
            JCLogger.EmitEventLog(string.Format("Creating object for {0}", type));

            // Activator.CreateInstance chooses the constructor matching the argument types, throws
            // MissingMethodException when none fits, and wraps constructor exceptions in
            // TargetInvocationException.
            object newObject = Activator.CreateInstance(type, param);

            return addObjectReference(newObject);
        }

        public JCObject NewVisualObject(string typeName)
        {
            // JCVisualWrapper is resolved by its assembly-qualified name in C2JBridgeDesktop and
            // receives typeName as its constructor argument; this throws when that assembly cannot
            // be loaded.
            object newObject = Activator.CreateInstance(Type.GetType("SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper.JCVisualWrapper, C2JBridgeDesktop", true), typeName);
            return addObjectReference(newObject);
        }

        /// <summary>
        /// Public entry points below delegate to the protected release helpers, which ignore
        /// unknown handles.
        /// </summary>
        public void ReleaseAssembly(long assemblyRef)
        {
            releaseAssemblyReference(assemblyRef);
        }

        public void ReleaseType(long typeRef)
        {
            releaseTypeReference(typeRef);
        }

        public void ReleaseObject(long objectRef)
        {
            releaseObjectReference(objectRef);
        }
    }
}
