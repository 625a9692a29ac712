/*
 * CorruptedLicenseFileException that carries the product name and version a license names. The
 * two-argument constructor builds its own message, while the other constructors take one from the
 * caller.
 */
using System;
using System.Runtime.Serialization;

namespace SELRONIX.LicenseManager.Common
{
    [Serializable]
    public class ProductMismatchException : CorruptedLicenseFileException
    {
        /// <summary>
        /// For example, ("Foo", "1.0") gives "Invalid license: the license file is for Foo at
        /// version 1.0."; a null argument is formatted as an empty string.
        /// </summary>
        public ProductMismatchException(string productName, string productVersion)
            : base(string.Format("Invalid license: the license file is for {0} at version {1}.", productName, productVersion))
        {
            ProductName = productName;
            ProductVersion = productVersion;
        }

        public ProductMismatchException(string productName, string productVersion, string message)
            : base(message)
        {
            ProductName = productName;
            ProductVersion = productVersion;
        }

        public ProductMismatchException(string productName, string productVersion, string message, Exception innerException)
            : base(message, innerException)
        {
            ProductName = productName;
            ProductVersion = productVersion;
        }

        protected ProductMismatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string ProductName { get; private set; }

        public string ProductVersion { get; private set; }
    }
}
