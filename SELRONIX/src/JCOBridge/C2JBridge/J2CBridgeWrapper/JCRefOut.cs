/*
 * Holds the .NET value of a ref or out argument next to two Java-side objects; the value is
 * settable so a call's result can be stored back.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    internal class JCRefOut
    {
        object m_refOutObj;
        IJavaObject m_jRefOutObj;
        IJavaObject m_jReflectedObj;

        internal JCRefOut(object refObj, IJavaObject jReflectedObj, IJavaObject jRefObj)
        {
            m_refOutObj = refObj;
            m_jReflectedObj = jReflectedObj;
            m_jRefOutObj = jRefObj;
        }

        public object MyRefOutObj
        {
            get { return m_refOutObj; }
            set { m_refOutObj = value; }
        }
        public IJavaObject MyJRefOutObj { get { return m_jRefOutObj; } }
        public IJavaObject MyJReflectedObj { get { return m_jReflectedObj; } }
        /// <summary>
        /// Asks the Java reflected object on each read through its isRef method and casts the reply
        /// to bool.
        /// </summary>
        public bool IsRef { get { return (bool)m_jReflectedObj.Invoke("isRef"); } }
    }
}
