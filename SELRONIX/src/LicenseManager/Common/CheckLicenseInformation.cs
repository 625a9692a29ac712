/*
 * Creates license request files from hashed machine facts and validates the license files issued
 * in return. A request holds either hardware identifiers or an IP/MAC pair, packed as
 * length-prefixed fields and encrypted with a password-derived Rijndael key. A license is
 * decrypted, split into a signature and a payload, checked for expiry and verified with RSA
 * against a certificate embedded as a resource. Initialize runs one check, sets the shared
 * InitializedWrapper flag and starts a Timer that repeats the check, or on a missing license can
 * start a one-shot trial timer that later clears the flag. Hardware facts come from an
 * architecture-specific native library or, optionally, from WMI reached through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace SELRONIX.LicenseManager.Common
{
    /// <summary>
    /// Holds static state that both Initialize overloads and the timer callbacks share:
    /// _InitializedWrapper, _TrialExpirationPeriod and checkTimer. The last Initialize call wins
    /// for all three.
    /// </summary>
    static class CheckLicenseInformation
    {
        #region Configuration constants
        public const bool ForcibleInitialize = false;
        public const bool CheckHWChanges = false;
        public const bool CheckProductVersion = false;
        public const bool CheckMinorVersion = true;

        /// <summary>
        /// Enters request buffers as their first field, names the request and license files, and
        /// must match the productID read back in TestLicenseFailReason.
        /// </summary>
        public const string LicensedProductName = "JCOBridge";
        public const string LicensedProductVersion = "2.4.6.0";
        public const string LicensedProductVersion_ToCheck = "2.4.0.0";

        /// <summary>
        /// When true, GetSystemInformation.GetSingleInformation skips the native library and
        /// returns its marker string, so each hardware getter queries WMI instead.
        /// </summary>
        public static readonly bool UseSystemManagementFallback = false;
        public const string NativeLibraryNameBase = "J2CBridge";
        private const string NativeLibraryName_x86 = "J2CBridge_x86";
        private const string NativeLibraryName_x64 = "J2CBridge_x64";
        private const string NativeLibraryName_Arm = "J2CBridge_Arm";
        private const string NativeLibraryName_Arm64 = "J2CBridge_Arm64";

        /// <summary>
        /// Directory of this assembly. The per-architecture subfolders below are resolved against
        /// it.
        /// </summary>
        private static readonly string TheBasePath = Path.GetDirectoryName(typeof(CheckLicenseInformation).Assembly.Location);
        private static readonly string NativeLibraryPath_x86 = Path.Combine(TheBasePath, "x86");
        private static readonly string NativeLibraryPath_x64 = Path.Combine(TheBasePath, "x64");
        private static readonly string NativeLibraryPath_Arm = Path.Combine(TheBasePath, "Arm");
        private static readonly string NativeLibraryPath_Arm64 = Path.Combine(TheBasePath, "Arm64");

        /// <summary>
        /// Gates the PATH change in the static constructor. While it is false, the architecture
        /// folders are never consulted.
        /// </summary>
        public static readonly bool NativeLibraryNameBasedOnArchitectureFolder = false;
        #endregion

        /// <summary>
        /// Runs once, before the class is first used. When the flag is set it appends the folder
        /// for the current process architecture to the process PATH, so that a native loader that
        /// searches PATH can find the architecture-specific library there. An unknown architecture
        /// or a missing folder throws InvalidOperationException, which the runtime delivers to
        /// callers as a TypeInitializationException.
        /// </summary>
        static CheckLicenseInformation()
        {
            if (NativeLibraryNameBasedOnArchitectureFolder)
            {
                var newLibPath = string.Empty;
                var architecture = RuntimeInformation.ProcessArchitecture;
                switch (architecture)
                {
                    case Architecture.X86: newLibPath = NativeLibraryPath_x86; break;
                    case Architecture.X64: newLibPath = NativeLibraryPath_x64; break;
                    case Architecture.Arm: newLibPath = NativeLibraryPath_Arm; break;
                    case Architecture.Arm64: newLibPath = NativeLibraryPath_Arm64; break;
                    default: throw new InvalidOperationException($"Unable to find association with {architecture}. Check installation or contact vendor.");
                }
                if (!Directory.Exists(newLibPath)) throw new InvalidOperationException($"Unable to find path {newLibPath}. Check installation or contact vendor.");
                var token = "PATH";

                // Uses the Windows ';' separator and only changes this process's environment. The
                // folder is appended after the existing entries, so directories already on PATH
                // are searched first.
                Environment.SetEnvironmentVariable(
                    token,
                    Environment.GetEnvironmentVariable(token, EnvironmentVariableTarget.Process) + ";" + newLibPath,
                    EnvironmentVariableTarget.Process);
            }
        }

        /// <summary>
        /// Manifest resource name of the certificate whose RSA public key CheckLicense uses to
        /// verify the license signature.
        /// </summary>
        public const string EmbeddedPublicKeyResource = "SELRONIX.JCOBridge.C2JBridge.LicenseManager.cer";

        #region byte[] extensions
        /// <summary>
        /// Every field in the request and license layouts is a 4-byte length prefix (BitConverter,
        /// machine byte order) followed by that many bytes. On a little-endian machine, a field
        /// holding "AB" becomes 02 00 00 00 41 42.
        /// </summary>
        private const int dataInfoLength = 4;
        /// <summary>
        /// Returns a new array with the string appended as one field, and turns null into a
        /// zero-length field. Callers must keep the returned array, because the resize inside
        /// cannot replace the caller's reference.
        /// </summary>
        private static byte[] AppendArrayInfo(this byte[] array, string dataString)
        {
            int existingArrayLength = array.Length;
            if (dataString == null) dataString = string.Empty;
            int appendArrayLength = dataInfoLength + dataString.Length;

            byte[] lengthArray = BitConverter.GetBytes(dataString.Length);

            if (lengthArray.Length != dataInfoLength) throw new CorruptedLicenseFileException();

            byte[] appendArray = new byte[appendArrayLength];
            Array.Copy(lengthArray, appendArray, dataInfoLength);

            var dataArray = Encoding.UTF8.GetBytes(dataString);
            Array.Copy(dataArray, 0, appendArray, dataInfoLength, dataArray.Length);
            // Array.Resize allocates a new array and rebinds only the local parameter. Every call
            // site therefore assigns the result back, as in buffer = buffer.AppendArrayInfo(...).
            Array.Resize(ref array, existingArrayLength + appendArrayLength);
            Array.Copy(appendArray, 0, array, existingArrayLength, appendArrayLength);
            return array;
        }
        /// <summary>
        /// Byte overload: null becomes a field of four zero bytes, which ExtractArrayInfo reads
        /// back as an empty array rather than null.
        /// </summary>
        private static byte[] AppendArrayInfo(this byte[] array, byte[] data)
        {
            int existingArrayLength = array.Length;
            data = data ?? new byte[0];
            int appendArrayLength = dataInfoLength + data.Length;

            byte[] lengthArray = BitConverter.GetBytes(data.Length);

            if (lengthArray.Length != dataInfoLength) throw new CorruptedLicenseFileException();

            byte[] appendArray = new byte[appendArrayLength];
            Array.Copy(lengthArray, appendArray, dataInfoLength);

            Array.Copy(data, 0, appendArray, dataInfoLength, data.Length);
            Array.Resize(ref array, existingArrayLength + appendArrayLength);
            Array.Copy(appendArray, 0, array, existingArrayLength, appendArrayLength);
            return array;
        }
        /// <summary>
        /// Reads the first field into result and returns the remaining bytes, so chained calls peel
        /// fields off in the order they were appended. Example: 03 00 00 00 61 62 63 01 00 00 00 64
        /// yields result 61 62 63 and returns 01 00 00 00 64. If fewer than 4 bytes are present, or
        /// the length is negative or longer than the data, the BitConverter call, the allocation or
        /// Array.Copy throws; callers map that to a corrupted-data outcome.
        /// </summary>
        private static byte[] ExtractArrayInfo(this byte[] array, out byte[] result)
        {
            var dataLength = BitConverter.ToInt32(array, 0);

            result = new byte[dataLength];
            Array.Copy(array, dataInfoLength, result, 0, dataLength);

            // Whatever follows the field, possibly zero bytes. The final call in a chain often
            // discards this remainder.
            var originalLength = array.Length - dataInfoLength - dataLength;
            var arrayToReturn = new byte[originalLength];

            Array.Copy(array, dataInfoLength + dataLength, arrayToReturn, 0, originalLength);

            return arrayToReturn;
        }
        /// <summary>
        /// Same peeling as the byte overload, but decodes the field as UTF-8 text.
        /// </summary>
        private static byte[] ExtractArrayInfo(this byte[] array, out string resultString)
        {
            var dataLength = BitConverter.ToInt32(array, 0);

            var result = new byte[dataLength];
            Array.Copy(array, dataInfoLength, result, 0, dataLength);
            resultString = Encoding.UTF8.GetString(result);

            var originalLength = array.Length - dataInfoLength - dataLength;
            var arrayToReturn = new byte[originalLength];

            Array.Copy(array, dataInfoLength + dataLength, arrayToReturn, 0, originalLength);

            return arrayToReturn;
        }
        /// <summary>
        /// The first 8 bytes are DateTime ticks, and the resulting Kind is Unspecified.
        /// CheckLicense compares it with DateTime.Now, so the expiry is treated as local time.
        /// </summary>
        private static DateTime GetExpirationInfo(this byte[] extraData)
        {
            return new DateTime(BitConverter.ToInt64(extraData, 0));
        }
        /// <summary>
        /// Derives a 32-byte key with PBKDF2 (Rfc2898DeriveBytes) from the password and the ASCII
        /// salt, and uses the ASCII bytes of vIKey as the IV, which must be 16 bytes for the
        /// 128-bit block. PKCS7 always adds 1 to 16 bytes, so 20 input bytes give 32 output bytes
        /// and 32 give 48. Decrypt must receive the same three strings. Any failure, including a
        /// salt under 8 bytes, surfaces as CorruptedLicenseFileException.
        /// </summary>
        private static byte[] Encrypt(this byte[] plainTextBytes, string passwordHash = "<LICENSE_PASSWORD>", string saltKey = "<LICENSE_SALT>", string vIKey = "<LICENSE_IV_16B>")
        {
            try
            {
                using (var password = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(saltKey)))
                {
                    var keyBytes = password.GetBytes(256 / 8);

                    using (var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
                    {
                        using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(vIKey)))
                        {
                            using (var memoryStream = new MemoryStream())
                            {
                                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                                {
                                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                    // Writes the padded final block. Reading the MemoryStream
                                    // before this call would miss the last block.
                                    cryptoStream.FlushFinalBlock();

                                    return memoryStream.ToArray();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CorruptedLicenseFileException("Crtitical failure in subsystem. License may be corrupted. Check installation or contact vendor.", ex);
            }
        }
        /// <summary>
        /// Reverses Encrypt with the same key derivation and IV. A wrong key or corrupted input
        /// normally fails the PKCS7 padding check, which surfaces here as
        /// CorruptedLicenseFileException.
        /// </summary>
        private static byte[] Decrypt(this byte[] cipherTextBytes, string passwordHash = "<LICENSE_PASSWORD>", string saltKey = "<LICENSE_SALT>", string vIKey = "<LICENSE_IV_16B>")
        {
            try
            {
                using (var password = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(saltKey)))
                {
                    var keyBytes = password.GetBytes(256 / 8);
                    using (var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
                    {
                        using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(vIKey)))
                        {
                            using (var memoryStream = new MemoryStream(cipherTextBytes))
                            {
                                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                                {
                                    // Sized to the ciphertext, so the returned array keeps 1 to 16
                                    // zero bytes after the plaintext where the padding was
                                    // removed. The parsers ignore them because each chain stops at
                                    // its last expected field and drops the remainder.
                                    var plainTextBytes = new byte[cipherTextBytes.Length];
                                    // One Read may stop before the last block, so the stream is read to its end.
                                    cryptoStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);

                                    return plainTextBytes;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CorruptedLicenseFileException("Crtitical failure in subsystem. License may be corrupted. Check installation or contact vendor.", ex);
            }
        }
        #endregion

        #region ICLRRuntimeHost
        /// <summary>
        /// Holds the most recent license-check or trial timer. The reference keeps the Timer from
        /// being garbage-collected while it is still needed to fire.
        /// </summary>
        static Timer checkTimer = null;

        // utility
        private static InitializedWrapper _InitializedWrapper = null;
        /// <summary>
        /// Trial length in milliseconds, used as the trial Timer's due time and divided by 1000 for
        /// the trial-end message.
        /// </summary>
        private static int _TrialExpirationPeriod = 0;

        /// <summary>
        /// On success, sets Initialized and starts a periodic re-check on the same license bytes. A
        /// MissingLicenseException, which CheckLicense raises only for null or empty content,
        /// either propagates when reportMissingLicense is set or starts trial mode when
        /// fallbackInTrial is set. Any other failure ends the process when closeAfterTrial is set
        /// and is rethrown otherwise. The order of the branches matters: reportMissingLicense takes
        /// precedence over fallbackInTrial.
        /// </summary>
        public static void Initialize(
            byte[] licenceData,
            InitializedWrapper initializedWrapper,
            bool reportMissingLicense,
            bool fallbackInTrial,
            bool closeAfterTrial,
            int checkLicenseTime,
            int trialExpirationPeriod,
            out byte[] extraInfo)
        {
            // The out value stays empty unless CheckLicense completes and fills it.
            extraInfo = new byte[0];

            _InitializedWrapper = initializedWrapper;

            try
            {
                _InitializedWrapper = initializedWrapper;
                _TrialExpirationPeriod = trialExpirationPeriod;
                CheckLicense(
                    licenceData,
                    out DateTime expirationDt, out DataLicenseType licenseType, out extraInfo);

                _InitializedWrapper.Initialized = true;
                // State is an object array of { closeAfterTrial, licence bytes } for
                // LicenseCheck_Elapsed_stream to unpack. The first re-check runs after
                // checkLicenseTime milliseconds and then every checkLicenseTime; a value of 0
                // would run once immediately and never repeat.
                checkTimer = new Timer(LicenseCheck_Elapsed_stream, new object[] { closeAfterTrial, licenceData }, checkLicenseTime, checkLicenseTime);
            }
            catch (Exception ex)
            {
                if (ex is MissingLicenseException && reportMissingLicense)
                {
                    throw;
                }
                else if (ex is MissingLicenseException && fallbackInTrial)
                {
                    // Starts the trial clock only if this wrapper is not already marked
                    // initialized, so calling again with the same wrapper does not restart the
                    // trial period. The period -1 makes the timer fire once.
                    if (!_InitializedWrapper.Initialized)
                    {
                        checkTimer = new Timer(TrialModeTimer_Elapsed, closeAfterTrial, _TrialExpirationPeriod, -1);
                        _InitializedWrapper.Initialized = true;
                    }

                    // The wrapper is now marked initialized, so a caller that catches this
                    // exception can keep using the component until TrialModeTimer_Elapsed clears
                    // the flag.
                    throw new FallbackInTrialModeException("If the application catch this exception, the component will continue in Trial mode.", ex);
                }
                else
                {
                    if (closeAfterTrial)
                    {
                        // FailFast ends the process at once, skipping finally blocks and
                        // finalizers, with the exception message in its text.
                        Environment.FailFast("Something goes wrong: " + ex.Message);
                        Environment.Exit(0);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// The state is the boxed closeAfterTrial value. Clearing Initialized marks the end of
        /// trial, and the process is terminated only if closeAfterTrial was set. Example: a period
        /// of 600000 ms reports "600 seconds".
        /// </summary>
        private static void TrialModeTimer_Elapsed(object sender)
        {
            var value = (bool)sender;
            _InitializedWrapper.Initialized = false;


            if (value)
            {
                Environment.FailFast($"Application was in Trial mode, it ends after more or less {_TrialExpirationPeriod / 1000} seconds.");
                Environment.Exit(0);
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread each period and re-checks the stored bytes, so a license
        /// that expires after start is caught at the next tick. Any failure clears Initialized.
        /// Exceptions are swallowed unless closeAfterTrial is set, so a failed check does not throw
        /// on the timer thread.
        /// </summary>
        private static void LicenseCheck_Elapsed_stream(object sender)
        {
            // Declared before the try so that a malformed state object leaves it false and only
            // clears the flag instead of ending the process.
            var closeAfterTrial = false;
            try
            {
                var inObj = (object[])sender;
                closeAfterTrial = (bool)inObj[0];
                CheckLicense(inObj[1] as byte[], out var expirationDt, out var licenseType, out var extraInfo);
            }
            catch (Exception ex)
            {
                _InitializedWrapper.Initialized = false;
                if (closeAfterTrial)
                {
                    Environment.FailFast("Application license problem: " + ex.Message);
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Request file name, LicensedProductName plus ".licreq", written by the LicenseBy* methods
        /// into the chosen directory.
        /// </summary>
        public static string LicenseRequestFilename => $"{LicensedProductName}.licreq";

        /// <summary>
        /// License file name, LicensedProductName plus ".lic", looked up when CheckLicense or
        /// TestLicenseFailReason receive a directory instead of a file.
        /// </summary>
        public static string LicenseFilename => $"{LicensedProductName}.lic";
        #endregion

        #region IP info utilities
        /// <summary>
        /// Generats an array of IPInformation data
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="macAddress"></param>
        /// <returns></returns>
        private static byte[] getIpInfo(IPAddress ipAddress, byte[] macAddress)
        {
            // Both addresses are HMAC-SHA256 hashes keyed with fixedInitKey, so only 32-byte
            // digests enter the request. The IPInformation branch of TestLicenseFailReason
            // compares these digests, not raw addresses. macAddress must not be null for the hash
            // call.
            var ipbytesaddr = GetSystemInformation.CalculateHash(ipAddress.GetAddressBytes());
            var macbytesaddr = GetSystemInformation.CalculateHash(macAddress);

            byte[] IPInfoBuffer = new byte[0];
            // Field order (name, version, IP hash, MAC hash) must match the four ExtractArrayInfo
            // calls in the IPInformation branch of TestLicenseFailReason.
            IPInfoBuffer = IPInfoBuffer.AppendArrayInfo(LicensedProductName);
            IPInfoBuffer = IPInfoBuffer.AppendArrayInfo(LicensedProductVersion_ToCheck);
            IPInfoBuffer = IPInfoBuffer.AppendArrayInfo(ipbytesaddr);
            IPInfoBuffer = IPInfoBuffer.AppendArrayInfo(macbytesaddr);
            return IPInfoBuffer;
        }
        /// <summary>
        /// Generats an array of IPInformation data
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="macAddress"></param>
        /// <param name="extraData"></param>
        /// <returns></returns>
        private static byte[] getIpInfoExtra(IPAddress ipAddress, byte[] macAddress, byte[] extraData)
        {
            // Request layout is [type][info][extra], each length-prefixed. The type field is the
            // 4-byte DataLicenseType value that the license issuer reads.
            var info = BitConverter.GetBytes((int)DataLicenseType.IPInformation);
            var ipInfo = getIpInfo(ipAddress, macAddress);

            byte[] buffer = new byte[0];
            buffer = buffer.AppendArrayInfo(info);
            buffer = buffer.AppendArrayInfo(ipInfo);
            buffer = buffer.AppendArrayInfo(extraData);
            return buffer;
        }

        /// <summary>
        /// Checks an RSA PKCS#1 v1.5 signature over data using SHA-512 and the certificate's public
        /// key. A failed VerifyData throws CorruptedLicenseFileException, not
        /// InvalidLicenseException, so it passes through the callers' catch clauses. A successful
        /// one is followed by VerifyHash on the locally computed SHA-512 digest of the same data,
        /// whose result is returned.
        /// </summary>
        private static bool Verify(byte[] data, byte[] signature, X509Certificate2 cert)
        {
            using (var rsa = cert.GetRSAPublicKey())
            using (SHA512Managed sha512 = new SHA512Managed())
            {
                bool resultPadded = rsa.VerifyData(data, signature, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
                if (!resultPadded)
                {
                    throw new CorruptedLicenseFileException("Invalid or corrupted license file data");
                }
                var dataHash = sha512.ComputeHash(data);
                var resultHashed = rsa.VerifyHash(dataHash, signature, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
                return resultHashed;
            }
        }
        #endregion

        /// <summary>
        /// Gets the IPAddresses for the usable physical adapters
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<IPMacPair> UsableIpAddress()
        {
            List<IPMacPair> ipAddresses = new List<IPMacPair>();

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Keeps only Ethernet and Wi-Fi adapters, whatever their OperationalStatus. The
                // status is recorded in each IPMacPair rather than used as a filter.
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    // One pair per unicast address, so an adapter with both an IPv4 and an IPv6
                    // address yields two pairs that share one MAC.
                    foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        ipAddresses.Add(new IPMacPair(ni.OperationalStatus, ni.NetworkInterfaceType, ni.Name, ip.Address,
                            ni.GetPhysicalAddress() != null ? ni.GetPhysicalAddress().GetAddressBytes() : null));
                    }
                }
            }

            return ipAddresses;
        }
        /// <summary>
        /// Compares the current machine managed IP addresses against the given hashed version
        /// </summary>
        /// <param name="ipAddressHash"></param>
        /// <returns></returns>
        private static byte[] TestIpAddressAgainstLocal(byte[] ipAddressHash)
        {
            IPMacPair foundIPPair = null;
            foreach (var ip in UsableIpAddress())
            {
                if (GetSystemInformation.CalculateHash(ip.IPAddress.GetAddressBytes()).SequenceEqual(ipAddressHash))
                {
                    if (ip.IsVirtualInterface) throw new InvalidOperationException("IP found, but it is associated to a virtual network adapter.");
                    else foundIPPair = ip;
                    break;
                }
            }

            if (foundIPPair == null) throw new InvalidOperationException("IP was not found on this system.");

            return foundIPPair.MACAddress;
        }
        /// <summary>
        /// Decrypts the license as [signature][extra], then splits extra into
        /// [header][expiration][verifyData][extraInfo] and returns extraInfo to the caller. It
        /// checks expiry before the signature. For MachineInformation, the signed bytes are the
        /// locally computed machine info followed by extra, so verification succeeds only when this
        /// machine's hashed serial, disk and processor values, the product name and the checked
        /// version equal what was signed. For IPInformation, the signed bytes are extra alone.
        /// </summary>
        public static void CheckLicense(byte[] contentFile,
            out DateTime expirationDt, out DataLicenseType licenseType, out byte[] extraInfoArray)
        {
            // The only place that raises MissingLicenseException, which the Initialize overloads
            // use to choose between reporting the problem and falling back to trial mode.
            if (contentFile == null || contentFile.Length == 0) throw new MissingLicenseException("Missing license content.");

            var decryptBuffer = Decrypt(contentFile, "<LICENSE_PASSWORD>", "<LICENSE_SALT>", "<LICENSE_IV_16B>");

            byte[] signature;
            byte[] extra;
            byte[] verifyHeaderBuffer;
            byte[] expirationBuffer;
            byte[] verifyDataBuffer;
            try
            {
                decryptBuffer
                    .ExtractArrayInfo(out signature)
                    .ExtractArrayInfo(out extra);

                extra
                    .ExtractArrayInfo(out verifyHeaderBuffer)
                    .ExtractArrayInfo(out expirationBuffer)
                    .ExtractArrayInfo(out verifyDataBuffer)
                    .ExtractArrayInfo(out extraInfoArray)
                    ;
                // The mask keeps only bits 8 to 15 of the header, so a raw value of 0x1234 becomes
                // 0x1200 before it is compared with the DataLicenseType cases.
                licenseType = (DataLicenseType)(BitConverter.ToInt32(verifyHeaderBuffer, 0) & 0xff00);
                expirationDt = GetExpirationInfo(expirationBuffer);
            }
            catch
            {
                throw new CorruptedLicenseFileException("Invalid or corrupted license file data");
            }
            // Compared against local time, and before any signature work. A signed but expired
            // license therefore reports ExpiredLicenseException rather than an invalid signature.
            if (DateTime.Now > expirationDt)
            {
                throw new ExpiredLicenseException(expirationDt, "The license has expired.");
            }

            // The reader only owns and disposes the resource stream; the certificate bytes are
            // read straight from BaseStream. A missing resource yields a null stream, which makes
            // the StreamReader constructor throw.
            using (StreamReader reader = new StreamReader(typeof(CheckLicenseInformation).Assembly.GetManifestResourceStream(EmbeddedPublicKeyResource)))
            {
                byte[] buffer = new byte[reader.BaseStream.Length];
                reader.BaseStream.Read(buffer, 0, (int)reader.BaseStream.Length);

                X509Certificate2 cert = new X509Certificate2(buffer);
                byte[] data = new byte[0];

                switch (licenseType)
                {
                    case DataLicenseType.MachineInformation:
                        {
                            // Rebuilt from the current product constants and the cached hardware
                            // hashes, giving the locally expected half of the signed data.
                            var machineInfoBuffer = getMachineInfo();

                            data = data.AppendArrayInfo(machineInfoBuffer);
                            data = data.AppendArrayInfo(extra);
                            try
                            {
                                string productID;
                                string productVersion;
                                string serialNumber;
                                string diskSignature;
                                string processorId;

                                // Parsing only confirms that the verify data holds five
                                // well-formed fields. Their values are not compared here, because
                                // the signature over the local machine info already binds them.
                                verifyDataBuffer
                                    .ExtractArrayInfo(out productID)
                                    .ExtractArrayInfo(out productVersion)
                                    .ExtractArrayInfo(out serialNumber)
                                    .ExtractArrayInfo(out diskSignature)
                                    .ExtractArrayInfo(out processorId);
                            }
                            catch
                            {
                                throw new CorruptedLicenseFileException("Invalid or corrupted license file data");
                            }
                            try
                            {
                                // A false result becomes InvalidLicenseException. Exceptions from
                                // Verify, such as CorruptedLicenseFileException, leave the method
                                // unchanged as well.
                                var result = Verify(data, signature, cert);
                                if (!result) throw new InvalidLicenseException("Invalid license: maybe the hardware platform is different.");
                                return;
                            }
                            catch (InvalidLicenseException) { throw; }
                        }
                    case DataLicenseType.IPInformation:
                        {
                            data = data.AppendArrayInfo(extra);
                            try
                            {
                                var result = Verify(data, signature, cert);
                                if (!result) throw new InvalidLicenseException("Invalid license: maybe the hardware platform is different.");
                                return;
                            }
                            catch (InvalidLicenseException) { throw; }
                        }
                }

                // Reached only when the masked header matches neither known license type.
                throw new InvalidLicenseException("Invalid license: the license file is not valid.");
            }
        }
        /// <summary>
        /// Diagnoses why a license might fail on this machine by comparing its fields with local
        /// values. It never checks the signature or the expiry, so "NO problem" means matching
        /// product and hardware, not a valid license. Failures are reported through the returned
        /// message and the out flags; a corrupted decrypt is caught by the outer catch.
        /// </summary>
        public static string TestLicenseFailReason(byte[] contentFile, out InvalidLicenseType type)
        {
            // Start value for the hardware branch. Each differing field is or-ed in with |= so
            // that several changes can be reported at once.
            type = InvalidLicenseType.NoChanges;

            if (contentFile == null || contentFile.Length == 0)
            {
                type = InvalidLicenseType.GenericFailure;
                return "Missing license content.";
            }
            try
            {
                var decryptBuffer = Decrypt(contentFile, "<LICENSE_PASSWORD>", "<LICENSE_SALT>", "<LICENSE_IV_16B>");

                DataLicenseType licenseType;
                byte[] signature;
                byte[] extra;
                byte[] verifyHeaderBuffer;
                byte[] expirationBuffer;
                byte[] verifyDataBuffer;
                byte[] extraInfoBuffer;
                try
                {
                    decryptBuffer
                        .ExtractArrayInfo(out signature)
                        .ExtractArrayInfo(out extra);

                    extra
                        .ExtractArrayInfo(out verifyHeaderBuffer)
                        .ExtractArrayInfo(out expirationBuffer)
                        .ExtractArrayInfo(out verifyDataBuffer)
                        .ExtractArrayInfo(out extraInfoBuffer)
                        ;
                }
                catch
                {
                    type = InvalidLicenseType.GenericFailure;
                    return "Invalid or corrupted license file data";
                }

                // Same 0xff00 mask as CheckLicense, so both methods classify a license the same
                // way.
                licenseType = (DataLicenseType)(BitConverter.ToInt32(verifyHeaderBuffer, 0) & 0xff00);

                switch (licenseType)
                {
                    case DataLicenseType.MachineInformation:
                        {
                            // Holds the same five fields in the same order as the license's verify
                            // data, which allows the field-by-field comparison below.
                            var machineInfoBuffer = getMachineInfo();
                            // check separately the different messages
                            string productID;
                            string productVersion;
                            string serialNumber;
                            string diskSignature;
                            string processorId;

                            //content
                            try
                            {
                                verifyDataBuffer
                                    .ExtractArrayInfo(out productID)
                                    .ExtractArrayInfo(out productVersion)
                                    .ExtractArrayInfo(out serialNumber)
                                    .ExtractArrayInfo(out diskSignature)
                                    .ExtractArrayInfo(out processorId);
                            }
                            catch
                            {
                                type = InvalidLicenseType.GenericFailure;
                                return "Invalid or corrupted license file data";
                            }

                            string localProductID;
                            string localProductVersion;
                            string localSerialNumber;
                            string localDiskSignature;
                            string localProcessorId;

                            // Not guarded, because getMachineInfo always builds exactly these five
                            // fields.
                            machineInfoBuffer
                                .ExtractArrayInfo(out localProductID)
                                .ExtractArrayInfo(out localProductVersion)
                                .ExtractArrayInfo(out localSerialNumber)
                                .ExtractArrayInfo(out localDiskSignature)
                                .ExtractArrayInfo(out localProcessorId);

                            // Product name is compared exactly; the version is compared only on
                            // Major and Minor against LicensedProductVersion_ToCheck. A mismatch
                            // returns early, so hardware differences are not reported for another
                            // product's license.
                            if (!string.Equals(productID, LicensedProductName) ||
                                Version.Parse(productVersion).Major != Version.Parse(LicensedProductVersion_ToCheck).Major ||
                                Version.Parse(productVersion).Minor != Version.Parse(LicensedProductVersion_ToCheck).Minor)
                            {
                                type = InvalidLicenseType.Product;
                                return $"Invalid license: the license file is for {productID} at version {productVersion}.";
                            }

                            // Collects every differing hardware field. If serial and processor
                            // both differ, the message is "HW changed in: SerialNumber
                            // ProcessorId" and type carries both flags. Both sides hold hash bytes
                            // decoded by the same UTF-8 extraction.
                            StringBuilder sb = new StringBuilder("HW changed in:");
                            if (serialNumber != localSerialNumber)
                            {
                                type |= InvalidLicenseType.SerialNumber;
                                sb.Append(" SerialNumber");
                            }
                            if (diskSignature != localDiskSignature)
                            {
                                type |= InvalidLicenseType.DiskSignature;
                                sb.Append(" DiskSignature");
                            }
                            if (processorId != localProcessorId)
                            {
                                type |= InvalidLicenseType.ProcessorId;
                                sb.Append(" ProcessorId");
                            }

                            // default is the zero value of InvalidLicenseType, so this reports
                            // success only when NoChanges is zero and no flag was added.
                            if (type == default) return "NO problem";
                            else return sb.ToString();
                        }
                    case DataLicenseType.IPInformation:
                        {
                            // check separately the different messages
                            string licensedProductId;
                            string licensedVersion;
                            byte[] ipBytesAddr;
                            byte[] macBytesAddr;
                            //content
                            try
                            {
                                verifyDataBuffer
                                    .ExtractArrayInfo(out licensedProductId)
                                    .ExtractArrayInfo(out licensedVersion)
                                    .ExtractArrayInfo(out ipBytesAddr)
                                    .ExtractArrayInfo(out macBytesAddr);
                            }
                            catch
                            {
                                type = InvalidLicenseType.GenericFailure;
                                return "Invalid or corrupted license file data";
                            }

                            if (!String.Equals(licensedProductId, LicensedProductName) ||
                                Version.Parse(licensedVersion).Major != Version.Parse(LicensedProductVersion_ToCheck).Major ||
                                Version.Parse(licensedVersion).Minor != Version.Parse(LicensedProductVersion_ToCheck).Minor)
                            {
                                type = InvalidLicenseType.Product;
                                return $"Invalid license: the license file is for {licensedProductId} at version {licensedVersion}.";
                            }

                            // A missing or virtual IP both arrive as InvalidOperationException and
                            // are reported as IPAddress. Otherwise the hashed MAC of the adapter
                            // that owns that IP is compared with the licensed MAC hash.
                            try
                            {
                                var macAddress = TestIpAddressAgainstLocal(ipBytesAddr);
                                var localMacBytesAddr = GetSystemInformation.CalculateHash(macAddress);

                                if (!macBytesAddr.SequenceEqual(localMacBytesAddr))
                                {
                                    type = InvalidLicenseType.MACAddress;
                                    return "MAC Address changed";
                                }

                                return "NO problem";
                            }
                            catch (InvalidOperationException)
                            {
                                type = InvalidLicenseType.IPAddress;
                                return "IP Address changed";
                            }
                        }
                }

                // Reached only for an unrecognized masked license type.
                type = InvalidLicenseType.GenericFailure;
                return "Invalid license: the license file is not valid.";
            }
            catch (CorruptedLicenseFileException)
            {
                type = InvalidLicenseType.GenericFailure;
                return "Invalid or corrupted license file data";
            }
        }

        /// <summary>
        /// Same flow as the byte overload, but the timer state carries the path. Each periodic
        /// check therefore rereads the file, so replacing or removing it takes effect at the next
        /// tick. A missing file is reported by CheckLicense(string) as MissingLicenseFileException,
        /// while the trial branches below test for MissingLicenseException.
        /// </summary>
        public static void Initialize(
            string licenceFile,
            InitializedWrapper initializedWrapper,
            bool reportMissingLicense,
            bool fallbackInTrial,
            bool closeAfterTrial,
            int checkLicenseTime,
            int trialExpirationPeriod,
            out byte[] extraInfo)
        {
            extraInfo = new byte[0];

            _InitializedWrapper = initializedWrapper;

            try
            {
                _TrialExpirationPeriod = trialExpirationPeriod;
                CheckLicense(licenceFile,
                    out DateTime expirationDt, out DataLicenseType licenseType, out extraInfo);

                _InitializedWrapper.Initialized = true;

                // Timer state is { closeAfterTrial, licenceFile } for LicenseCheck_Elapsed_file to
                // unpack, with the same due time and period as the byte overload.
                checkTimer = new Timer(LicenseCheck_Elapsed_file, new object[] { closeAfterTrial, licenceFile }, checkLicenseTime, checkLicenseTime);
            }
            catch (Exception ex)
            {
                if (ex is MissingLicenseException && reportMissingLicense)
                {
                    throw;
                }
                else if (ex is MissingLicenseException && fallbackInTrial)
                {
                    // As in the byte overload, the trial clock starts only once for a wrapper that
                    // is already marked initialized.
                    if (!_InitializedWrapper.Initialized)
                    {
                        checkTimer = new Timer(TrialModeTimer_Elapsed, closeAfterTrial, _TrialExpirationPeriod, -1);
                        _InitializedWrapper.Initialized = true;
                    }
                    throw new FallbackInTrialModeException("If the application catch this exception, the component will continue in Trial mode.", ex);
                }
                else
                {
                    if (closeAfterTrial)
                    {
                        Environment.FailFast("Something goes wrong: " + ex.Message);
                        Environment.Exit(0);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// The periodic file re-check. It behaves like LicenseCheck_Elapsed_stream but goes through
        /// path resolution again each time, so a license file deleted after startup clears
        /// Initialized.
        /// </summary>
        private static void LicenseCheck_Elapsed_file(object sender)
        {
            var closeAfterTrial = false;
            try
            {
                var inObj = (object[])sender;
                closeAfterTrial = (bool)inObj[0];
                CheckLicense(inObj[1] as string, out var expirationDt, out var licenseType, out var extraInfo);
            }
            catch (Exception ex)
            {
                _InitializedWrapper.Initialized = false;

                if (closeAfterTrial)
                {
                    Environment.FailFast("Application license problem: " + ex.Message);
                    Environment.Exit(0);
                }
            }
        }

        #region Hardware info
        /// <summary>
        /// Cached for the lifetime of the process after the first native or WMI query. A hardware
        /// change after that first read is not seen until restart.
        /// </summary>
        private static byte[] serialNumber = null;
        private static byte[] SerialNumber
        {
            get
            {
                if (serialNumber == null) serialNumber = GetSystemInformation.GetSerialNumber();
                return serialNumber;
            }
        }
        /// <summary>
        /// Same lazy caching as SerialNumber, for the hashed processor identifier.
        /// </summary>
        private static byte[] processorId = null;
        private static byte[] ProcessorId
        {
            get
            {
                if (processorId == null) processorId = GetSystemInformation.GetProcessorId();
                return processorId;
            }
        }
        /// <summary>
        /// Same lazy caching, for the hashed disk value.
        /// </summary>
        private static byte[] diskSignature = null;
        private static byte[] DiskSignature
        {
            get
            {
                if (diskSignature == null) diskSignature = GetSystemInformation.GetDiskSignature();
                return diskSignature;
            }
        }

        /// <summary>
        /// Field order (name, version, serial, disk, processor) must match the ExtractArrayInfo
        /// chain in the MachineInformation branch of TestLicenseFailReason. The three hardware
        /// fields are 32-byte HMAC-SHA256 digests.
        /// </summary>
        private static byte[] getMachineInfo()
        {
            byte[] buffer = new byte[0];
            buffer = buffer.AppendArrayInfo(LicensedProductName);
            buffer = buffer.AppendArrayInfo(LicensedProductVersion_ToCheck);
            buffer = buffer.AppendArrayInfo(SerialNumber);
            buffer = buffer.AppendArrayInfo(DiskSignature);
            buffer = buffer.AppendArrayInfo(ProcessorId);
            return buffer;
        }
        private static byte[] getMachineInfoExtra(byte[] extraData)
        {
            // Request layout [type][machine info][extra], mirroring getIpInfoExtra but tagged
            // MachineInformation.
            var info = BitConverter.GetBytes((int)DataLicenseType.MachineInformation);
            var machineInfo = getMachineInfo();

            byte[] buffer = new byte[0];
            buffer = buffer.AppendArrayInfo(info);
            buffer = buffer.AppendArrayInfo(machineInfo);
            buffer = buffer.AppendArrayInfo(extraData);
            return buffer;
        }
        /// <summary>
        /// Writes the encrypted machine request to LicenseRequestFilename inside path, overwriting
        /// any earlier request, and returns the full file path. If pathToExtraDataFile is empty or
        /// does not exist, no error is raised and the extra field is left empty.
        /// </summary>
        public static string LicenseByMachineId(string path, string pathToExtraDataFile = null)
        {
            byte[] contentFile = null;
            if (!String.IsNullOrEmpty(pathToExtraDataFile) && File.Exists(pathToExtraDataFile)) contentFile = File.ReadAllBytes(pathToExtraDataFile);

            var contentFilePath = Path.Combine(path, LicenseRequestFilename);
            var dataBuffer = getMachineInfoExtra(contentFile);
            dataBuffer = Encrypt(dataBuffer, "<LICENSE_PASSWORD>", "<LICENSE_SALT>", "<LICENSE_IV_16B>");
            File.WriteAllBytes(contentFilePath, dataBuffer);
            return contentFilePath;
        }
        public static string LicenseByIpAddress(string path, IPAddress ipAddress, string pathToExtraDataFile = null)
        {
            // Runs first so that an IP not owned by a non-virtual local adapter throws
            // InvalidOperationException before any file is touched; it also supplies the MAC to
            // hash.
            var macAddress = TestIpAddressAgainstLocal(GetSystemInformation.CalculateHash(ipAddress.GetAddressBytes()));
            byte[] contentFile = null;
            if (!String.IsNullOrEmpty(pathToExtraDataFile) && File.Exists(pathToExtraDataFile)) contentFile = File.ReadAllBytes(pathToExtraDataFile);

            var contentFilePath = Path.Combine(path, LicenseRequestFilename);
            var dataBuffer = getIpInfoExtra(ipAddress, macAddress, contentFile);
            dataBuffer = Encrypt(dataBuffer, "<LICENSE_PASSWORD>", "<LICENSE_SALT>", "<LICENSE_IV_16B>");
            File.WriteAllBytes(contentFilePath, dataBuffer);
            return contentFilePath;
        }
        /// <summary>
        /// Decrypts a request, reads its three fields by position and rewrites the file with the
        /// third field replaced by extraData. An existing non-empty third field is kept, and an
        /// exception is thrown, unless replace is set. With replace set, a null extraData clears
        /// the field, because AppendArrayInfo writes an empty one. Trailing padding zeros from
        /// Decrypt are dropped along with the remainder after the third field.
        /// </summary>
        public static string AddExtraData(string path, byte[] extraData, bool replace = false)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("License request file does not exist.", path);

            var encryptedContentLicence = File.ReadAllBytes(path);
            var contentLicence = Decrypt(encryptedContentLicence, "<LICENSE_PASSWORD>", "<LICENSE_SALT>", "<LICENSE_IV_16B>");
            byte[] sign;
            byte[] header;
            byte[] extra;

            contentLicence
                .ExtractArrayInfo(out sign)
                .ExtractArrayInfo(out header)
                .ExtractArrayInfo(out extra);

            if (extra != null && extra.Length != 0 && !replace)
            {
                throw new InvalidOperationException("License request contains extra information.");
            }

            byte[] newContent = new byte[0];
            // The first two fields are copied back byte for byte, so the request type and data
            // stay exactly as written; only the third field changes.
            newContent = newContent.AppendArrayInfo(sign)
                                   .AppendArrayInfo(header)
                                   .AppendArrayInfo(extraData);
            newContent = Encrypt(newContent, "<LICENSE_PASSWORD>", "<LICENSE_SALT>", "<LICENSE_IV_16B>");
            File.WriteAllBytes(path, newContent);
            return path;
        }
        /// <summary>
        /// Same rewrite as the byte overload, reading the new extra data from a file. The
        /// existing-extra check runs before the extra file is read, and a missing extra file throws
        /// before anything is written, so the request is left unchanged in both error cases.
        /// </summary>
        public static string AddExtraData(string path, string pathToExtraDataFile, bool replace = false)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("License request file does not exist.", path);

            var encryptedContentLicence = File.ReadAllBytes(path);
            var contentLicence = Decrypt(encryptedContentLicence, "<LICENSE_PASSWORD>", "<LICENSE_SALT>", "<LICENSE_IV_16B>");
            byte[] sign;
            byte[] header;
            byte[] extra = null;

            contentLicence
                .ExtractArrayInfo(out sign)
                .ExtractArrayInfo(out header)
                .ExtractArrayInfo(out extra);

            if (extra != null && extra.Length != 0 && !replace)
            {
                throw new InvalidOperationException("License request contains extra information.");
            }

            if (!String.IsNullOrEmpty(pathToExtraDataFile) && File.Exists(pathToExtraDataFile)) extra = File.ReadAllBytes(pathToExtraDataFile);
            else throw new FileNotFoundException("Extra data file does not exist.", pathToExtraDataFile);

            byte[] newContent = new byte[0];
            newContent = newContent.AppendArrayInfo(sign)
                                   .AppendArrayInfo(header)
                                   .AppendArrayInfo(extra);
            newContent = Encrypt(newContent, "<LICENSE_PASSWORD>", "<LICENSE_SALT>", "<LICENSE_IV_16B>");
            File.WriteAllBytes(path, newContent);
            return path;
        }
        #endregion

        /// <summary>
        /// Resolves the argument before checking. An existing file is used as given, a null or
        /// empty value means the current directory, and a directory gets LicenseFilename appended,
        /// so "dir" becomes "dir/" plus LicensedProductName plus ".lic". A missing directory or
        /// license file throws MissingLicenseFileException.
        /// </summary>
        public static void CheckLicense(string licenseFileOrPath,
            out DateTime expirationDt, out DataLicenseType licenseType, out byte[] extraInfoArray)
        {
            if (!File.Exists(licenseFileOrPath))
            {
                if (String.IsNullOrEmpty(licenseFileOrPath)) licenseFileOrPath = Environment.CurrentDirectory;
                if (!Directory.Exists(licenseFileOrPath))
                {
                    throw new MissingLicenseFileException(licenseFileOrPath, $"{licenseFileOrPath} directory does not exist.");
                }
                else
                {
                    licenseFileOrPath = Path.Combine(licenseFileOrPath, LicenseFilename);
                    if (!File.Exists(licenseFileOrPath))
                    {
                        throw new MissingLicenseFileException(licenseFileOrPath, $"{licenseFileOrPath} license does not exist.");
                    }
                }
            }
            CheckLicense(File.ReadAllBytes(licenseFileOrPath), out expirationDt, out licenseType, out extraInfoArray);
        }

        /// <summary>
        /// Uses the same path resolution as CheckLicense(string). Unlike the byte overload, a
        /// missing file throws MissingLicenseFileException instead of returning a message.
        /// </summary>
        public static string TestLicenseFailReason(string licenseFileOrPath, out InvalidLicenseType type)
        {
            if (!File.Exists(licenseFileOrPath))
            {
                if (String.IsNullOrEmpty(licenseFileOrPath)) licenseFileOrPath = Environment.CurrentDirectory;
                if (!Directory.Exists(licenseFileOrPath))
                {
                    throw new MissingLicenseFileException(licenseFileOrPath, $"{licenseFileOrPath} directory does not exist.");
                }
                else
                {
                    licenseFileOrPath = Path.Combine(licenseFileOrPath, LicenseFilename);
                    if (!File.Exists(licenseFileOrPath))
                    {
                        throw new MissingLicenseFileException(licenseFileOrPath, $"{licenseFileOrPath} license does not exist.");
                    }
                }
            }
            return TestLicenseFailReason(File.ReadAllBytes(licenseFileOrPath), out type);
        }

        /// <summary>
        /// Default HMAC key for every CalculateHash call in this file. All hardware and address
        /// digests in requests and licenses depend on it, so changing it makes every issued license
        /// fail to match.
        /// </summary>
        private static byte[] fixedInitKey = new UTF8Encoding().GetBytes("<HASH_KEY>");

        /// <summary>
        /// Collects hardware facts and hashes them. Each getter asks the native library first,
        /// falls back to a WMI query only when GetSingleInformation returns the fallback marker,
        /// and always returns an HMAC-SHA256 digest of the resulting text.
        /// </summary>
        private static class GetSystemInformation
        {
            #region Types
            /// <summary>
            /// Values are passed as int to the native entry point to select which fact to return.
            /// </summary>
            private enum InfoToRequest
            {
                SerialNumber = 0x1,
                DiskSignature = 0x2,
                ProcessorId = 0x3,
                IpAddress = 0x4,
                HostName = 0x5,
                CheckSignature = 0x1000
            }
            #endregion
            #region Management fallback
            /// <summary>
            /// Returned by the native-path GetSingleInformation instead of data when the fallback
            /// is enabled. Each getter compares its result with it to switch to the WMI overload.
            /// </summary>
            private const string SystemManagementFallbackMarker = "UseSystemManagementFallback";
            /// <summary>
            /// System.Management and two of its types are loaded by reflection on the first WMI
            /// query and cached for the later ones.
            /// </summary>
            private static Assembly systemManagement = null;
            private static Type managementObjectSearcherType = null;
            private static Type managementExceptionType = null;
            #endregion

            #region LicenseManager interface
            /// <summary>
            /// One exported name shared by all four imports. Platform invoke binds a library only
            /// on the first call, so only the library for the running architecture has to be
            /// present.
            /// </summary>
            private const string LicenseManagerEntryPoint = "LicenseManager_GetSingleInformation";
            private const string LibraryName_x86 = "J2CBridge" + "_x86";
            private const string LibraryName_x64 = "J2CBridge" + "_x64";
            private const string LibraryName_Arm = "J2CBridge" + "_Arm";
            private const string LibraryName_Arm64 = "J2CBridge" + "_Arm64";
            [DllImport(LibraryName_x86, EntryPoint = LicenseManagerEntryPoint)]
            static extern IntPtr LicenseManager_x86_GetSingleInformation(int infoToRequest, int platformId, int procArch, IntPtr data, int length);
            [DllImport(LibraryName_x64, EntryPoint = LicenseManagerEntryPoint)]
            static extern IntPtr LicenseManager_x64_GetSingleInformation(int infoToRequest, int platformId, int procArch, IntPtr data, int length);
            [DllImport(LibraryName_Arm, EntryPoint = LicenseManagerEntryPoint)]
            static extern IntPtr LicenseManager_Arm_GetSingleInformation(int infoToRequest, int platformId, int procArch, IntPtr data, int length);
            [DllImport(LibraryName_Arm64, EntryPoint = LicenseManagerEntryPoint)]
            static extern IntPtr LicenseManager_Arm64_GetSingleInformation(int infoToRequest, int platformId, int procArch, IntPtr data, int length);

            /// <summary>
            /// Calls the import matching the process architecture with the OS platform id and the
            /// architecture as ints, and passes no buffer (IntPtr.Zero, 0). The returned pointer is
            /// read as a null-terminated ANSI string but not freed here, so its memory stays with
            /// the native library.
            /// </summary>
            private static string GetSingleInformation(InfoToRequest infoToRequest)
            {
                if (CheckLicenseInformation.UseSystemManagementFallback) return SystemManagementFallbackMarker;
                IntPtr pInformation;
                var platformId = (int)Environment.OSVersion.Platform;
                var procArch = RuntimeInformation.ProcessArchitecture;
                switch (procArch)
                {
                    case Architecture.X86: pInformation = LicenseManager_x86_GetSingleInformation((int)infoToRequest, platformId, (int)procArch, IntPtr.Zero, 0); break;
                    case Architecture.X64: pInformation = LicenseManager_x64_GetSingleInformation((int)infoToRequest, platformId, (int)procArch, IntPtr.Zero, 0); break;
                    case Architecture.Arm: pInformation = LicenseManager_Arm_GetSingleInformation((int)infoToRequest, platformId, (int)procArch, IntPtr.Zero, 0); break;
                    case Architecture.Arm64: pInformation = LicenseManager_Arm64_GetSingleInformation((int)infoToRequest, platformId, (int)procArch, IntPtr.Zero, 0); break;
                    default: throw new InvalidOperationException($"Unable to find entry point for {procArch}. Check installation or contact vendor.");
                }
                // A null pointer means the library had no value for this request, and it becomes
                // InvalidOperationException that names the request and the platform.
                if (pInformation == IntPtr.Zero) throw new InvalidOperationException($"Unable to get information for {infoToRequest} on {Environment.OSVersion.Platform}");
                return Marshal.PtrToStringAnsi(pInformation);
            }
            #endregion

            /// <summary>
            /// Writes the text as UTF-8 and rewinds to position 0, so the hash reads from the first
            /// byte. The writer is left undisposed, which keeps the underlying MemoryStream open
            /// for the caller.
            /// </summary>
            private static Stream GenerateStreamFromString(string s)
            {
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(s);
                writer.Flush();
                stream.Position = 0;
                return stream;
            }

            /// <summary>
            /// HMAC-SHA256 of the UTF-8 bytes of s, always 32 bytes. A null initKey selects
            /// fixedInitKey, so both request building and checking use the same key.
            /// </summary>
            internal static byte[] CalculateHash(string s, byte[] initKey = null)
            {
                if (initKey == null) initKey = fixedInitKey;
                using (var stream = GenerateStreamFromString(s))
                {
                    using (var hash = new HMACSHA256(initKey))
                    {
                        return hash.ComputeHash(stream);
                    }
                }
            }

            /// <summary>
            /// Byte overload with the same key rule. Equal inputs always give equal digests, which
            /// is what TestIpAddressAgainstLocal relies on when it compares stored hashes.
            /// </summary>
            internal static byte[] CalculateHash(byte[] input, byte[] initKey = null)
            {
                if (initKey == null) initKey = fixedInitKey;
                using (var hash = new HMACSHA256(initKey))
                {
                    return hash.ComputeHash(input);
                }
            }

            /// <summary>
            /// Gets the serial number of the machine
            /// </summary>
            /// <returns></returns>
            public static byte[] GetSerialNumber()
            {
                // A WMI query that fails or finds nothing returns an empty string, which is then
                // hashed like any other value instead of throwing.
                var result = GetSingleInformation(InfoToRequest.SerialNumber);
                if (result.Equals(SystemManagementFallbackMarker))
                {
                    // Fallback reads the SerialNumber property of Win32_baseboard and takes the
                    // first board object that exposes it.
                    result = GetSingleInformation("Win32_baseboard", "SerialNumber", null);
                }
                return CalculateHash(result);
            }
            /// <summary>
            /// Gets the Disk signature of the machine
            /// </summary>
            /// <returns></returns>
            public static byte[] GetDiskSignature()
            {
                var result = GetSingleInformation(InfoToRequest.DiskSignature);
                if (result.Equals(SystemManagementFallbackMarker))
                {
                    // Fallback reads SerialNumber from Win32_DiskDrive. With several drives, the
                    // first one WMI enumerates supplies the value.
                    result = GetSingleInformation("Win32_DiskDrive", "SerialNumber", null);
                }
                return CalculateHash(result);
            }
            /// <summary>
            /// Gets the host name of the machine
            /// </summary>
            /// <returns></returns>
            public static byte[] GetHostName()
            {
                var result = GetSingleInformation(InfoToRequest.HostName);
                if (result.Equals(SystemManagementFallbackMarker))
                {
                    result = Dns.GetHostName();
                }
                return CalculateHash(result);
            }
            /// <summary>
            /// Gets the processor id
            /// </summary>
            /// <returns></returns>
            public static byte[] GetProcessorId()
            {
                var result = GetSingleInformation(InfoToRequest.ProcessorId);
                if (result.Equals(SystemManagementFallbackMarker))
                {
                    // Fallback reads ProcessorId from Win32_Processor, taking the first processor
                    // enumerated.
                    result = GetSingleInformation("Win32_Processor", "ProcessorId", null);
                }
                return CalculateHash(result);
            }
            /// <summary>
            /// Runs the WQL query "select property from managedObject" through reflection, so
            /// nothing is compiled against System.Management. For example, ("Win32_Processor",
            /// "ProcessorId") becomes "select ProcessorId from Win32_Processor". It returns the
            /// first non-array matching property value as text, an empty string for a null value,
            /// and an empty string when anything fails, including loading the assembly. When infos
            /// is given, it also receives an "object - property - value" line.
            /// </summary>
            private static string GetSingleInformation(string managedObject, string property, IList<string> infos)
            {
                try
                {
                    if (systemManagement == null) systemManagement = Assembly.Load("System.Management, Version = 4.0.0.0, Culture = neutral, PublicKeyToken = b03f5f7f11d50a3a");
                    if (managementObjectSearcherType == null) managementObjectSearcherType = systemManagement.GetType("System.Management.ManagementObjectSearcher", true);
                    if (managementExceptionType == null) managementExceptionType = systemManagement.GetType("System.Management.ManagementException", true);

                    object objectSearcher = Activator.CreateInstance(managementObjectSearcherType, $"select {property} from {managedObject}");
                    Type managementObjectType = null;
                    Type propertyDataType = null;
                    foreach (var managementObject in (IEnumerable)managementObjectSearcherType.InvokeMember(@"Get", BindingFlags.InvokeMethod, null, objectSearcher, null))
                    {
                        // The object and property types are taken from the first instances seen
                        // and reused for the rest of the loop, since every object the searcher
                        // returns has the same runtime type.
                        if (managementObjectType == null) managementObjectType = managementObject.GetType();
                        foreach (var item in (IEnumerable)managementObjectType.InvokeMember(@"get_Properties", BindingFlags.InvokeMethod, null, managementObject, null))
                        {
                            if (item == null) continue;
                            if (propertyDataType == null) propertyDataType = item.GetType();
                            if (propertyDataType.InvokeMember(@"Name", BindingFlags.GetProperty, null, item, null).Equals(property))
                            {
                                // Array-valued properties are skipped, because their ToString
                                // would give a type name rather than a usable identifier.
                                if ((bool)propertyDataType.InvokeMember(@"IsArray", BindingFlags.GetProperty, null, item, null)) continue;

                                var res = propertyDataType.InvokeMember(@"Value", BindingFlags.GetProperty, null, item, null);
                                if (infos != null) infos.Add($"{managedObject} - {property} - {res}");
                                return res != null ? res.ToString() : string.Empty;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A WMI ManagementException, such as access denied, is treated like any other
                    // failure here, so the method falls through to the empty-string result.
                    if (ex.GetType() == managementExceptionType)
                    {
                        // Access denied
                    }
                }

                return string.Empty;
            }
        }
    }
}
