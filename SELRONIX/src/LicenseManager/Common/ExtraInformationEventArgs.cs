using System;

namespace SELRONIX.LicenseManager.Common
{
    /// <summary>
    /// EventArgs used on <see cref="ILicenseManagementControl.PrepareExtraInformationHandler"/> events
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class ExtraInformationEventArgs : EventArgs
    {
        /// <summary>
        /// Path name of the file containing the extra data
        /// </summary>
        public string ExtraDataFilePath { get; set; }
        /// <summary>
        /// Describes, for the object returned by the method, if it is to be deleted once no longer needed. Default value is <see langword="false"/>
        /// </summary>
        public bool DeleteFile { get; set; }
        /// <summary>
        /// Indicates if extra information was aborted by user input
        /// </summary>
        public bool Aborted { get; set; }
    }    
}
