/*
 * MissingLicenseException that also records a license path in LicensePath. Each public constructor
 * takes the path first, lets the base set message and inner exception, and then stores the path.
 */
using System;
using System.Runtime.Serialization;

namespace SELRONIX.LicenseManager.Common
{
    [Serializable]
    public class MissingLicenseFileException : MissingLicenseException
    {
        /// <summary>
        /// The path does not appear in Message, so read LicensePath to report it.
        /// </summary>
        public MissingLicenseFileException(string licensePath)
        {
            LicensePath = licensePath;
        }

        public MissingLicenseFileException(string licensePath, string message)
            : base(message)
        {
            LicensePath = licensePath;
        }

        public MissingLicenseFileException(string licensePath, string message, Exception innerException)
            : base(message, innerException)
        {
            LicensePath = licensePath;
        }

        protected MissingLicenseFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string LicensePath { get; private set; }
    }
}
