/*
 * Corrupted-license exception that records an InvalidLicenseType in InvalidHw. Every public
 * constructor sets that value after the base has stored message and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace SELRONIX.LicenseManager.Common
{
    [Serializable]
    public class MachineInformationMismatchException : CorruptedLicenseFileException
    {
        /// <summary>
        /// With no message given, Exception's default message is used, so InvalidHw alone
        /// identifies the failure.
        /// </summary>
        public MachineInformationMismatchException(InvalidLicenseType invalidHw)
        {
            InvalidHw = invalidHw;
        }

        public MachineInformationMismatchException(InvalidLicenseType invalidHw, string message)
            : base(message)
        {
            InvalidHw = invalidHw;
        }

        public MachineInformationMismatchException(InvalidLicenseType invalidHw, string message, Exception innerException)
            : base(message, innerException)
        {
            InvalidHw = invalidHw;
        }

        protected MachineInformationMismatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public InvalidLicenseType InvalidHw { get; private set; }
    }
}
