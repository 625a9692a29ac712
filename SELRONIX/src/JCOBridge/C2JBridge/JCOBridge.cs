using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// An utility class that will be used internally and in user code.
    /// </summary>
    public static class JCOBridge
    {
        private const int OneMinute = 60000;
        private const int TwentyMinutes = 1200000;
        private const int OneHour = 3600000;

        /// <summary>
        /// Trial running time is 20 minutes (1,200,000 ms) in interactive sessions and 1 minute
        /// (60,000 ms) otherwise.
        /// </summary>
        static readonly int TrialExpiration = Environment.UserInteractive ? (int)TimeSpan.FromMinutes(20).TotalMilliseconds : (int)TimeSpan.FromMinutes(1).TotalMilliseconds;

        /// <summary>
        /// defines the behaviour of the binder, if UseCache == <see langword="false"/> the reuse of <see cref="JavaObject"/> is disabled
        /// </summary>
        internal static bool UseCache = false;

        /// <summary>
        /// Defines the <see cref="System.String"/> where to store the license file to be used
        /// </summary>
        internal static string LicencePath = null;

        /// <summary>
        /// Initializes JCOBridge with the license file. This method must be called once at the application start.Repeated calls will be ignored.
        /// </summary>
        /// <param name="licencePath">The path where search for valid JCOBridge license file</param>
        public static void Initialize(string licencePath = "")
        {
            // Null means not yet initialized. Any non-null path, including the default argument,
            // marks initialization as done, so later calls return here.
            if (LicencePath != null) return;

            LicencePath = licencePath;

            // On the first attempt this is true, so trialExpirationPeriod is TrialExpiration;
            // checkLicenseTime is one hour (3,600,000 ms).
            bool defaultLicense = true;
            try
            {
                LicenseManager.Common.LicenseManagerWrapper.Initialize(licencePath, JVMWrapper._initializedWrapper, reportMissingLicense: true, fallbackInTrial: true, closeAfterTrial: true, checkLicenseTime: (int)TimeSpan.FromHours(1).TotalMilliseconds, trialExpirationPeriod: defaultLicense ? TrialExpiration : (int)TimeSpan.FromMinutes(1).TotalMilliseconds, out _);
            }
            catch (LicenseManager.Common.MissingLicenseException)
            {
                // Only a missing licence triggers the trial check; other exceptions propagate. If
                // the trial terms could not be confirmed, trialExpirationPeriod drops to one minute.
                // The retry does not report the missing licence again.
                defaultLicense = ManageTrialLicense();
                LicenseManager.Common.LicenseManagerWrapper.Initialize(licencePath, JVMWrapper._initializedWrapper, reportMissingLicense: false, fallbackInTrial: true, closeAfterTrial: true, checkLicenseTime: (int)TimeSpan.FromHours(1).TotalMilliseconds, trialExpirationPeriod: defaultLicense ? TrialExpiration : (int)TimeSpan.FromMinutes(1).TotalMilliseconds, out _);
            }
        }

        private const string webLicenseUrl = "https://licensing.example/trial-license-24-latest";

        /// <summary>
        /// State shared between the completion handler and the polling loop. manageTrialLicenseLock
        /// allows one check at a time.
        /// </summary>
        static System.Net.DownloadDataCompletedEventArgs dataFromWeb = null;
        static bool dataFromWeReceived = false;

        private const string embeddedLicense = "SELRONIX.JCOBridge.C2JBridge.triallicense.txt";
        private static object manageTrialLicenseLock = new object();
        /// <summary>
        /// Returns true when the downloaded terms equal the embedded ones or the user accepts the
        /// new terms. Returns false on cancellation or on any exception. Declining ends the
        /// process.
        /// </summary>
        internal static bool ManageTrialLicense()
        {
            WebClient wb = null;
            lock (manageTrialLicenseLock)
            {
                try
                {
                    Console.Write("Checking latest Trial License Agreement.");
                    wb = new WebClient();
                    wb.DownloadDataCompleted += DownloadDataCompletedEventHandler;
                    // Reset before starting, so a flag left by an earlier run cannot end the wait
                    // early.
                    dataFromWeReceived = false;
                    wb.DownloadDataAsync(new Uri(webLicenseUrl));

                    // Waits for the completion handler, printing one dot per second.
                    while (!dataFromWeReceived)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                        Console.Write(".");
                    }

                    if (dataFromWeb.Cancelled)
                    {
                        Console.WriteLine(" Cancelled. Available Trial mode running time will be reduced to one minute.");
                        return false;
                    }

                    if (dataFromWeb.Error != null)
                    {
                        Console.WriteLine(" Failed. Available Trial mode running time will be reduced to one minute.");
                        // The rethrown error is caught below, which turns it into false.
                        throw dataFromWeb.Error;
                    }

                    var lastData = dataFromWeb.Result;

                    using (var sr = new StreamReader(typeof(JCOBridge).Assembly.GetManifestResourceStream(embeddedLicense)))
                    {
                        // Compares raw bytes, so any difference, even in whitespace or encoding,
                        // counts as changed terms. The length check avoids a full comparison when
                        // sizes differ.
                        var knownData = new byte[sr.BaseStream.Length];
                        sr.BaseStream.Read(knownData, 0, (int)sr.BaseStream.Length);

                        if (lastData.Length != knownData.Length || !lastData.SequenceEqual(knownData))
                        {
                            var newLicense = Encoding.UTF8.GetString(lastData);
                            Console.WriteLine();
                            Console.WriteLine(newLicense);
                            Console.Write("Original Trial License has changed. Do you accept new license? Write [Y] to accept the new license agreement: ");
                            // Only the Y key accepts, in either case. ReadKey throws when input is
                            // redirected, and that exception is caught below and gives false.
                            var key = Console.ReadKey();
                            // FailFast ends the process at once; the finally block below does not
                            // run.
                            if (key.Key != ConsoleKey.Y) Environment.FailFast("New Trial License not accepted.");
                        }
                        else
                        {
                            Console.WriteLine(" OK.");
                        }
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    // Runs on every exit except FailFast, clearing the shared result and detaching
                    // the handler before disposal.
                    dataFromWeb = null;

                    if (wb != null)
                    {
                        wb.DownloadDataCompleted -= DownloadDataCompletedEventHandler;
                        wb.Dispose();
                    }
                }
            }
        }

        private static void DownloadDataCompletedEventHandler(object sender, DownloadDataCompletedEventArgs e)
        {
            dataFromWeb = e;
            dataFromWeReceived = true;
        }

        /// <summary>
        /// Create a <see cref="IJVMWrapper"/> instance for internal use (Do not use it if you are not sure on what it does!!)
        /// </summary>
        /// <param name="useCache">Use the object cache mechanism</param>
        /// <returns>The instance of <see cref="IJVMWrapper"/></returns>
        public static IJVMWrapper CreateWrapper(bool useCache = false)
        {
            // The static flag is updated on every call, even when an existing global wrapper is
            // returned.
            UseCache = useCache;
            return JVMWrapperHelper.CreateWrapper(useCache);
        }

        /// <summary>
        /// The <see cref="CreateWrapperHandler"/> the native library calls after it started .NET in a Java process (a Java program hosts the bridge):
        /// runs the licence check, then creates the global wrapper on the running JVM, which registers the callbacks in the native library
        /// beside this assembly, the file Java loaded
        /// </summary>
        /// <param name="jvmModule">The handle of the loaded JVM library</param>
        /// <param name="nativeLicensePath">The licence path (UTF-8), or zero</param>
        /// <returns>0, or the HResult of the exception that stopped it (its type and message go to the standard error)</returns>
        public static unsafe int CreateWrapper(IntPtr jvmModule, IntPtr nativeLicensePath)
        {
            try
            {
                // As SetupJVMWrapper: the trial fallback and a missing licence file are only reported
                try
                {
                    Initialize(Marshal.PtrToStringUTF8(nativeLicensePath) ?? "");
                }
                catch (LicenseManager.Common.FallbackInTrialModeException e)
                {
                    Console.WriteLine("FallbackInTrialModeException: {0}", e.Message);
                }
                catch (LicenseManager.Common.MissingLicenseFileException e)
                {
                    Console.WriteLine("MissingLicenseFileException: {0}", e.Message);
                }
                JVMWrapperHelper.UseNativeLibrary(Path.Combine(Path.GetDirectoryName(typeof(JCOBridge).Assembly.Location), JVMWrapperHelper.getFullLibraryName()));
                IntPtr javaVM;
                int count;
                var getCreatedJavaVMs = (delegate* unmanaged<IntPtr*, int, int*, int>)NativeLibrary.GetExport(jvmModule, "JNI_GetCreatedJavaVMs");
                if (getCreatedJavaVMs(&javaVM, 1, &count) != 0 || count == 0) throw new InvalidOperationException("No JVM in the process.");
                JVMWrapperHelper.CreateWrapper(javaVM, UseCache);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                return e.HResult;
            }
        }

        private static IJVMBridgeCore _globalWrapper = null;
        private static object _globalWrapperLock = new object();

        /// <summary>
        /// Globalize an instance of type <typeparamref name="TClass"/>
        /// </summary>
        /// <typeparam name="TClass">The actual <see cref="SetupJVMWrapper"/> instance of type <typeparamref name="TClass"/> to be globalized</typeparam>
        public static void Globalize<TClass>()
            where TClass : SetupJVMWrapper
        {
            // TClass needs a public parameterless constructor. The instance is created before
            // checking for an existing global, and a second call throws.
            var wrapper = (TClass)Activator.CreateInstance(typeof(TClass));
            Globalize(wrapper, true);
        }

        /// <summary>
        /// Globalize the <paramref name="wrapper"/> instance of <see cref="IJVMBridgeCore"/>
        /// </summary>
        /// <param name="wrapper">The <see cref="IJVMBridgeCore"/> instance to be globalized</param>
        /// <param name="thrownOnError">When <see langword="true"/> it rises an exception if there is something to be globalized</param>
        public static void Globalize(this IJVMBridgeCore wrapper, bool thrownOnError = true)
        {
            lock (_globalWrapperLock)
            {
                // The first globalized wrapper wins; later calls either throw or return silently,
                // depending on thrownOnError.
                if (_globalWrapper != null)
                {
                    if (thrownOnError)
                        throw new InvalidOperationException("Cannot Globalize a new IJVMBridgeCore instance.");
                    return;
                }

                _globalWrapper = wrapper;

                // The built-in Java exception mappings are registered only together with the first
                // globalization.
                RegisterException<Exceptions.ArithmeticException>();
                RegisterException<Exceptions.ArrayIndexOutOfBoundsException>();
                RegisterException<Exceptions.ArrayStoreException>();
                RegisterException<Exceptions.ClassCastException>();
                RegisterException<Exceptions.ClassNotFoundException>();
                RegisterException<Exceptions.CloneNotSupportedException>();
                RegisterException<Exceptions.EnumConstantNotPresentException>();
                RegisterException<Exceptions.Exception>();
                RegisterException<Exceptions.IllegalAccessException>();
                RegisterException<Exceptions.IllegalArgumentException>();
                RegisterException<Exceptions.IllegalMonitorStateException>();
                RegisterException<Exceptions.IllegalStateException>();
                RegisterException<Exceptions.IllegalThreadStateException>();
                RegisterException<Exceptions.IndexOutOfBoundsException>();
                RegisterException<Exceptions.InstantiationException>();
                RegisterException<Exceptions.InterruptedException>();
                RegisterException<Exceptions.NegativeArraySizeException>();
                RegisterException<Exceptions.NoSuchFieldException>();
                RegisterException<Exceptions.NoSuchMethodException>();
                RegisterException<Exceptions.NullPointerException>();
                RegisterException<Exceptions.NumberFormatException>();
                RegisterException<Exceptions.ReflectiveOperationException>();
                RegisterException<Exceptions.RuntimeException>();
                RegisterException<Exceptions.SecurityException>();
                RegisterException<Exceptions.StringIndexOutOfBoundsException>();
                RegisterException<Exceptions.TypeNotPresentException>();
                RegisterException<Exceptions.UnsupportedOperationException>();
            }
        }

        /// <summary>
        /// Gets the global <see cref="IJVMBridgeBase"/> globalize for <see cref="JCOBridge"/> functionalities
        /// </summary>
        public static IJVMBridgeCore Global
        {
            get
            {
                // Throws until Globalize has run.
                lock (_globalWrapperLock)
                {
                    if (_globalWrapper == null)
                    {
                        throw new InvalidOperationException("No IJVMBridgeCore instances was globalized.");
                    }
                    return _globalWrapper;
                }
            }
        }

        static object wrappersLock = new object();
        static Dictionary<Type, Type> wrappers = new Dictionary<Type, Type>();

        /// <summary>
        /// Register the implementation of <see cref="IJVMBridgeBase"/> in charge to manage a Java object as a managed class
        /// </summary>
        /// <typeparam name="TWrapper">The class derived from <typeparamref name="TInterface"/></typeparam>
        /// <typeparam name="TInterface">The <see cref="IJVMBridgeBase"/> to be registered in the <see cref="JVM"/></typeparam>
        public static void RegisterWrapper<TWrapper, TInterface>()
            where TWrapper : TInterface, new()
            where TInterface : IJVMBridgeBase
        {
            RegisterWrapper(typeof(TInterface), typeof(TWrapper));
        }

        /// <summary>
        /// Register the implementation of <see cref="IJVMBridgeBase"/> in charge to manage a Java object as a managed class
        /// </summary>
        /// <param name="tInterface">The <see langword="type"/> inherithed from <see cref="IJVMBridgeBase"/></param>
        /// <param name="tWrapper">The <see langword="type"/> derived from <paramref name="tInterface"/></param>
        public static void RegisterWrapper(Type tInterface, Type tWrapper)
        {
            if (tInterface == null) throw new ArgumentNullException(nameof(tInterface));
            if (tWrapper == null) throw new ArgumentNullException(nameof(tWrapper));

            lock (wrappersLock)
            {
                // The first registration for an interface wins; later ones are ignored without
                // error. Only the generic overload enforces type compatibility.
                if (!wrappers.ContainsKey(tInterface))
                    wrappers.Add(tInterface, tWrapper);
            }
        }

        /// <summary>
        /// Gets the actual instance of <see cref="Type"/> interface or class implementation.
        /// </summary>
        /// <param name="tInterface">The interface key to search</param>
        /// <returns>The <see cref="Type"/> instance associated to the tInterface key</returns>
        /// <exception cref="InvalidOperationException"/>
        internal static Type GetWrapper(Type tInterface)
        {
            lock (wrappersLock)
            {
                if (wrappers.TryGetValue(tInterface, out Type value))
                {
                    return value;
                }
                else
                {
                    throw new InvalidOperationException($"Input {tInterface} does not have any implementation registered.");
                }
            }
        }

        static object exceptionsManagedLock = new object();
        static Dictionary<string, Type> exceptionsManaged = new Dictionary<string, Type>();

        /// <summary>
        /// Register a specific Java exception to be managed as a managed one
        /// </summary>
        public static void RegisterException<TException>()
            where TException : JVMBridgeException
        {
            RegisterException(typeof(TException));
        }

        /// <summary>
        /// Register a specific Java exception to be managed as a managed one
        /// </summary>
        /// <param name="jException">The type extending <see cref="JVMBridgeException"/></param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public static void RegisterException(Type jException)
        {
            if (jException == null) throw new ArgumentNullException(nameof(jException));

            // The type needs a public parameterless constructor; this instance exists only to read
            // ClassName.
            var instance = Activator.CreateInstance(jException) as JVMBridgeException;
            if (instance == null) throw new ArgumentException($"Type {jException.FullName} is not a {nameof(JVMBridgeException)}");
            if (string.IsNullOrEmpty(instance.ClassName)) throw new ArgumentException($"Type {jException.FullName} does not override or set property {nameof(instance.ClassName)}");
            lock (exceptionsManagedLock)
            {
                // Keys are stored in slash form, so "java.lang.Exception" and
                // "java/lang/Exception" are the same key and the first registration wins.
                var cName = instance.ClassName.Replace('.', '/');

                if (!exceptionsManaged.ContainsKey(cName))
                    exceptionsManaged.Add(cName, jException);
            }
        }

        /// <summary>
        /// Register a list of specific Java exception to be managed as a managed one
        /// </summary>
        /// <param name="jExceptions">The array of types extending <see cref="JVMBridgeException"/></param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public static void RegisterExceptions(IEnumerable<Type> jExceptions)
        {
            if (jExceptions == null) throw new ArgumentNullException(nameof(jExceptions));
            foreach (var ex in jExceptions)
            {
                RegisterException(ex);
            }
        }

        /// <summary>
        /// Gets the actual <see cref="Type"/> of managed <see cref="JVMBridgeException"/> to be used
        /// </summary>
        /// <param name="className">The name of the java class</param>
        internal static Type GetException(string className)
        {
            lock (exceptionsManagedLock)
            {
                // Uses the same normalization as RegisterException; unmapped names give null.
                if (exceptionsManaged.TryGetValue(className.Replace('.', '/'), out Type value))
                {
                    return value;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Convert native <see cref="JavaException"/> to a managed one.
        /// </summary>
        /// <param name="jException">The native <see cref="JavaException"/></param>
        /// <returns>The managed <see cref="JVMBridgeException"/></returns>
        /// <exception cref="ArgumentNullException"/>
        public static Exception Convert(JavaException jException)
        {
            if (jException == null) throw new ArgumentNullException(nameof(jException));
            lock (exceptionsManagedLock)
            {
                // Java exceptions with no registered type are returned as the original
                // JavaException.
                if (exceptionsManaged.TryGetValue(jException.JavaExceptionClass.Replace('.', '/'), out Type value))
                {
                    return createException(Activator.CreateInstance(value) as JVMBridgeException, jException);
                }
                else
                {
                    return jException;
                }
            }
        }

        /// <summary>
        /// Convert native <see cref="JavaException"/> to a managed one of type <typeparamref name="TException"/>.
        /// </summary>
        /// <typeparam name="TException">The targeted managed <see cref="JVMBridgeException{TException}"/></typeparam>
        /// <param name="jException">The native <see cref="JavaException"/></param>
        /// <returns>The managed <see cref="JVMBridgeException{TException}"/></returns>
        /// <exception cref="ArgumentNullException"/>
        public static Exception Convert<TException>(JavaException jException)
            where TException : JVMBridgeException<TException>
        {
            if (jException == null) throw new ArgumentNullException(nameof(jException));

            var instance = (TException)Activator.CreateInstance(typeof(TException));

            // On a class name mismatch the original JavaException is returned instead of a
            // TException.
            if (instance.ClassName.Replace('.', '/') != jException.JavaExceptionClass.Replace('.', '/'))
                return jException;

            return createException(instance, jException);
        }

        /// <summary>
        /// Copies the message and the Java stack trace (one line per frame) into exception. Only a
        /// JavaException inner exception is converted, recursively. When called from Convert this
        /// re-enters exceptionsManagedLock on the same thread, which Monitor locks allow.
        /// </summary>
        static Exception createException(JVMBridgeException exception, JavaException jException)
        {
            exception._message = jException.Message;
            StringBuilder stackTrace = new StringBuilder();
            foreach (var item in jException.JavaStackTrace)
            {
                stackTrace.AppendLine(item);
            }
            exception._StackTrace = stackTrace.ToString();

            if (jException.InnerException is JavaException)
                exception._InnerException = Convert(jException.InnerException as JavaException);

            return exception;
        }
    }
}
