using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using SELRONIX.LicenseManager.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// Manage basic constructors for <see cref="SetupJVMWrapper"/> used to create a <see cref="IJVMWrapper"/>
    /// </summary>
    internal static class JVMWrapperHelper
    {
        /// <summary>
        /// Gets the current availability of global <see cref="IJVMWrapper"/>
        /// </summary>
        public static bool IsReady { get { lock (globalWrapperLock) { return globalWrapper != null; } } }

        /// <summary>
        /// Gets the current global <see cref="IJVMWrapper"/> creted from constructors, could be <see langword="null"/> if it is not created yes.
        /// </summary>
        public static IJVMWrapper GlobalWrapper { get { lock (globalWrapperLock) { return globalWrapper; } } }

        /// <summary>
        /// Creates a Java Virtual Machine and return a <see cref="IJVMWrapper"/> instance
        /// </summary>
        /// <param name="setup">A <see cref="ISetupJVMWrapper"/> containing information to be used to start a new JVM</param>
        /// <param name="attemptVmReuse"><see langword="true"/> if it is required to reuse an existing JVM</param>
        /// <param name="useCache">Enable any cache implementation <see langword="true"/> to activate it. Reserved for internal usage.</param>
        /// <param name="options">An instance of <see cref="IEnumerable{T}"/> of <see cref="JavaOption"/> to be passed to JVM</param>
        /// <param name="demonized">Not used by this method</param>
        /// <returns>An instance of <see cref="IJVMWrapper"/></returns>
        public static IJVMWrapper CreateVm(ISetupJVMWrapper setup = default, bool attemptVmReuse = false, bool useCache = false, IEnumerable<JavaOption> options = default, bool demonized = false)
        {
            // Only the first caller creates the JVM. Later calls return the same wrapper whatever
            // arguments they pass, and demonized is never used.
            lock (globalWrapperLock)
            {
                if (globalWrapper == null)
                {
                    globalWrapper = new JVMWrapper(setup, attemptVmReuse: attemptVmReuse, useCache: useCache, options, attachToCurrent: false);
                }

                return globalWrapper;
            }
        }

        /// <summary>
        /// Creates the global <see cref="IJVMWrapper"/> from the settings of <paramref name="wrapper"/>
        /// </summary>
        /// <param name="wrapper">The executor in charge to acquire parameters; any valid instance of <see cref="SetupJVMWrapper"/></param>
        /// <param name="javaMachine">The resulting <see cref="IJVMWrapper"/></param>
        /// <param name="useCache">Enable any cache implementation <see langword="true"/> to activate it. Reserved for internal usage.</param>
        /// <param name="destinationPath">The folder where the embedded jar and native library are extracted, <see langword="null"/> for a temporary folder of the process</param>
        internal static void CreateVM(this ISetupJVMWrapper wrapper, ref IJVMWrapper javaMachine, bool useCache, string destinationPath = null)
        {
            lock (lockObj)
            {
                if (destinationPath == null)
                {
                    // A folder of this process, removed when it exits (where files in use can be deleted)
                    destinationPath = Path.Combine(Path.GetTempPath(), $"JCOBridge_{Environment.ProcessId}");
                    var temporaryPath = destinationPath;
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => { try { Directory.Delete(temporaryPath, true); } catch { } };
                }
                destinationPath = Path.GetFullPath(destinationPath);
                wrapper.SaveResources(destinationPath);
                var jar = Path.Combine(destinationPath, JVMHelperJarEmbeddedResource);
                var nativeLibrary = Path.Combine(destinationPath, string.Format(JVMHelperDllEmbeddedResource, Environment.Is64BitProcess ? "x64" : "x86"));
                // [DllImport("J2CBridge_<arch>")] of this assembly and the Java side (System.load) use the extracted native library
                UseNativeLibrary(nativeLibrary);

                var classPath = string.IsNullOrEmpty(wrapper.ClassPath) ? jar : jar + getPlatformClassPathSeparator() + wrapper.ClassPath;
                var options = new List<JavaOption>
                {
                    new JavaOption("-Djava.class.path=" + classPath),
                    new JavaOption("-Dorg.selronix.jcobridge.nativeLibrary=" + nativeLibrary),
                };
                // Options given without value (--JVMOption:) are passed as they are, the others (--JVMKVOption:) as system properties
                foreach (var option in wrapper.JVMOptions ?? Array.Empty<KeyValuePair<string, string>>())
                {
                    options.Add(new JavaOption(option.Value == null ? option.Key : $"-D{option.Key}={option.Value}"));
                }
                if (!string.IsNullOrEmpty(wrapper.JNIOutputFile))
                {
                    // The JNI messages (JNIVerbosity has a default) are produced only when they have a file to go to: the JVM writes
                    // its messages through the vfprintf hook of the native library, which appends them to the file
                    if (!string.IsNullOrEmpty(wrapper.JNIVerbosity)) options.Add(new JavaOption("-verbose:" + wrapper.JNIVerbosity));
                    var j2cBridge = new J2CJNIBridge(nativeLibrary);
                    j2cBridge.OpenFilename(Path.GetFullPath(wrapper.JNIOutputFile));
                    options.Add(new JavaOption("vfprintf", j2cBridge.GetProcAddressFromJ2CBridge<J2CBridge_vfprintf>()));
                }

                javaMachine = CreateVm(wrapper, attemptVmReuse: true, useCache: useCache, options: options);
                foreach (var package in wrapper.JVMPackages ?? Array.Empty<string>())
                {
                    javaMachine.ImportPackage(package);
                }
            }
        }

        /// <summary>
        /// Makes the [DllImport("J2CBridge_&lt;arch&gt;")] of this assembly load <paramref name="nativeLibrary"/>, the file the Java side loads too
        /// </summary>
        internal static void UseNativeLibrary(string nativeLibrary)
            => NativeLibrary.SetDllImportResolver(typeof(JVMWrapperHelper).Assembly, (name, assembly, searchPath) => name == getLibraryName() ? NativeLibrary.Load(nativeLibrary) : IntPtr.Zero);

        /// <summary>
        /// The file name of the JVM library on the current platform
        /// </summary>
        internal static string JVMLibraryName => OperatingSystem.IsWindows() ? "jvm.dll" : OperatingSystem.IsMacOS() ? "libjvm.dylib" : "libjvm.so";

        /// <summary>
        /// Finds the JVM library from <see cref="ISetupJVMWrapper.JVMPath"/>, <see cref="ISetupJVMWrapper.JDKHome"/> or JAVA_HOME, else from the java executable found in PATH
        /// </summary>
        /// <param name="wrapper">The settings, may be <see langword="null"/></param>
        /// <returns>The full path of the JVM library</returns>
        /// <exception cref="FileNotFoundException">No JVM library was found</exception>
        internal static string FindJVMLibrary(ISetupJVMWrapper wrapper)
        {
            var javaOnPath = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator)
                                .Select(dir => Path.Combine(dir, OperatingSystem.IsWindows() ? "java.exe" : "java")).FirstOrDefault(File.Exists);
            // java is in <home>/bin, often reached through links (e.g. /usr/bin/java)
            var homeOfJavaOnPath = javaOnPath == null ? null : Path.GetDirectoryName(Path.GetDirectoryName(new FileInfo(javaOnPath).ResolveLinkTarget(true)?.FullName ?? javaOnPath));
            foreach (var location in new[] { wrapper?.JVMPath, wrapper?.JDKHome, Environment.GetEnvironmentVariable("JAVA_HOME"), homeOfJavaOnPath })
            {
                if (string.IsNullOrEmpty(location)) continue;
                if (File.Exists(location)) return Path.GetFullPath(location);
                foreach (var folder in new[] { "", "lib/server", "jre/lib/server", "jre/lib/amd64/server", "bin/server", "jre/bin/server" })
                {
                    var library = Path.Combine(location, folder, JVMLibraryName);
                    if (File.Exists(library)) return Path.GetFullPath(library);
                }
            }
            throw new FileNotFoundException($"Unable to find {JVMLibraryName}: use {SetupJVMWrapper.JVMPathString}, {SetupJVMWrapper.JDKHomeString} or JAVA_HOME.");
        }

        /// <summary>
        /// Attach a <see cref="Thread"/> to JVM and return a <see cref="IJVMWrapper"/> instance
        /// </summary>
        /// <param name="javaVM">A pointer of type <see cref="IntPtr"/> containing the JVM of created VM</param>
        /// <param name="useCache">Enable any cache implementation <see langword="true"/> to activate it. Reserved for internal usage.</param>
        /// <param name="demonized"><see langword="false"/> stands for attached <see cref="Thread"/>, <see langword="true"/> for <see cref="Thread"/> attached as daemon</param>
        public static IJVMWrapper AttachThread(IntPtr javaVM, bool useCache = false, bool demonized = false)
        {
            // Returns a new wrapper on every call and never touches the global one.
            return new JVMWrapper(javaVM, useCache, demonized);
        }

        /// <summary>
        /// Creates an instance of <see cref="JVMWrapper"/>, a <see cref="IJVMWrapper"/>, without JVM initialization
        /// </summary>
        /// <param name="useCache">Enable any cache implementation <see langword="true"/> to activate it. Reserved for internal usage.</param>
        /// <returns>An instance of <see cref="IJVMWrapper"/></returns>
        public static IJVMWrapper CreateWrapper(bool useCache = false)
        {
            // Shares the singleton with CreateVm and the other overload; whichever runs first
            // fixes its settings.
            lock (globalWrapperLock)
            {
                if (globalWrapper == null)
                {
                    globalWrapper = new JVMWrapper(useCache, attachToCurrent: false);
                }

                return globalWrapper;
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="JVMWrapper"/>, a <see cref="IJVMWrapper"/>, without JVM initialization
        /// </summary>
        /// <param name="javaVMPtr">A pointer of type <see cref="IntPtr"/> containing the JVM of created VM</param>
        /// <param name="useCache">Enable any cache implementation <see langword="true"/> to activate it. Reserved for internal usage.</param>
        public static IJVMWrapper CreateWrapper(IntPtr javaVMPtr, bool useCache = false)
        {
            lock (globalWrapperLock)
            {
                if (globalWrapper == null)
                {
                    globalWrapper = new JVMWrapper(javaVMPtr, useCache, attachToCurrent: false);
                }

                return globalWrapper;
            }
        }

        /// <summary>
        /// Utility to store an <see cref="Exception"/> in internal queue, used internally
        /// </summary>
        /// <param name="wrapper">The <see cref="IJniWrapper"/> used during operation</param>
        /// <param name="e">A <see cref="Exception"/> to be stored</param>
        public static void StoreException(this IJniWrapper wrapper, Exception e)
        {
            // Java exceptions are mapped to registered managed types before storing. Without a
            // SetupJVMWrapper, nothing is stored.
            if (wrapper.SetupJVMWrapper != null)
                wrapper.SetupJVMWrapper.LastInternalBindingException = e is JavaException ? JCOBridgeExtensions.Convert(e as JavaException) : e;
        }

        /// <summary>
        /// Clean the queue used to transfer <see cref="Exception"/> from a global method, used internally
        /// </summary>
        /// <param name="wrapper">The <see cref="IJniWrapper"/> used during operation</param>
        public static void CleanQueueException(this IJniWrapper wrapper)
        {
            if (wrapper.SetupJVMWrapper != null)
                wrapper.SetupJVMWrapper.LastInternalBindingExceptionClean();
        }

        const string JVMEmbeddedResourceBasePath = "SELRONIX.JCOBridge.C2JBridge.JVMHelper";
        const string JVMHelperJarInstallationPath = @"C:\Program Files\SELRONIX Group\JCOB\Core";

        const string JVMHelperJarEmbeddedResource = "JCOBridge.jar";

        const string JVMHelperDllEmbeddedResource = "J2CBridge_{0}.dll";
        /// <summary>
        /// This method allows to release (that is, remove) the jars/dlls embedded in the jcobridge package
        /// into some <code>destinationPath</code>
        /// </summary>
        /// <param name="destinationPath">The folder where to store jars/dlls</param>
        /// <param name="checkExistence"><see langword="true"/> to force save only if previous file does not exist</param>
        static void SaveResources(this ISetupJVMWrapper executor, string destinationPath, bool checkExistence = false)
        {
            SaveResource(executor, destinationPath, JVMHelperJarEmbeddedResource, checkExistence);
            // The DLL is picked by bitness only, for example J2CBridge_x64.dll. Unlike
            // getLibraryName, Arm is not distinguished here.
            var dllToSave = string.Format(JVMHelperDllEmbeddedResource, Environment.Is64BitProcess ? "x64" : "x86");
            SaveResource(executor, destinationPath, dllToSave, checkExistence, dllToSave);
        }
        /// <summary>
        /// Utility to copy a resource to a <code>destinationPath</code>
        /// </summary>
        /// <param name="destinationPath">The folder where to copy the resource</param>
        /// <param name="resource">The path of the resource</param>
        /// <param name="checkExistence"><see langword="true"/> true to force save only if file does not exist</param>
        /// <param name="file">The path where to copy the file, <see langword="null"/> to copy in the same folder of destinationPath</param>
        static void SaveResource(this ISetupJVMWrapper executor, string destinationPath, string resource, bool checkExistence, string file = null)
        {
            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            var dest = Path.Combine(destinationPath, string.IsNullOrEmpty(file) ? resource : file);
            bool exists = false;

            // With checkExistence, an existing file is kept even if its content differs; otherwise
            // the file is always overwritten.
            if (checkExistence && File.Exists(dest))
            {
                exists = true;
            }

            if (!exists)
            {
                byte[] buffer;
                // The resource name is the base path, a dot, then the resource name.
                using (var resultStream = Assembly.GetExecutingAssembly().GetManifestResourceStream($@"{JVMEmbeddedResourceBasePath}.{resource}"))
                {
                    buffer = new byte[resultStream.Length];
                    resultStream.Read(buffer, 0, (int)resultStream.Length);
                }

                File.WriteAllBytes(dest, buffer);
            }
        }

        /// <summary>
        /// Gets the correct classpath separator for the current platform
        /// </summary>
        /// <returns>The <see cref="char"/> to use for current plaform</returns>
        static string getPlatformClassPathSeparator()
        {
            // The default ";" applies to every platform except Unix and MacOSX, which use ":".
            string classPathSeparator = ";";

            var currentOS = Environment.OSVersion.Platform;

            if (currentOS == PlatformID.Unix || currentOS == PlatformID.MacOSX)
            {
                classPathSeparator = ":";
            }

            return classPathSeparator;
        }

        /// <summary>
        /// Gets the library name for the current <see cref="OSPlatform"/> and architecture
        /// </summary>
        /// <returns>The name of library matching to the current <see cref="OSPlatform"/> and architecture</returns>
        internal static string getLibraryName()
        {
            var name = "J2CBridge";
            // Bitness is the fallback for architectures not listed below. The switch covers the
            // four known ones; an Arm64 process gives "J2CBridge_Arm64".
            var arch = Environment.Is64BitProcess ? "x64" : "x86";

            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86: arch = "x86"; break;
                case Architecture.X64: arch = "x64"; break;
                case Architecture.Arm: arch = "Arm"; break;
                case Architecture.Arm64: arch = "Arm64"; break;
            }

            return $"{name}_{arch}";
        }

        /// <summary>
        /// Gets the library name, maching with <see cref="getLibraryName"/> for the current <see cref="OSPlatform"/>, with the ext for library
        /// </summary>
        /// <returns>The full name of library matching to the current <see cref="OSPlatform"/> and architecture</returns>
        internal static string getFullLibraryName()
        {
            var libraryNameWithoutExt = getLibraryName();

            string libExt = null;
            // Every platform other than Unix and MacOSX gets "dll". For example, a 64-bit Linux
            // process gives J2CBridge_x64.so.
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Unix: libExt = "so"; break;
                case PlatformID.MacOSX: libExt = "dylib"; break;
                default: libExt = "dll"; break;
            }

            return $"{libraryNameWithoutExt}.{libExt}";
        }
        /// <summary>
        /// Attach a <see cref="Thread"/> to JVM and return a <see cref="IJVMWrapper"/> instance
        /// </summary>
        /// <param name="wrapper">The executor in charge to acquire parameters; any valid instance of <see cref="SetupJVMWrapper"/></param>
        /// <param name="javaMachine">The resulting <see cref="IJVMWrapper"/></param>
        /// <param name="javaVM">A pointer of type <see cref="IntPtr"/> containing the JVM of created VM</param>
        /// <param name="useCache">Enable any cache implementation <see langword="true"/> to activate it. Reserved for internal usage.</param>
        /// <param name="demonized"><see langword="false"/> stands for attached <see cref="Thread"/>, <see langword="true"/> for <see cref="Thread"/> attached as daemon</param>
        public static void AttachThread(this ISetupJVMWrapper wrapper, ref IJVMWrapper javaMachine, IntPtr javaVM, bool useCache = true, bool demonized = false)
        {
            // The result is not stored in the global singleton.
            javaMachine = AttachThread(javaVM, useCache, demonized);
        }

        /// <summary>
        /// Creates an instance of <see cref="JVMWrapper"/>, a <see cref="IJVMWrapper"/>, without JVM initialization
        /// </summary>
        /// <param name="javaMachine">The resulting <see cref="IJVMWrapper"/></param>
        /// <param name="useCache">Enable any cache implementation <see langword="true"/> to activate it. Reserved for internal usage.</param>
        public static void CreateWrapper(ref IJVMWrapper javaMachine, bool useCache = true)
        {
            javaMachine = CreateWrapper(useCache);
        }

        /// <summary>
        /// Utility to delete an VM
        /// </summary>
        /// <param name="javaMachine">The <see cref="IJVMWrapper"/> containing the JVM-related info about VM to be deleted</param>
        public static void DeleteWrapper(ref IJVMWrapper javaMachine)
        {
            // Only detaches the calling thread. Unlike DeleteVM, a null javaMachine throws here.
            javaMachine.DetachThread();
        }

        /// <summary>
        /// Utility to delete an VM
        /// </summary>
        /// <param name="wrapper">The executor in charge to acquire parameters; any valid instance of <see cref="SetupJVMWrapper"/></param>
        /// <param name="javaMachine">The <see cref="IJVMWrapper"/> containing the JVM-related info about VM to be deleted</param>
        public static void DeleteVM(this ISetupJVMWrapper wrapper, ref IJVMWrapper javaMachine)
        {
            javaMachine?.DetachThread();
        }

        static object globalWrapperLock = new object();
        static IJVMWrapper globalWrapper = null;

        static object lockObj = new object();
        static long JVMCounter = 0;
    }
}
