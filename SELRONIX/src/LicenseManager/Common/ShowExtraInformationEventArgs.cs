using System;

namespace SELRONIX.LicenseManager.Common
{
    /// <summary>
    /// Implements <see cref="ExtraInformationEventArgs"/>
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class ShowExtraInformationEventArgs : ExtraInformationEventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="expirationDateTime"></param>
        public ShowExtraInformationEventArgs(DateTime expirationDateTime, DataLicenseType licenseType) { ExpirationDateTime = expirationDateTime; LicenseType = licenseType; }
        /// <summary>
        /// The expiration date for the current license
        /// </summary>
        public DateTime ExpirationDateTime { get; private set; }
        /// <summary>
        /// The type of the license
        /// </summary>
        public DataLicenseType LicenseType { get; private set; }
    }
}
