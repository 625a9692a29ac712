/*
 * Static defaults for the license viewer, evaluated once when the class is first used. The file
 * dialog starts in the user's Documents folder, while the request and installation paths capture
 * the working directory at that moment.
 */
using System;

namespace SELRONIX.LicenseManager.Common
{
    /// <summary>
    /// Configuration class for LicenseViewer 
    /// </summary>
    internal static class LicenseViewerConfiguration
    {
        public static readonly string OpenFileDialogInitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        public static readonly bool AcceptExtraInfo = false;
        public static readonly string LicenseRequestPath = Environment.CurrentDirectory;
        public static readonly string LicenseInstallationPath = Environment.CurrentDirectory;
    }
}
