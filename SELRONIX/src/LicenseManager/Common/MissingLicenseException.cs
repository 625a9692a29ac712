/*
 * InvalidLicenseException subtype and base of MissingLicenseFileException. It adds no state, so
 * catching it covers both the plain case and the variant that carries a path.
 */
using System;
using System.Runtime.Serialization;

namespace SELRONIX.LicenseManager.Common
{
    [Serializable]
    public class MissingLicenseException : InvalidLicenseException
    {
        public MissingLicenseException()
        {
        }

        public MissingLicenseException(string message)
            : base(message)
        {
        }

        public MissingLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MissingLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
