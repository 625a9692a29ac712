/*
 * Checks machine identification three ways: by calling the native library's export directly, by
 * running the MachineIdGenerator program as a child process and reading back the request file it
 * writes, and by invoking the licence code's internal members through reflection. Request and
 * licence bytes are split and built only with the licence code's own ExtractArrayInfo,
 * AppendArrayInfo, Encrypt and Decrypt. Every comparison is made against the five fields that
 * getMachineInfo returns for the running machine.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using SELRONIX.LicenseManager.Common;
using Xunit;

namespace C2JBridge.Tests
{
    /// <summary>
    /// Issue 3: the machine values of the native library, the MachineIdGenerator jobs (run as child
    /// processes) and the machine fields TestLicenseFailReason compares. Licence bytes are built
    /// only through the licence code's own members, with an empty signature, so CheckLicense never
    /// accepts them.
    /// </summary>
    public class MachineIdTests
    {
        /// <summary>
        /// Covers public and non-public static members, because most of the methods reached by
        /// reflection are private statics.
        /// </summary>
        const BindingFlags Static = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        // Reached by reflection: the class is internal, and most members used here are private.
        static readonly Type Licensing = typeof(DataLicenseType).Assembly.GetType("SELRONIX.LicenseManager.Common.CheckLicenseInformation", true);
        static readonly string Arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "Arm64" : "x64";

        delegate IntPtr GetSingleInformation(int infoToRequest, int platformId, int procArch, IntPtr data, int length);

        static IntPtr Native(int id)
        {
            // The library is loaded again on each call. The search uses the test assembly's
            // probing paths.
            var lib = NativeLibrary.Load($"J2CBridge_{Arch}", typeof(MachineIdTests).Assembly, null);
            var get = Marshal.GetDelegateForFunctionPointer<GetSingleInformation>(NativeLibrary.GetExport(lib, "LicenseManager_GetSingleInformation"));
            // Passes the OS platform and the process architecture as ints, with no data buffer
            // (zero pointer, length 0).
            return get(id, (int)Environment.OSVersion.Platform, (int)RuntimeInformation.ProcessArchitecture, IntPtr.Zero, 0);
        }

        /// <summary>
        /// Finds exactly one static method by name. The optional types filter on the first and
        /// second parameters to pick between overloads, and Single throws if none or several match.
        /// </summary>
        static MethodInfo Method(string name, Type second = null, Type first = null) => Licensing.GetMethods(Static)
            .Single(m => m.Name == name && (second == null || m.GetParameters()[1].ParameterType == second)
                && (first == null || m.GetParameters()[0].ParameterType == first));

        // Encrypt/Decrypt with their default (placeholder) arguments.
        static byte[] Crypt(string name, byte[] data) => (byte[])Method(name).Invoke(null, new object[] { data, Type.Missing, Type.Missing, Type.Missing });

        /// <summary>
        /// Folds the fields in order, each AppendArrayInfo call extending the previous result. For
        /// example, Append(empty, a, b) is AppendArrayInfo(AppendArrayInfo(empty, a), b).
        /// </summary>
        static byte[] Append(byte[] array, params byte[][] fields) =>
            fields.Aggregate(array, (a, f) => (byte[])Method("AppendArrayInfo", typeof(byte[])).Invoke(null, new object[] { a, f }));

        static byte[][] Fields(byte[] buffer, int count)
        {
            var result = new byte[count][];
            for (int i = 0; i < count; i++)
            {
                var args = new object[] { buffer, null };
                // Each call returns the rest of the buffer and sets its by-ref second parameter.
                // Reflection writes that value back into args[1], so the next pass reads the
                // following field.
                buffer = (byte[])Method("ExtractArrayInfo", typeof(byte[]).MakeByRefType()).Invoke(null, args);
                result[i] = (byte[])args[1];
            }
            return result;
        }

        /// <summary>Product, version, SerialNumber, DiskSignature and ProcessorId hashes of this machine.</summary>
        static byte[][] LocalMachineFields() => Fields((byte[])Method("getMachineInfo").Invoke(null, null), 5);

        /// <summary>The machine part of a request: [type tag][machine info][extra data].</summary>
        static byte[][] RequestMachineFields(string file)
        {
            // Reads only the first two fields, the type tag and the machine info. The extra data
            // is left unread.
            var request = Fields(Crypt("Decrypt", File.ReadAllBytes(file)), 2);
            Assert.Equal((int)DataLicenseType.MachineInformation, BitConverter.ToInt32(request[0], 0));
            return Fields(request[1], 5);
        }

        static string Run(string workDir, params string[] args) =>
            Programs.Dotnet("SELRONIX.LicenseManager.MachineIdGenerator/MachineIdGenerator", workDir, args, timeout: 60000).output;

        [Fact]
        public void NativeLibrary_GivesPersistentMachineValues()
        {
            // Every one of these ids must give a non-zero pointer, and the same address on
            // repeated calls.
            foreach (var id in new[] { 1, 2, 3, 5 })
            {
                Assert.NotEqual(IntPtr.Zero, Native(id));
                Assert.Equal(Native(id), Native(id));
            }
            Assert.NotEqual("", Marshal.PtrToStringAnsi(Native(1)));
            // Only the format differs by architecture: 16 uppercase hex digits on x64, and 0x
            // followed by 16 lowercase hex digits on Arm64.
            Assert.Matches(Arch == "x64" ? "^[0-9A-F]{16}$" : "^0x[0-9a-f]{16}$", Marshal.PtrToStringAnsi(Native(3)));
            Assert.Equal(Dns.GetHostName(), Marshal.PtrToStringAnsi(Native(5)));
            Assert.Equal(IntPtr.Zero, Native(4));      // IpAddress is computed in C#
            Assert.Equal(IntPtr.Zero, Native(0x1000)); // CheckSignature: no meaning here
        }

        [Fact]
        public void Job_NoArgument_WritesRequestInCurrentFolder_WithTheSameMachinePartEachRun()
        {
            // A second run in the same folder rewrites the file, and its machine part must match
            // the first run and the local fields.
            var dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Assert.Contains("License request generated in: JCOBridge.licreq", Run(dir));
                var first = RequestMachineFields(Path.Combine(dir, "JCOBridge.licreq"));
                Run(dir);
                Assert.Equal(first, RequestMachineFields(Path.Combine(dir, "JCOBridge.licreq")));
                Assert.Equal(LocalMachineFields(), first);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void Job_Folder_WritesRequestThere_MissingFolder_PrintsUsage()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Directory.CreateDirectory(Path.Combine(dir, "out"));
                Assert.Contains($"License request generated in: {Path.Combine("out", "JCOBridge.licreq")}", Run(dir, "out"));
                Assert.Equal(LocalMachineFields(), RequestMachineFields(Path.Combine(dir, "out", "JCOBridge.licreq")));

                // A folder that does not exist gives the usage text, and no request lands in the
                // working folder.
                Assert.Contains("Usage MachineIdGenerator <path-to-save-file>", Run(dir, "missing"));
                Assert.False(File.Exists(Path.Combine(dir, "JCOBridge.licreq")));
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>
        /// Indices point into the five machine fields, where 2, 3 and 4 are SerialNumber,
        /// DiskSignature and ProcessorId.
        /// </summary>
        [Theory]
        [InlineData(new int[0], "NO problem")]
        [InlineData(new[] { 2 }, "HW changed in: SerialNumber")]
        [InlineData(new[] { 3, 4 }, "HW changed in: DiskSignature ProcessorId")]
        [InlineData(new[] { 2, 3, 4 }, "HW changed in: SerialNumber DiskSignature ProcessorId")]
        public void TestLicenseFailReason_NamesTheMachineFieldsThatDiffer(int[] changed, string expected)
        {
            var fields = LocalMachineFields();
            foreach (var i in changed) fields[i] = Encoding.ASCII.GetBytes("another machine");
            // Packs the tag, the ticks of a time one day ahead, all machine fields nested as one
            // field, and empty extra data.
            var extra = Append(new byte[0], BitConverter.GetBytes((int)DataLicenseType.MachineInformation),
                BitConverter.GetBytes(DateTime.Now.AddDays(1).Ticks), Append(new byte[0], fields), new byte[0]);
            // The outer layer is the empty signature followed by the extra part, and the whole
            // thing is encrypted.
            var licence = Crypt("Encrypt", Append(new byte[0], new byte[0] /* no signature */, extra));

            var args = new object[] { licence, null };
            Assert.Equal(expected, Method("TestLicenseFailReason", typeof(InvalidLicenseType).MakeByRefType(), typeof(byte[])).Invoke(null, args));
            // Field i sets bit i-2. For example, {3, 4} gives (1<<1)|(1<<2) = 6, OR'd onto
            // NoChanges.
            Assert.Equal(changed.Aggregate(InvalidLicenseType.NoChanges, (t, i) => t | (InvalidLicenseType)(1 << (i - 2))), args[1]);
        }
    }
}
