/*
 * Tests the licence tools, IpAddressIdGenerator and LicenseViewer, run as child processes, and the
 * calls of LicenseManagerWrapper. Through reflection on the non-public class
 * CheckLicenseInformation, the helpers decrypt request files into their fields and build encrypted
 * licences with an empty signature, using the same encrypt, field append and IP info routines as
 * the code under test. Local is the first non-virtual IPv4 address of the machine, and the tests
 * need one; the requests and licences are built around it. Each test uses its own temp folder,
 * which the tool runs also get as HOME.
 */
using SELRONIX.LicenseManager.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Xunit;

namespace C2JBridge.Tests
{
    /// <summary>
    /// Issue 2: the licence programs run as child processes on inputs made here, and the calls of
    /// LicenseManagerWrapper. Requests and licences are built only by the code's own members, with
    /// its own (placeholder) secrets; no licence whose signature passes can be made.
    /// </summary>
    public class LicenseTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("lic").FullName;
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// First throws if the machine has no non-virtual IPv4 address, which makes the static
        /// initialisation and so every test in the class fail.
        /// </summary>
        static readonly IPMacPair Local = LicenseManagerWrapper.UsableIpAddress()
            .First(p => !p.IsVirtualInterface && p.IPAddress.AddressFamily == AddressFamily.InterNetwork);

        /// <summary>
        /// Project folder and program name pairs, as Programs.Dotnet takes them.
        /// </summary>
        const string IpGen = "SELRONIX.LicenseManager.IpAddressIdGenerator/IpAddressIdGenerator", Viewer = "SELRONIX.LicenseManager.LicenseViewer/LicenseViewer";

        /// <summary>Runs a built program (same configuration as the tests) in the temp folder, which is also HOME.</summary>
        string Run(string program, params string[] args) =>
            Programs.Dotnet(program, dir, args, e => { e["HOME"] = dir; e.Remove("XDG_CONFIG_HOME"); }).output;

        #region The code's own non-public members, reached by reflection
        /// <summary>
        /// The non-public class that holds the encryption and field routines the helpers below
        /// call.
        /// </summary>
        static readonly Type Cli = typeof(LicenseManagerWrapper).Assembly.GetType("SELRONIX.LicenseManager.Common.CheckLicenseInformation");
        /// <summary>
        /// Overloads share a name, so the one wanted is picked by the type of its second parameter,
        /// e.g. AppendArrayInfo with a string or with a byte[]. First throws if none matches.
        /// </summary>
        static MethodInfo M(string name, Type second) => Cli.GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
            .First(m => m.Name == name && m.GetParameters()[1].ParameterType == second);
        /// <summary>Encrypt or Decrypt with the secrets the code passes by default.</summary>
        static byte[] Crypt(string name, byte[] data)
        {
            // Selects the overload whose second parameter is a string.
            var m = M(name, typeof(string));
            // Only the data is passed; every other parameter gets its declared default value.
            return (byte[])m.Invoke(null, m.GetParameters().Select((p, i) => i == 0 ? data : p.DefaultValue).ToArray());
        }
        /// <summary>AppendArrayInfo over each field, string or byte[].</summary>
        static byte[] Fields(params object[] fields) => fields.Aggregate(new byte[0], (a, f) => (byte[])M("AppendArrayInfo", f.GetType()).Invoke(null, new[] { a, f }));
        /// <summary>The first three fields of a request file.</summary>
        static byte[][] Read(string path)
        {
            // The whole file is decrypted once, and then the leading fields are peeled off it one
            // at a time.
            var rest = Crypt("Decrypt", File.ReadAllBytes(path));
            return Enumerable.Range(0, 3).Select(_ =>
            {
                // Reflection writes the out parameter back into a[1], which holds the extracted
                // field.
                var a = new object[] { rest, null };
                // The return value is the remainder, and the next iteration reads its field from
                // there.
                rest = (byte[])M("ExtractArrayInfo", typeof(byte[]).MakeByRefType()).Invoke(null, a);
                return (byte[])a[1];
            }).ToArray();
        }
        /// <summary>
        /// The IP information block the code itself builds from an address and a MAC.
        /// </summary>
        static byte[] IpInfo(IPAddress ip, byte[] mac) => (byte[])Cli.GetMethod("getIpInfo", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { ip, mac });
        /// <summary>An IP licence in the code's layout: [signature][header, expiry, data, extra], with an empty signature.</summary>
        static byte[] Licence(DateTime expiry, byte[] data) => Crypt("Encrypt", Fields(new byte[0],
            Fields(BitConverter.GetBytes((int)DataLicenseType.IPInformation), BitConverter.GetBytes(expiry.Ticks), data, new byte[0])));
        #endregion

        [Fact]
        public void IpAddressIdGenerator_NoArgument_PrintsUsageAndUsableAddresses()
        {
            // With no arguments the tool prints its usage and lists the usable addresses, which
            // should include Local.
            var output = Run(IpGen);
            Assert.Contains("Usage IpAddressIdGenerator [path-to-save-file] <ipv4-address-binding>", output);
            Assert.Contains(Local.IPAddress.ToString(), output);
        }

        [Fact]
        public void IpAddressIdGenerator_FolderAndAddress_WritesRequestInFolder()
        {
            var folder = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            var output = Run(IpGen, folder, Local.IPAddress.ToString());
            Assert.Contains($"License request generated in: {folder}/JCOBridge.licreq", output);
            // The first field of the request is the licence type, stored as a little-endian int.
            Assert.Equal(BitConverter.GetBytes((int)DataLicenseType.IPInformation), Read(Path.Combine(folder, "JCOBridge.licreq"))[0]);
        }

        [Fact]
        public void IpAddressIdGenerator_AddressAlone_WritesRequestInMyDocuments()
        {
            // The test makes a Documents folder under the temp HOME, and the request is expected
            // there when no folder is given.
            var documents = Directory.CreateDirectory(Path.Combine(dir, "Documents")).FullName;
            var output = Run(IpGen, Local.IPAddress.ToString());
            Assert.Contains($"License request generated in: {documents}/JCOBridge.licreq", output);
            Assert.True(File.Exists(Path.Combine(documents, "JCOBridge.licreq")));
        }

        [Fact]
        public void IpAddressIdGenerator_AddressNotOnThisMachine_IsRefused()
        {
            // Loopback is not offered as a usable address, so the request is refused.
            var output = Run(IpGen, dir, "127.0.0.1");
            Assert.Contains("A problem occurred: IP was not found on this system.", output);
            // Only files are checked: nothing has been written to the folder.
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void LicenseViewer_ReportsMissingInvalidAndExpiredLicences()
        {
            // A folder without a licence file is reported as missing.
            Assert.Contains($"LICENSE FILE NOT FOUND IN {dir}/JCOBridge.lic", Run(Viewer, dir));
            // A path that does not exist gets the usage text.
            Assert.Contains("Usage LicenseViewer <license-filename or directory>", Run(Viewer, Path.Combine(dir, "none")));

            var lic = Path.Combine(dir, LicenseManagerWrapper.LicenseFilename);
            File.WriteAllText(lic, "not a licence");
            Assert.Contains("INVALID LICENSE FILE: Invalid or corrupted license file data", Run(Viewer, dir));
            // A request decrypts, but its fields are not a licence's: corrupted, not an error.
            File.Move(LicenseManagerWrapper.LicenseByIpAddress(dir, Local.IPAddress), lic, true);
            // A request has the right encryption but the wrong fields, so it is reported as not
            // valid rather than as corrupted data.
            Assert.Contains("INVALID LICENSE FILE: Invalid license: the license file is not valid.", Run(Viewer, dir));

            var expiry = new DateTime(2020, 1, 2, 3, 4, 5);
            // A licence for this machine whose expiry is in the past is reported as expired at
            // that time.
            File.WriteAllBytes(lic, Licence(expiry, IpInfo(Local.IPAddress, Local.MACAddress)));
            Assert.Contains($"EXPIRED LICENSE FILE ON {expiry}", Run(Viewer, dir));
        }

        [Fact]
        public void AddExtraData_AddsRefusesAndReplacesExtraDataOfAnIpRequest()
        {
            // A fresh request has an empty third field, its extra data.
            var request = LicenseManagerWrapper.LicenseByIpAddress(dir, Local.IPAddress);
            var fields = Read(request);
            Assert.Empty(fields[2]);

            // The request path comes back, and its file is rewritten in place.
            Assert.Equal(request, LicenseManagerWrapper.AddExtraData(request, Encoding.UTF8.GetBytes("first")));
            Assert.Equal("first", Encoding.UTF8.GetString(Read(request)[2]));
            // The second field is unchanged by adding extra data.
            Assert.Equal(fields[1], Read(request)[1]);

            // Once extra data is present, a second add is refused, and the file keeps the first
            // data.
            var ex = Assert.Throws<InvalidOperationException>(() => LicenseManagerWrapper.AddExtraData(request, Encoding.UTF8.GetBytes("second")));
            Assert.Equal("License request contains extra information.", ex.Message);
            Assert.Equal("first", Encoding.UTF8.GetString(Read(request)[2]));

            var extraFile = Path.Combine(dir, "extra.txt");
            // A missing extra-data file throws before the request is touched.
            Assert.Throws<FileNotFoundException>(() => LicenseManagerWrapper.AddExtraData(request, extraFile, true));
            File.WriteAllText(extraFile, "second");
            // With true, the extra data already in the request is replaced by the file's text.
            LicenseManagerWrapper.AddExtraData(request, extraFile, true);
            Assert.Equal("second", Encoding.UTF8.GetString(Read(request)[2]));
            // A request file that does not exist throws as well.
            Assert.Throws<FileNotFoundException>(() => LicenseManagerWrapper.AddExtraData(Path.Combine(dir, "none.licreq"), new byte[1]));
        }

        [Fact]
        public void TestLicenseFailReason_NamesWhatDiffers()
        {
            (string, InvalidLicenseType) Reason(byte[] content) => (LicenseManagerWrapper.TestLicenseFailReason(content, out var type), type);
            // The expiry is a year ahead, so only the IP, MAC or product fields can make each
            // licence differ.
            var future = DateTime.Now.AddYears(1);
            Assert.Equal(("NO problem", InvalidLicenseType.NoChanges), Reason(Licence(future, IpInfo(Local.IPAddress, Local.MACAddress))));
            Assert.Equal(("MAC Address changed", InvalidLicenseType.MACAddress), Reason(Licence(future, IpInfo(Local.IPAddress, new byte[] { 2, 0, 0, 0, 0, 9 }))));
            Assert.Equal(("IP Address changed", InvalidLicenseType.IPAddress), Reason(Licence(future, IpInfo(IPAddress.Loopback, Local.MACAddress))));
            // Data in another layout: a product name, a version and two 32-byte fields, reported
            // as a licence for another product.
            Assert.Equal(("Invalid license: the license file is for Other at version 2.4.0.0.", InvalidLicenseType.Product),
                Reason(Licence(future, Fields("Other", "2.4.0.0", new byte[32], new byte[32]))));
            Assert.Equal(("Invalid or corrupted license file data", InvalidLicenseType.GenericFailure), Reason(Encoding.UTF8.GetBytes("not a licence")));
            // Empty content is reported as missing, not as corrupted.
            Assert.Equal(("Missing license content.", InvalidLicenseType.GenericFailure), Reason(new byte[0]));
        }

        [Theory]
        [InlineData("eth0", "02fc00000001", false)]   // paravirtual card of a guest (virtio, locally administered MAC)
        [InlineData("docker0", "0242ac110001", true)] // host-side container bridge, known by name
        [InlineData("eth1", "000000000000", true)]    // no hardware address
        public void IPMacPair_MarksVirtualAdaptersByNameOrMissingMac(string name, string mac, bool isVirtual)
        {
            // The constructor is not public, so Activator reaches it with NonPublic; the arguments
            // are the status, interface type, name, address and MAC bytes parsed from hex.
            var pair = (IPMacPair)Activator.CreateInstance(typeof(IPMacPair), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] {
                System.Net.NetworkInformation.OperationalStatus.Up, System.Net.NetworkInformation.NetworkInterfaceType.Ethernet, name, IPAddress.Parse("192.0.2.9"), Convert.FromHexString(mac) }, null);
            Assert.Equal(isVirtual, pair.IsVirtualInterface);
        }
    }
}
