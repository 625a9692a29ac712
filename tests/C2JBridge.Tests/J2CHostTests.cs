using System;
using System.IO;
using Xunit;

namespace C2JBridge.Tests
{
    /// <summary>
    /// Issue 8: a Java program hosts the bridge (examples/J2CExample, run as README says): the native library starts .NET in the
    /// Java process. Without a licence the bridge runs in the trial, which here ends the process after one minute.
    /// </summary>
    public class J2CHostTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("j2c").FullName;
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>The output folder of C2JBridge (also with --artifacts-path): C2JBridge.dll, its runtimeconfig, JCOBridge.jar, the native library</summary>
        static readonly string Library = Programs.Output("SELRONIX/C2JBridge");

        /// <summary>Runs the example with the single-file source launcher of the JDK in the temp folder; gives its exit code and output (stdout then stderr)</summary>
        (int code, string output) Run(string jar) => Programs.Run("java", dir, new[] { "-cp", jar, Path.Combine(Programs.Root, "examples", "J2CExample", "J2CExample.java") });

        [Fact]
        public void JavaProgram_StartsDotnet_UsesItsObjectsInTrial()
        {
            var (code, output) = Run(Path.Combine(Library, "JCOBridge.jar"));
            Assert.Equal(0, code);
            Assert.StartsWith("Checking latest Trial License Agreement.", output);
            Assert.EndsWith(" Failed. Available Trial mode running time will be reduced to one minute.\n"
                + "FallbackInTrialModeException: If the application catch this exception, the component will continue in Trial mode.\n"
                + "StringBuilder = Hello from .NET 42, Length = 18\n"
                + "List<string> Count = 3, [1] = two, Contains(\"three\") = true\n", output);
        }

        [Fact]
        public void JavaProgram_WithoutRuntimeConfigBesideTheLibrary_GetsAnException()
        {
            foreach (var file in Directory.GetFiles(Library, "J*")) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            var (code, output) = Run(Path.Combine(dir, "JCOBridge.jar"));
            Assert.Equal(1, code);
            Assert.Contains($"java.lang.IllegalStateException: JCOBridge: .NET not started, {dir}/C2JBridge.runtimeconfig.json failed (0x", output);
        }
    }
}
