/*
 * Declares the shared contract for license handling: an interface to check licenses and locate
 * license and request files, plus enums for license data kinds and failed checks. EditorBrowsable
 * Never hides these types from IntelliSense.
 */
using System;
using System.ComponentModel;

namespace SELRONIX.LicenseManager.Common
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface ILicenseManagementControl
    {
        bool CheckLicense(string filePath = null);
        bool CheckLicense(out DateTime expirationDt, out DataLicenseType info, out byte[] extra, string filePath = null);
        string TestLicenseFailReason(string filePath = null);
        string LicenseRequestPath { get; set; }
        string LicenseInstallationPath { get; set; }
        string LicenseFilename { get; }
        string LicenseRequestFilename { get; }
        EventHandler<ExtraInformationEventArgs> PrepareExtraInformationHandler { get; set; }
        EventHandler<ShowExtraInformationEventArgs> ExternalShowInfoHandler { get; set; }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum DataLicenseType
    {
        MachineInformation = 0x1 << 12,
        IPInformation = 0x1 << 13,
    }

    /// <summary>
    /// Values are single bits combined by OR, so one result can report several failed checks; for
    /// example SerialNumber | MACAddress is 9, and NoChanges, 0, means no bit set.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Flags]
    public enum InvalidLicenseType
    {
        NoChanges = 0,
        SerialNumber = 0x1 << 0,
        DiskSignature = 0x1 << 1,
        ProcessorId = 0x1 << 2,
        MACAddress = 0x1 << 3,
        IPAddress = 0x1 << 4,
        Product = 0x1 << 5,
        ExtraData = 0x1 << 6,
        GenericFailure = 0x1 << 7,
        LicenseType = 0x1 << 8,
    }
}
