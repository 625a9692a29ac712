/*
 * Common base of the license exceptions shown here, deriving from SelronixBaseException. Catching
 * it covers every license failure type, and its constructors only forward to the base.
 */
using System;
using System.Runtime.Serialization;

namespace SELRONIX.LicenseManager.Common
{
    [Serializable]
    public class InvalidLicenseException : SelronixBaseException
    {
        public InvalidLicenseException()
        {
        }

        public InvalidLicenseException(string message)
            : base(message)
        {
        }

        public InvalidLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
