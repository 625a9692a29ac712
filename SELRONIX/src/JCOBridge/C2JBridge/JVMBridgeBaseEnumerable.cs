using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System.Collections;
using System.Collections.Generic;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// <see cref="IEnumerator"/> wrapper based on <see cref="IJavaObject"/>
    /// </summary>
    public class JVMBridgeBaseEnumerator : IEnumerator
    {
        /// <summary>
        /// The Java iterator object; it is not checked for null, so a null object fails on the
        /// first MoveNext.
        /// </summary>
        IJavaObject _refObj;
        /// <summary>
        /// Per-enumerator lock; it serializes MoveNext with reads of Current on the same enumerator
        /// only.
        /// </summary>
        object locker = new object();
        /// <summary>
        /// Create an instance of <see cref="JVMBridgeBaseEnumerator"/>
        /// </summary>
        /// <param name="refObj">The <see cref="IJavaObject"/> handled</param>
        public JVMBridgeBaseEnumerator(IJavaObject refObj) { _refObj = refObj; }
        /// <summary>
        /// Null before the first MoveNext and after the end is reached.
        /// </summary>
        object _current;
        /// <summary>
        /// Returns the raw Java value, not a wrapper.
        /// </summary>
        object IEnumerator.Current { get { lock (locker) { return _current; } } }

        /// <summary>
        /// Releases all used resources
        /// </summary>
        public virtual void Dispose() { }
        /// <summary>
        /// Advances the enumerator to the next element of the collection mapping standard methods of Java "hasNext" and "next"
        /// </summary>
        /// <returns><see langword="true"/> if the enumerator was successfully advanced to the next element; <see langword="false"/> if the enumerator has passed the end of the collection.</returns>
        public bool MoveNext()
        {
            // hasNext and next run under one lock so another thread cannot advance the iterator
            // between them.
            lock (locker)
            {
                // Cleared first so Current reads null after the end instead of keeping the last
                // element.
                _current = null;
                // Each step makes two JVM calls, hasNext and next.
                if ((bool)_refObj.Invoke("hasNext"))
                {
                    // Stored as returned, without conversion.
                    _current = _refObj.Invoke("next");
                    // Returns true only after the element is stored.
                    return true;
                }
                else return false;
            }
        }
        /// <summary>
        /// Do nothing
        /// </summary>
        public virtual void Reset() { }
    }

    /// <summary>
    /// <see cref="IEnumerator"/> template wrapper based on <see cref="IJavaObject"/>
    /// </summary>
    /// <typeparam name="TObject">The <see langword="class"/> of elements it handles</typeparam>
    public class JVMBridgeBaseEnumerator<TObject> : JVMBridgeBaseEnumerator, IEnumerator<TObject> where TObject : IJVMBridgeBase, new()
    {
        /// <summary>
        /// Create an instance of <see cref="JVMBridgeBaseEnumerator{TObject}"/>
        /// </summary>
        /// <param name="refObj">The <see cref="IJavaObject"/> handled</param>
        public JVMBridgeBaseEnumerator(IJavaObject refObj) : base(refObj) { }
        /// <summary>
        /// Wraps again on every read, so each access to Current builds a new TObject; a Java null
        /// gives default(TObject).
        /// </summary>
        TObject IEnumerator<TObject>.Current => JVMBridgeBase.Wraps<TObject>((this as IEnumerator).Current as IJavaObject);
    }

    /// <summary>
    /// <see cref="IEnumerable"/> wrapper based on <see cref="IJavaObject"/>
    /// </summary>
    /// <typeparam name="TClass">The method <see langword="class"/> used to retrieve the list, it should expose internal <see langword="iterator()"/> method</typeparam>
    public abstract class JVMBridgeBaseEnumerable<TClass> : JVMBridgeBase<TClass>, IEnumerable
        where TClass : JVMBridgeBase, new()
    {
        /// <summary>
        /// Explicit implementation; each call asks Java for a fresh iterator, so each enumeration
        /// starts over.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Reset does nothing, so enumerating again needs a new enumerator from here.
            return new JVMBridgeBaseEnumerator(IExecute("iterator") as IJavaObject);
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        protected JVMBridgeBaseEnumerable() : base() { }
    }

    /// <summary>
    /// <see cref="IEnumerable{TObject}"/> wrapper based on <see cref="IJavaObject"/>
    /// </summary>
    /// <typeparam name="TClass">The method <see langword="class"/> used to retrieve the list, it should expose internal <see langword="iterator()"/> method</typeparam>
    /// <typeparam name="TObject">The <see langword="class"/> of elements it handles</typeparam>
    public abstract class JVMBridgeBaseEnumerable<TClass, TObject> : JVMBridgeBaseEnumerable<TClass>, IEnumerable<TObject>
        where TClass : JVMBridgeBase, new()
        where TObject : IJVMBridgeBase, new()
    {
        /// <summary>
        /// Get an <see cref="IEnumerator{T}"/> handling <typeparamref name="TObject"/>
        /// </summary>
        /// <returns>Retuens an <see langword="interface"/> of <see cref="IEnumerator{T}"/> whose implementation is described by<see cref="JVMBridgeBaseEnumerator{TObject}"/></returns>
        public IEnumerator<TObject> GetEnumerator()
        {
            // Elements are wrapped as TObject only when read through Current.
            return new JVMBridgeBaseEnumerator<TObject>(IExecute("iterator") as IJavaObject);
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        protected JVMBridgeBaseEnumerable() : base() { }
    }
}
