/*
 * License exception for a license file judged corrupted. It derives from InvalidLicenseException
 * and is the base of MachineInformationMismatchException and ProductMismatchException, so catching
 * it also catches those two.
 */
using System;
using System.Runtime.Serialization;

namespace SELRONIX.LicenseManager.Common
{
    [Serializable]
    public class CorruptedLicenseFileException : InvalidLicenseException
    {
        public CorruptedLicenseFileException()
        {
        }

        public CorruptedLicenseFileException(string message)
            : base(message)
        {
        }

        public CorruptedLicenseFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// This deserialization constructor adds no state, so the base restores message and inner
        /// exception.
        /// </summary>
        protected CorruptedLicenseFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
