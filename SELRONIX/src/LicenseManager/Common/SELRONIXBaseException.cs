using System;
using System.Runtime.Serialization;

namespace SELRONIX.LicenseManager.Common
{
    /// <summary>
    /// Root of the license exception hierarchy, deriving straight from Exception. Its four
    /// constructors mirror Exception's and only forward to it, so it adds no state, and catching it
    /// catches every license exception.
    /// </summary>
    [Serializable]
    public class SelronixBaseException : Exception
    {
        public SelronixBaseException()
        {
        }

        public SelronixBaseException(string message)
            : base(message)
        {
        }

        public SelronixBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SelronixBaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
