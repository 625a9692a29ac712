using System;

namespace SELRONIX.LicenseManager.Common
{
    /// <summary>
    /// Default setup for LicenseManagerUI
    /// </summary>
    internal static class LicenseManagerUIConfiguration
    {
        /// <summary>
        /// Initializes value for LicenseManagerUI's MainWindow.LicenseManagerUIShowPathGrid
        /// </summary>
        public static readonly bool LicenseManagerUIShowPathGrid = false;

        /// <summary>
        /// If <see langword="true"/> the license will be bound to IP address, if not the license will depend also on machine information.
        /// </summary>
        public static readonly bool UseOnlyIPAddress = false;

        /// <summary>
        /// If <see langword="true"/> the license will be bound to machine information, if not the license will depend also by IP Address.
        /// </summary>
        public static readonly bool UseOnlyMachineInformation = false;

        /// <summary>
        /// If <see langword="true"/> and <paramref name="pathToExtraData"/> is not empty, <see cref="ExtraInformationEventArgs.ExtraDataFilePath"/> will contain the <paramref name="pathToExtraData"/> 
        /// </summary>
        public static readonly bool AcceptExtraInfo = false;

        /// <summary>
        /// Initializes the path where requests will be saved. At start it is initialized with the value for MyDocument special folder
        /// </summary>
        public static readonly string LicenseRequestPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// Initializes the path to search for license file. At start it is initialized with the current directory
        /// </summary>
        public static readonly string LicenseInstallationPath = Environment.CurrentDirectory;
    }
}
