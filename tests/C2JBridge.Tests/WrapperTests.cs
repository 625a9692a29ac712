/*
 * Runs examples/C2JWrappers as a child process through Programs.Bridge, one part per test, and
 * checks lines of its combined stdout and stderr. Each test instance works in its own temporary
 * folder, which Dispose deletes. The last four facts do not start the example: they test
 * ClassPathBuilder, FilterJCOBridgeArguments and JavaException conversion in-process.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.IO;
using Xunit;

namespace C2JBridge.Tests
{
    /// <summary>
    /// Issue 5: the second bridge example (examples/C2JWrappers) runs one part a test as a child process (the trial ends a
    /// process after one minute here); the pure .NET rules these parts rest on are tested in-process.
    /// </summary>
    public class WrapperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so no two tests share this folder.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("wrappers").FullName;
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// This is the example's build output. Its java subfolder is where wrappers.jar and classes
        /// are expected.
        /// </summary>
        static readonly string exampleDir = Programs.Output("examples/C2JWrappers/C2JWrappers");

        /// <summary>Runs the example with the JDK 17 JVM and <paramref name="args"/>; gives its output (stdout then stderr) once it exited with 0.</summary>
        string Run(params string[] args)
        {
            var (code, all) = Programs.Bridge("C2JWrappers", dir, args);
            // The output is passed as the failure message, so a non-zero exit shows what the
            // example printed.
            Assert.True(code == 0, all);
            return all;
        }

        [Fact]
        public void Wrappers_NewCallsFields_WrapsToRegisteredFunctionTypes()
        {
            var output = Run("wrappers");
            Assert.Contains("Counter c1: count 50, default name default, created 2, Twice(ab) = abab\n", output);
            Assert.Contains("new Upper().Apply(abc) = ABC\n", output);
            Assert.Contains("Wraps(Function): Upper.Apply(x) = X\n", output);
            Assert.Contains("Wraps<Function>(Function): Upper.Apply(y) = Y\n", output);
            Assert.Contains("Prefixer(): Upper.Apply(x) = c1:x\n", output);
            Assert.Contains("Half(): JIntToDoubleFunction.ApplyAsDouble(5) = 2.5\n", output);
        }

        [Fact]
        public void Enumerate_JavaIterableRawAndListAsWrappers()
        {
            var output = Run("enumerate");
            Assert.Contains("steps: c2+1, c2+4\n", output);
            Assert.Contains("counters: Counter c2=5, Counter c3=0\n", output);
        }

        [Fact]
        public void Main_RunnerCallsJavaMainWithTheArguments()
        {
            // After main: the comma splits the arguments, so "a,b c" gives a and "b c". mainof:
            // names the class and then its arguments.
            var output = Run("main:a,b c", "mainof:wrappers.Hello:d");
            Assert.Contains("Hello.main(a, b c) on thread main\nHello.main(d) on thread main\n", output);
        }

        [Fact]
        public void ClassPath_JarAndFolderBuilt_ClassesLoadFromThem()
        {
            var output = Run("classpath");
            var java = Path.Combine(exampleDir, "java");
            // Expects ':' separators and '/' paths, so these strings hold for Linux only.
            Assert.Contains($"ClassPath = {java}/wrappers.jar:{java}/classes\n", output);
            // The JVM's class path starts with JCOBridge.jar from some absolute folder, then the
            // built jar and folder.
            Assert.Matches($@"java.class.path = /\S+/JCOBridge.jar:{java}/wrappers.jar:{java}/classes\n", output);
            Assert.Contains($"wrappers.Counter from jar:file:{java}/wrappers.jar!/wrappers/Counter.class\n", output);
            Assert.Contains($"wrappers.Hello from file:{java}/classes/wrappers/Hello.class\n", output);
        }

        [Fact]
        public void Convert_SwitchesFiltered_PrimitivesAndJavaException()
        {
            // Bridge switches placed around the part name must not appear among the parts the
            // example prints.
            var output = Run("--JVMOption:-Xmx64m", "convert", "--JVMKVOption:a=b");
            Assert.Contains("parts: [convert]\n", output);
            Assert.Contains("Integer 42 as int = 42, int[] as int[] = 1 2\n", output);
            Assert.Contains("SELRONIX.JCOBridge.C2JBridge.Exceptions.IllegalArgumentException: negative step -1\n", output);
        }

        [Fact]
        public void Threads_HandlersOnAttachedAndDaemonThreads_ImportPackageResolvesShortName()
        {
            var output = Run("threads");
            // The negative lookahead checks that attached and daemon handlers run on a thread
            // other than thread 1.
            Assert.Contains("Counter without ImportPackage: ClassNotFoundException\nmain: thread 1\n", output);
            Assert.Matches(@"attached: thread (?!1,)\d+, Java daemon False, Counter = wrappers.Counter, twice = attachedattached\n", output);
            Assert.Matches(@"daemon: thread (?!1,)\d+, Java daemon True, Counter = wrappers.Counter, twice = daemondaemon\n", output);
        }

        [Fact]
        public void ClassPathBuilder_ExpandsWildcardsKeepsOtherElements()
        {
            // a.jar matches the wildcard and notes.txt does not. The expanded jar comes first,
            // /opt/classes is kept as given, and the added b.jar is appended unexpanded.
            File.WriteAllText(Path.Combine(dir, "a.jar"), "");
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
            var builder = new ClassPathBuilder(Path.Combine(dir, "*.jar"), "/opt/classes");
            builder.Add("b.jar");
            Assert.Equal($"{dir}/a.jar:/opt/classes:b.jar", builder.Build());
            // The exception comes from Build, when the wildcard's folder does not exist.
            Assert.Throws<DirectoryNotFoundException>(() => new ClassPathBuilder(Path.Combine(dir, "none", "*.jar")).Build());
            // A wildcard without a folder: the jars of the current folder
            Assert.Equal(string.Join(":", Directory.GetFiles(".", "*.jar")), new ClassPathBuilder("*.jar").Build());
        }

        [Fact]
        public void FilterJCOBridgeArguments_RemovesEverySwitchInAnyCase()
        {
            // Includes upper-case JVMPATH and several switch forms. The non-string 5 and the
            // unknown --JVMOther are kept, in their order.
            var args = new object[] { "--notglobalize", "--LicensePath/x/", "--JCOBridgeHelp", "--JDKHome:x", "--JVMPATH:x", "--JVMClassPath:x", "--JNIVerbosity:x",
                "--JNIOutputFile:x", "--JVMPackages:x", "--JVMKVOption:x=y", "--JVMOption:-Xrs", "mine", 5, "--JVMOther" };
            Assert.Equal(new object[] { "mine", 5, "--JVMOther" }, args.FilterJCOBridgeArguments());
        }

        [Fact]
        public void ExceptionConversion_RegisteredTypeElseTheJavaException()
        {
            // After registration, the slash-form Java name converts to the .NET type, carrying the
            // message, the stack lines joined with new lines, and the cause as InnerException.
            // Converting the unregistered cause returns that same object.
            JCOBridge.RegisterException<SELRONIX.JCOBridge.C2JBridge.Exceptions.IllegalArgumentException>();
            var cause = new JavaException("java.util.NoSuchElementException", "none", null);
            var e = Assert.IsType<SELRONIX.JCOBridge.C2JBridge.Exceptions.IllegalArgumentException>(
                new JavaException("java/lang/IllegalArgumentException", "bad", new[] { "at A.b(A.java:1)" }, cause).Convert());
            Assert.Equal(("bad", "at A.b(A.java:1)" + Environment.NewLine), (e.Message, e.StackTrace));
            Assert.Same(cause, e.InnerException);
            Assert.Same(cause, cause.Convert<SELRONIX.JCOBridge.C2JBridge.Exceptions.IllegalArgumentException>());
        }
    }
}
