using System;
using System.IO;
using Xunit;

namespace C2JBridge.Tests
{
    /// <summary>
    /// Issue 6: Java code of the example (examples/C2JExample/java) uses .NET through org.selronix.jcobridge.
    /// </summary>
    public class J2CTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("j2c").FullName;
        public void Dispose() => Directory.Delete(dir, true);

        static void AssertLines((int code, string output) run, params string[] lines)
        {
            Assert.Equal(0, run.code);
            foreach (var line in lines) Assert.Contains(line + "\n", run.output);
        }

        [Fact]
        public void Globals_BothWays_UnregisterRemoves()
        {
            AssertLines(Example.Run(dir, "globals"), "Java getCLRGlobal(k) = 1.2.3, Major 1", "GetJVMGlobal(fromJava) = [set, by, Java]",
                "after UnregisterCLRGlobal: Java getCLRGlobal(k) = null");
        }

        [Fact]
        public void JavaUsesDotNet_ObjectsTypesEnumsRefsIteratorsEventsDelegatesAssembliesLog()
        {
            // The assembly to load: a copy of xunit.assert.dll in a folder of its own, found only through addPath
            Directory.CreateDirectory(Path.Combine(dir, "plugins"));
            File.Copy(typeof(Assert).Assembly.Location, Path.Combine(dir, "plugins", "xunit.assert.dll"));
            AssertLines(Example.Run(dir, $"dotnet:{dir}/plugins:Xunit.Assert, xunit.assert"),
                "EventLog: Creating object for C2JExample.Counter", "newObject: Counter java",
                "Changed raised by Counter java\nChanged raised by Counter java\nAdd(b) = 2", "Count = 10, Name = renamed", "Math.Max(3, 7) = 7",
                "getEnum: System.DayOfWeek Sunday|Monday|Tuesday|Wednesday|Thursday|Friday|Saturday", "Day = Friday",
                "TryDouble(21, out) = true, out 42", "TryDouble(5, out) from an empty JCRefOut: out 10", "Reverse(ref int[]) = [3, 2, 1]",
                "Rename(ref Counter) = Counter other and renamed", "Items: a b\nShouted: A B", "JCVoidDelegate got a\nJCVoidDelegate got b",
                "Asked raised by Counter renamed: question\nAsk(question) = answer from Java", "Apply(JCDelegate, 20) = 21",
                $"FusionLog: Added {dir}/plugins as repository.", "addReference(xunit.assert) = JCAssembly 1", "getType(Xunit.Assert, xunit.assert) = Xunit.Assert");
        }

        /// <summary>Also the refusals the jobs rest on: an assembly outside the added paths, and a .NET delegate type without a return
        /// value for Java's return value (IJCEventEmit, JCDelegate).</summary>
        [Fact]
        public void DotNetExceptions_ReachJavaAsJCNativeException_ProcessGoesOn()
        {
            var run = Example.Run(dir, "dotnetexceptions", "globals");
            AssertLines(run, "Fail: JCNativeException: CLRExceptionFromJVM [System.InvalidOperationException]|Fail called from Java|",
                "NoSuchMethod: JCNativeException: CLRExceptionFromJVM [System.Reflection.InvalidFilterCriteriaException]|Unable to find a public instance method named NoSuchMethod with args: System.String |",
                "newObject: CLRExceptionFromJVM [System.TypeLoadException]", "addReference without addPath: CLRExceptionFromJVM [System.IO.FileLoadException]",
                "IJCEventEmit on Changed: CLRExceptionFromJVM [System.InvalidOperationException]|Event Changed needs a return type.|",
                "Java getCLRGlobal(k) = 1.2.3, Major 1");
            Assert.Matches(@"JCDelegate as Action<string>: CLRExceptionFromJVM \[System.InvalidOperationException\]\|Event System.Action`1\[\[System.String, .*\]\] needs a return type.\|\n", run.output);
        }

        /// <summary>Issue 9 (Windows only): a Java component in a .NET window stops at the JVM's missing display here; a .NET control in a
        /// Java JCControl goes through the native callbacks to the loading of C2JBridgeDesktop, which cannot load WPF here.</summary>
        [Fact]
        public void Visual_StopsAtDisplayAndAtLoadingTheWpfPart()
        {
            var run = Example.Run(dir, "visual");
            AssertLines(run, "GetJCGraphicContainer: JavaException: ", "No X11 DISPLAY variable was set,");
            Assert.Contains("JCControl: CLRExceptionFromJVM [System.Reflection.TargetInvocationException]|Exception has been thrown by the target of an invocation.|" +
                "System.IO.FileLoadException: Could not load file or assembly 'PresentationFramework", run.output);
        }
    }
}
