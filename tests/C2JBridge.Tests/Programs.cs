using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace C2JBridge.Tests
{
    /// <summary>The built programs of the repository, run as child processes as a user runs them.</summary>
    static class Programs
    {
        /// <summary>The JDK of the java found in PATH (the machine's JDK 17), whose folder --JVMPath: takes.</summary>
        internal static readonly string JavaHome = Path.GetDirectoryName(Path.GetDirectoryName(Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator)
            .Select(dir => new FileInfo(Path.Combine(dir, "java"))).First(java => java.Exists).ResolveLinkTarget(true)?.FullName));
        internal static readonly string JVMPath = "--JVMPath:" + JavaHome;

        static readonly string Tests = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
        static string Up(string dir) => dir == null || File.Exists(Path.Combine(dir, "SELRONIX.slnx")) ? dir : Up(Path.GetDirectoryName(dir));
        static string Source([CallerFilePath] string file = "") => file;

        /// <summary>The folder holding SELRONIX.slnx above the tests' folder, else (--artifacts-path) above this source file.</summary>
        internal static readonly string Root = Up(Tests) ?? Up(Source());

        /// <summary>The output folder of <paramref name="project"/> ("folder/name of the .csproj") in the tests' configuration:
        /// folder/bin/Configuration/net10.0, or with --artifacts-path (bin/name/configuration) beside the tests' one.</summary>
        internal static string Output(string project) => Tests.StartsWith(Root + Path.DirectorySeparatorChar)
            ? Path.Combine(Root, Path.GetDirectoryName(project), "bin", Path.GetFileName(Path.GetDirectoryName(Tests)), "net10.0")
            : Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Tests)), Path.GetFileName(project), Path.GetFileName(Tests));

        /// <summary>Runs <paramref name="file"/> with <paramref name="args"/> in <paramref name="dir"/>, its environment changed by
        /// <paramref name="env"/>; ends it and throws after <paramref name="timeout"/> ms; gives its exit code and output (stdout then stderr).</summary>
        internal static (int code, string output) Run(string file, string dir, IEnumerable<string> args, Action<IDictionary<string, string>> env = null, int timeout = 30000)
        {
            var psi = new ProcessStartInfo(file, args) { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            env?.Invoke(psi.Environment);
            using var p = Process.Start(psi);
            var error = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(timeout)) { p.Kill(true); throw new TimeoutException($"{file} {string.Join(" ", args)}: {output.Result + error.Result}"); }
            return (p.ExitCode, output.Result + error.Result);
        }

        /// <summary>Runs the dll of <paramref name="project"/> (see <see cref="Output"/>) with the dotnet that runs the tests.</summary>
        internal static (int code, string output) Dotnet(string project, string dir, IEnumerable<string> args, Action<IDictionary<string, string>> env = null, int timeout = 30000) =>
            Run(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", dir, args.Prepend(Path.Combine(Output(project), Path.GetFileName(project) + ".dll")), env, timeout);

        /// <summary>Runs a bridge example (examples/<paramref name="name"/>) on the JDK 17 JVM, bounded well under the trial's minute, with
        /// DOTNET_EnableAlternateStackCheck=1 (README, Linux).</summary>
        internal static (int code, string output) Bridge(string name, string dir, IEnumerable<string> args) =>
            Dotnet($"examples/{name}/{name}", dir, args.Prepend(JVMPath), e => e["DOTNET_EnableAlternateStackCheck"] = "1");
    }

    /// <summary>README's bridge example (examples/C2JExample), run by <see cref="Programs.Bridge"/> in <c>dir</c>.</summary>
    static class Example
    {
        internal static (int code, string output) Run(string dir, params string[] args) => Programs.Bridge("C2JExample", dir, args);
    }
}
