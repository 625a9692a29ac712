using System;
using System.Linq;

namespace SELRONIX.LicenseManager.Common
{
    /// <summary>
    /// Default configuration data for MachineIdGenerator class
    /// </summary>
    internal static class MachineIdGeneratorConfiguration
    {
        /// <summary>
        /// If a file containing ExtraData option was selected if <see langword="true"/> it will publish <see cref="ExtraInformationEventArgs.ExtraDataFilePath"/>.<br/>
        /// So the extra data will be sent in license request file signed using card id information and contained in the license file. 
        /// So it appears from the license itself that it has been logically bound to the extra data.
        /// </summary>        
        public static readonly bool AcceptExtraInfo = false;
        /// <summary>
        /// Initialized the folder containing the request the default value is MyDocuments of User
        /// </summary>
        public static readonly string LicenseRequestPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }
}
