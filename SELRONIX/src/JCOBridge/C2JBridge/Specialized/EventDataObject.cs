/*
 * Two CLREventData variants: one built with a null Java reference, and one wrapping a Java object
 * whose Source and ToString forward to getSource and toString on the inherited DynEventData.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;

namespace SELRONIX.JCOBridge.C2JBridge.Specialized
{
    public sealed class CLREventDataEmpty : CLREventData
    {
        public CLREventDataEmpty() : base(null) { }
    }
    public class CLREventObjectData : CLREventData
    {
        public CLREventObjectData(IJavaObject actionReference) : base(actionReference) { }

        public object Source { get => DynEventData.getSource(); }

        public override string ToString()
        {
            return DynEventData.toString();
        }
    }
}
