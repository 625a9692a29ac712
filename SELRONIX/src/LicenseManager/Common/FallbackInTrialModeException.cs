/*
 * InvalidLicenseException subtype with no data of its own. Each constructor only forwards message,
 * inner exception or serialization data to the base, so callers can tell it apart only by its
 * type.
 */
using System;
using System.Runtime.Serialization;

namespace SELRONIX.LicenseManager.Common
{
    [Serializable]
    public class FallbackInTrialModeException : InvalidLicenseException
    {
        public FallbackInTrialModeException()
        {
        }

        public FallbackInTrialModeException(string message)
            : base(message)
        {
        }

        public FallbackInTrialModeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FallbackInTrialModeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
