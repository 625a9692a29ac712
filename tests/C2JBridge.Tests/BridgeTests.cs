/*
 * Runs the C2JExample program as a child process for each test and asserts on its exit code and
 * its merged output, stdout followed by stderr. Each test gets its own temp folder as working
 * directory, removed in Dispose. Run always removes JAVA_HOME, so the JVM is found only through
 * the switches passed, PATH, or not at all. Tests cover switch handling, the help and error exits,
 * the JVM lookup order, the licence gate, and the calls, arrays and exceptions parts of the
 * example.
 */
using System;
using System.IO;
using Xunit;
using static C2JBridge.Tests.Programs;

namespace C2JBridge.Tests
{
    /// <summary>
    /// Issue 4: the bridge example (examples/C2JExample) runs as a child process, as a user runs it. Without a licence the bridge
    /// runs in a trial that here ends the process after one minute, so each run is bounded well under it.
    /// </summary>
    public class BridgeTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test works in its own folder; Dispose
        /// deletes it recursively.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("bridge").FullName;
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>Runs the example in the temp folder, without JAVA_HOME, with <paramref name="path"/> as PATH when given;
        /// gives its exit code and its output (stdout then stderr).</summary>
        (int code, string output) Run(string path, params string[] args) =>
            Programs.Dotnet("examples/C2JExample/C2JExample", dir, args, e => { e.Remove("JAVA_HOME"); if (path != null) e["PATH"] = path; });

        /// <summary>
        /// Passes one of each bridge switch, followed by the program's own arguments.
        /// </summary>
        [Fact]
        public void Start_SwitchesTakeEffect_OwnArgumentsStay()
        {
            var log = Path.Combine(dir, "logs", "jni.log");
            // The licence path switch takes no colon and ends in a slash, the form its error
            // message in the help test echoes.
            var (code, output) = Run(null, JVMPath, "--JVMClassPath:/opt/app/a.jar", "--JVMOption:-Xmx64m", "--JVMKVOption:example.key=a=b",
                "--JVMPackages:java.util", "--JNIVerbosity:jni", "--JNIOutputFile:" + log, "--LicensePath" + dir + "/", "--NotGlobalize",
                "start", "prop:java.class.path", "prop:example.key", "class:ArrayList", "mine");
            Assert.Equal(0, code);
            // --NotGlobalize is kept in the filtered arguments, and only the bridge switches
            // before it are removed.
            Assert.Contains("FilteredArgs: [--NotGlobalize, start, prop:java.class.path, prop:example.key, class:ArrayList, mine]", output);
            Assert.Contains("java.version = 17.", output);
            Assert.Contains("maxMemory = 64 MiB", output);
            Assert.Contains("globalized = False (No IJVMBridgeCore instances was globalized.)", output);
            // The JVM class path puts JCOBridge.jar first, then the jar given with --JVMClassPath.
            Assert.Matches(@"prop java.class.path = /\S+/JCOBridge.jar:/opt/app/a.jar\n", output);
            Assert.Contains("prop example.key = a=b", output);
            // class:ArrayList resolves because --JVMPackages imported java.util.
            Assert.Contains("class ArrayList = java.util.ArrayList", output);
            // -verbose:jni goes through the vfprintf hook of the native library into the file, not to the output
            Assert.Contains("[jni,resolve]", File.ReadAllText(log));
            Assert.DoesNotContain("[jni,resolve]", output);
        }

        /// <summary>
        /// A null error means help alone; the StartsWith check below then compares against an empty
        /// string and always passes.
        /// </summary>
        [Theory]
        [InlineData("--JCOBridgeHelp", null)]
        [InlineData("--JVMPath:/no/such/jvm", "--JVMPath: error. /no/such/jvm is not a valid file or directory.")]
        [InlineData("--JDKHome:/no/such/jdk", "--JDKHome: error. /no/such/jdk is not a directory.")]
        [InlineData("--LicensePath/no/such/dir/", "--LicensePath error. /no/such/dir is not a directory.")]
        [InlineData("--JNIOutputFile:jni.log", "--JNIOutputFile: error. Problem with : ")]
        public void Start_HelpOrWrongSwitch_PrintsHelpAndExits1(string arg, string error)
        {
            var (code, output) = Run(null, arg, "start");
            Assert.Equal(1, code);
            // The error comes first in the output, before the help text.
            Assert.StartsWith(error ?? "", output);
            Assert.Contains("JCOBridge version 2.4.6.0 - JVM command-line arguments help:", output);
            // The program stops before printing its own arguments.
            Assert.DoesNotContain("FilteredArgs", output);
        }

        /// <summary>
        /// Cases: a PATH holding java; an empty PATH with --JDKHome; an empty PATH and nothing
        /// else, which fails to find the JVM.
        /// </summary>
        [Theory]
        [InlineData("/usr/bin:/bin", false, "java.version = 17.")]
        [InlineData("", true, "java.version = 17.")]
        [InlineData("", false, "System.IO.FileNotFoundException: Unable to find libjvm.so: use --JVMPath:, --JDKHome: or JAVA_HOME.")]
        public void Start_WithoutJVMPath_JDKHomeElseJavaOnPath(string path, bool jdkHome, string expected)
        {
            // No JVMPath here, so lookup depends only on --JDKHome and PATH.
            var (_, output) = Run(path, jdkHome ? new[] { "--JDKHome:" + Programs.JavaHome, "start" } : new[] { "start" });
            Assert.Contains(expected, output);
        }

        [Fact]
        public void LicenceGate_WithoutLicence_RunsInTrial()
        {
            // No licence path is given, so the trial fallback text is expected before the
            // program's own output.
            var (code, output) = Run(null, JVMPath, "start");
            Assert.Equal(0, code);
            Assert.StartsWith("Checking latest Trial License Agreement.", output);
            Assert.Contains(" Failed. Available Trial mode running time will be reduced to one minute.\n"
                + "FallbackInTrialModeException: If the application catch this exception, the component will continue in Trial mode.\nFilteredArgs: [start]\n", output);
        }

        [Fact]
        public void LicenceGate_CorruptedLicenceInLicensePath_EndsAtOnce()
        {
            // A file in the licence folder that is not a licence at all.
            Directory.CreateDirectory(Path.Combine(dir, "lic"));
            File.WriteAllText(Path.Combine(dir, "lic", "JCOBridge.lic"), "not a licence");
            var (code, output) = Run(null, JVMPath, "--LicensePath" + Path.Combine(dir, "lic") + "/", "start");
            // The process ends with exit code 134, without reaching the program's own arguments.
            Assert.Equal(134, code);
            Assert.Contains("Something goes wrong: ", output);
            Assert.DoesNotContain("FilteredArgs", output);
        }

        [Fact]
        public void Calls_StaticInstanceFieldsOverloadsAndNull()
        {
            var (code, output) = Run(null, JVMPath, "calls");
            Assert.Equal(0, code);
            // Each line must end with a newline, so an expected line cannot match the start of a
            // longer one.
            foreach (var line in new[] { "Integer.MAX_VALUE = 2147483647", "Integer.toHexString(255) = ff",
                "Math.max(3, 7) = 7 (Int32)", "Math.max(3, 7) = 7 (Int64)", "Math.max(3.5, 7.25) = 7.25 (Double)", "Math.max(1.5, 0.5) = 1.5 (Single)",
                "String.valueOf(Char) = x", "String.valueOf(Boolean) = true", "String.valueOf(Int16) = 12", "String.valueOf(Byte) = 7", "String.valueOf(String) = text",
                "Character.toUpperCase('a') = A", "list = [one, 2, null], size 3, get(0) = one, get(2) is null = True",
                "Objects.toString(null, \"none\") = none", "System.getProperty(\"no.such.property\") is null = True",
                "StringBuilder = héllo wörld12.5", "Point = x 1, y 5" })
                Assert.Contains(line + "\n", output);
        }

        [Fact]
        public void Arrays_BothWays()
        {
            var (code, output) = Run(null, JVMPath, "arrays");
            Assert.Equal(0, code);
            // The sorted Java int[] comes back as a .NET Int32[] of length 3.
            Assert.Contains("sorted int[] = 1, 2, 3, as .NET Int32[], length 3\n", output);
            Assert.Contains("Arrays.toString(String[]) = [b, a]\n", output);
            Assert.Contains("Arrays.toString(Integer[]) = [5, 6]\n", output);
            Assert.Contains("Short[] as .NET = 7, 8\n", output);
            // Setting an element to null inside the Java array is kept.
            Assert.Contains("after Set(0, c), Set(1, null): [c, null]\n", output);
            Assert.Contains("split = x|y|z (String[])\n", output);
            Assert.Contains("toCharArray = x,y,z\n", output);
        }

        [Fact]
        public void Exceptions_JavaExceptionAsItsType_BindingErrorsKept()
        {
            var (code, output) = Run(null, JVMPath, "exceptions");
            Assert.Equal(0, code);
            Assert.Contains("SELRONIX.JCOBridge.C2JBridge.Exceptions.NumberFormatException: For input string: \"x\"\n", output);
            Assert.Contains("  Java stack: java.base/java.lang.NumberFormatException.forInputString(NumberFormatException.java:", output);
            Assert.Contains("UseDotNet.fail: JavaException: thrown by Java\n", output);
            // The binding failure of the missing method is still recorded after the call.
            Assert.Matches(@"LastBindingException: .*noSuchMethod", output);
        }
    }
}
