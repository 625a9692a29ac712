/*
 * Holds an Assembly together with the bridge reference and its own reference, which ToJNIBridge
 * and ToJNINative use to build a matching Java JCAssembly proxy.
 */
using System.Reflection;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    class JCAssembly
    {
        private long m_myRef;
        private long m_bridgeRef;
        private Assembly m_assemblyRef;

        internal JCAssembly(long bridgeref, long myref, Assembly obj)
        {
            m_myRef = myref;
            m_bridgeRef = bridgeref;
            m_assemblyRef = obj;
        }

        internal long MyRef { get { return m_myRef; } }
        internal long MyBridgeRef { get { return m_bridgeRef; } }
        internal Assembly MyAssemblyRef { get { return m_assemblyRef; } }
    }
}
