using System;
using System.Collections.Generic;
using System.Net;

namespace SELRONIX.LicenseManager.Common
{
    /// <summary>
    /// A wrapper around the runtime class bridged inside any jcobridge application, do not use it if you don't know what you are doing.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static class LicenseManagerWrapper
    {
        /// <summary>
        /// Unique name of the licensed product
        /// </summary>
        public const string LicensedProductName = "JCOBridge";
        /// <summary>
        /// Unique version of the licensed product
        /// </summary>
        public const string LicensedProductVersion = "2.4.6.0";
        /// <summary>
        /// The licensed product name and version under the names LicenseManagerUI shows them by.
        /// </summary>
        public const string ApplicationName = LicensedProductName;
        public const string ApplicationVersion = LicensedProductVersion;

        /// <summary>
        /// Passes straight through to CheckLicenseInformation; every member of this class delegates
        /// the same way and adds no checks.
        /// </summary>
        public static string LicenseRequestFilename { get { return CheckLicenseInformation.LicenseRequestFilename; } }

        /// <summary>
        /// File name the licence is looked up by.
        /// </summary>
        public static string LicenseFilename { get { return CheckLicenseInformation.LicenseFilename; } }

        /// <summary>
        /// Starts licence checking from a licence file path; extraInfo returns any extra data found
        /// in the licence.
        /// </summary>
        public static void Initialize(string licenceFile, InitializedWrapper initializedWrapper, bool reportMissingLicense, bool fallbackInTrial, bool closeAfterTrial, int checkLicenseTime, int trialExpirationPeriod, out byte[] extraInfo)
        {
            // All the flags and time values are forwarded unchanged.
            CheckLicenseInformation.Initialize(licenceFile, initializedWrapper, reportMissingLicense, fallbackInTrial, closeAfterTrial, checkLicenseTime, trialExpirationPeriod, out extraInfo);
        }

        /// <summary>
        /// Same as the file-based overload, but takes the licence content already loaded in memory.
        /// </summary>
        public static void Initialize(byte[] licenceData, InitializedWrapper initializedWrapper, bool reportMissingLicense, bool fallbackInTrial, bool closeAfterTrial, int checkLicenseTime, int trialExpirationPeriod, out byte[] extraInfo)
        {
            // Forwarded unchanged, so both overloads behave the same apart from the source of the
            // data.
            CheckLicenseInformation.Initialize(licenceData, initializedWrapper, reportMissingLicense, fallbackInTrial, closeAfterTrial, checkLicenseTime, trialExpirationPeriod, out extraInfo);
        }
        /// <summary>
        /// Generate a license request byte array using the MachineID as a source of information to bind the license to a particular machine
        /// </summary>
        /// <param name="path">The folder where the request will be stored in etadata format see <see cref="RequestMetadata"/></param>
        /// <param name="pathToExtraDataFile">The path to the extra data to record, only if <see cref="MachineIdGeneratorConfiguration.AcceptExtraInfo"/> is <see langword="true"/>
        /// If the value is <see langword="null"/> or empty no extra data will be considered</param>
        /// <returns>Return the path of the request file</returns>
        public static string LicenseByMachineId(string path, string pathToExtraDataFile = null)
        {
            // Returns the path of the request file that was written.
            return CheckLicenseInformation.LicenseByMachineId(path, pathToExtraDataFile);
        }
        /// <summary>
        /// Generate a license request byte array using IpAddress as a source of information to bind the license to a particular machine
        /// </summary>
        /// <param name="path">The folder where the request will be stored in etadata format see <see cref="RequestMetadata"/></param>
        /// <param name="pathToExtraDataFile">The path to the extra data to record, only if <see cref="IpAddressIdGeneratorConfiguration.AcceptExtraInfo"/> is <see langword="true"/>
        /// If the value is <see langword="null"/> or empty no extra data will be considered</param>
        /// <returns>Return the path of the request file</returns>
        public static string LicenseByIpAddress(string path, IPAddress ipAddress, string pathToExtraDataFile = null)
        {
            // The licence request is bound to the given IP address.
            return CheckLicenseInformation.LicenseByIpAddress(path, ipAddress, pathToExtraDataFile);
        }
        /// <summary>
        /// Add <paramref name="extraData"/> to a license request file
        /// </summary>
        /// <param name="path">Path to the license request pointing to  <see cref="LicenseRequestFilename"/> file</param>
        /// <param name="extraData">The byte array representing the extra data to add to the license request</param>
        /// <param name="replace">To eventually replace the file if present</param>
        public static string AddExtraData(string path, byte[] extraData, bool replace = false)
        {
            // With replace false, an existing file is kept rather than overwritten.
            return CheckLicenseInformation.AddExtraData(path, extraData, replace);
        }
        /// <summary>
        /// Add <paramref name="extraData"/> to a license request file
        /// </summary>
        /// <param name="path">Path to the license request pointing to  <see cref="LicenseRequestFilename"/> file</param>
        /// <param name="pathToExtraDataFile">Path to the extra data file to add to the license request</param>
        /// <param name="replace">To eventually replace the file if present</param>
        public static string AddExtraData(string path, string pathToExtraDataFile, bool replace = false)
        {
            // Reads the extra data from a file instead of from a byte array.
            return CheckLicenseInformation.AddExtraData(path, pathToExtraDataFile, replace);
        }
        /// <summary>
        /// Check if a license is satisfied, throwing an exception if not
        /// </summary>
        /// <param name="licenseFileOrPath">Path containing the license file</param>
        public static void CheckLicense(string licenseFileOrPath, out DateTime expirationDt, out DataLicenseType licenseType, out byte[] extraInfoArray)
        {
            // Throws when the licence fails; otherwise returns its expiry, type and extra data
            // through out parameters.
            CheckLicenseInformation.CheckLicense(licenseFileOrPath, out expirationDt, out licenseType, out extraInfoArray);
        }

        /// <summary>
        /// Check if a license is satisfied, throwing an exception if not
        /// </summary>
        /// <param name="contentFile"><see cref="byte"/> array containing the license file</param>
        public static void CheckLicense(byte[] contentFile, out DateTime expirationDt, out DataLicenseType licenseType, out byte[] extraInfoArray)
        {
            // Byte array overload of the same check.
            CheckLicenseInformation.CheckLicense(contentFile, out expirationDt, out licenseType, out extraInfoArray);
        }

        /// <summary>
        /// Obtain reason is license validation failed
        /// </summary>
        /// <param name="licenseFileOrPath">Path containing the license file</param>
        /// <param name="type">Reason encoding:
        /// <see cref="InvalidLicenseType.Disabled"/> disabled license
        /// <see cref="InvalidLicenseType.Expired"/> expired license
        /// <see cref="InvalidLicenseType.BadProductName"/> bad license product name
        /// <see cref="InvalidLicenseType.BadProductVersion"/> bad product version
        /// <see cref="InvalidLicenseType.BadCpuProcessorId"/> bad CPU processor id
        /// <see cref="InvalidLicenseType.BadMotherboardSerialNumber"/> bad motherboard serial number
        /// <see cref="InvalidLicenseType.None"/> no bad hardware
        /// </param>
        public static string TestLicenseFailReason(string licenseFileOrPath, out InvalidLicenseType type)
        {
            // Returns a message and reports the failure category through type.
            return CheckLicenseInformation.TestLicenseFailReason(licenseFileOrPath, out type);
        }

        /// <summary>
        /// Obtain reason is license validation failed
        /// </summary>
        /// <param name="contentFile"><see cref="byte"/> array containing the license file</param>
        /// <param name="type">Reason encoding:
        /// <see cref="InvalidLicenseType.Disabled"/> disabled license
        /// <see cref="InvalidLicenseType.Expired"/> expired license
        /// <see cref="InvalidLicenseType.BadProductName"/> bad license product name
        /// <see cref="InvalidLicenseType.BadProductVersion"/> bad product version
        /// <see cref="InvalidLicenseType.BadCpuProcessorId"/> bad CPU processor id
        /// <see cref="InvalidLicenseType.BadMotherboardSerialNumber"/> bad motherboard serial number
        /// <see cref="InvalidLicenseType.None"/> no bad hardware
        /// </param>
        public static string TestLicenseFailReason(byte[] contentFile, out InvalidLicenseType type)
        {
            // Byte array overload of the same test.
            return CheckLicenseInformation.TestLicenseFailReason(contentFile, out type);
        }

        /// <summary>
        /// Returns all the IP that are not loopback that are in status <see cref="System.Net.NetworkInformation.OperationalStatus.Up"/> 
        /// and has a <see cref="System.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType"/> that is not <see cref="System.Net.NetworkInformation.NetworkInterfaceType.Tunnel"/>
        /// </summary>
        /// <returns>Returns all the IP that are not relative to the loopback</returns>
        public static IEnumerable<IPMacPair> UsableIpAddress()
        {
            // Lists addresses that could be offered for an IP-bound licence request.
            return CheckLicenseInformation.UsableIpAddress();
        }
    }
}
