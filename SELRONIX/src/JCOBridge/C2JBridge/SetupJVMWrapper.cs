/*
 * Sets up the Java runtime for a .NET process and exposes it through one object. If no global
 * wrapper is ready yet, construction reads the bridge's own options from the command line,
 * initializes the license, creates the JVM and, unless told not to, globalizes itself. Otherwise
 * it reuses the existing global wrapper. Management calls go to the wrapper after a one-time
 * remote initialization held under a lock. Binding exceptions are kept in a bounded queue, and
 * UnwrapOn and UnwrapAndDemonizeOn create a subclass instance on a new JVM-attached thread and run
 * a named method there.
 */
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using SELRONIX.LicenseManager.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;

namespace SELRONIX.JCOBridge.C2JBridge
{
    /// <summary>
    /// An utility class to simply write a CLR application
    /// </summary>
    public class SetupJVMWrapper : ISetupJVMWrapper, ISetupJVMWrapperReporting, IJVMWrapperManagement, IJVMBridgeCore
    {
        /// <summary>
        /// Prefixes are matched case-insensitively at the start of each argument, and the text
        /// after the prefix is the value: "--JDKHome:/opt/jdk" gives "/opt/jdk". The first three
        /// have no colon, so a colon typed after them becomes part of the value.
        /// </summary>
        internal const string JCOBridgeNotGlobalize = "--NotGlobalize";
        internal const string JCOBridgeLicensePathString = "--LicensePath";
        internal const string JCOBridgeHelpString = "--JCOBridgeHelp";
        internal const string JDKHomeString = "--JDKHome:";
        internal const string JVMPathString = "--JVMPath:";
        internal const string ClassPathString = "--JVMClassPath:";
        internal const string JNIVerbosityString = "--JNIVerbosity:";
        internal const string JNIOutputFileString = "--JNIOutputFile:";
        internal const string JVMPackagesString = "--JVMPackages:";
        internal const string JVMOptionString = "--JVMOption:";
        internal const string JVMKVOptionString = "--JVMKVOption:";

        bool _Globalize = true;
        string _LicensePath = String.Empty;
        string _JDKHome;
        /// <summary>
        /// Defaults to JAVA_HOME when that variable is set and non-empty, otherwise null.
        /// --JVMPath: overrides it.
        /// </summary>
        string _JVMPath = GetJavaInstallationPath();
        string _ClassPath;
        /// <summary>
        /// Default JNI verbosity, replaced by --JNIVerbosity:.
        /// </summary>
        string _JNIVerbosity = "jni";
        string _JNIOutputFile;
        /// <summary>
        /// Both stay null unless at least one option, or the packages argument, is given.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> _JVMOptions;
        IEnumerable<string> _JVMPackages;

        private static string GetJavaInstallationPath()
        {
            string environmentPath = Environment.GetEnvironmentVariable("JAVA_HOME");
            if (!string.IsNullOrEmpty(environmentPath))
            {
                return environmentPath;
            }
            return null;
        }

        /// <summary>
        /// Set once InitializeRemote has finished; every management method below checks it under
        /// _remoteInitializedLock.
        /// </summary>
        bool _remoteInitialized;
        object _remoteInitializedLock = new object();

        /// <summary>
        /// Attaches the calling thread through the existing JavaVM. Both interface views of wrapper
        /// are then refreshed, since wrapper is passed by ref and may be reassigned.
        /// </summary>
        internal void AttachThread(bool demonized)
        {
            IJVMWrapperInternalJni internalJni = wrapper as IJVMWrapperInternalJni;
            // wrapper must implement IJVMWrapperInternalJni; otherwise internalJni is null and this
            // throws NullReferenceException.
            JVMWrapperHelper.AttachThread(this, ref wrapper, internalJni.JniWrapper.JavaVM, true, demonized);
            wrapperDirect = wrapper;
            wrapperManagement = wrapper;
        }

        /// <summary>
        /// Construct class that initialize all necessary for running the JVM and creates one if necessary
        /// </summary>
        public SetupJVMWrapper()
        {
            // Only the first setup in the process parses arguments and creates the JVM. Later
            // instances take the global wrapper, which leaves FilteredArgs null and the option
            // properties at their field defaults.
            if (!JVMWrapperHelper.IsReady)
            {
                // Arguments are parsed before Initialize, which uses _LicensePath, and before
                // CreateVM, which receives this instance.
                _filteredArgs = ProcessCommandLine();
                Initialize();
                JVMWrapperHelper.CreateVM(this, ref wrapper, true);
                if (_Globalize) JCOBridge.Globalize(this);
            }
            else
            {
                wrapper = JVMWrapperHelper.GlobalWrapper;
            }
            wrapperDirect = wrapper;
            wrapperManagement = wrapper;
        }

        /// <summary>
        /// Construct class using a specific destination path that initialize all necessary for running the JVM and creates one if necessary
        /// </summary>
        /// <param name="destinationPath">The destination path for JCOBridge dll</param>
        public SetupJVMWrapper(string destinationPath)
        {
            // Same sequence as the parameterless constructor, with destinationPath passed on to
            // CreateVM.
            if (!JVMWrapperHelper.IsReady)
            {
                _filteredArgs = ProcessCommandLine();
                Initialize();
                JVMWrapperHelper.CreateVM(this, ref wrapper, true, destinationPath);
                if (_Globalize) JCOBridge.Globalize(this);
            }
            else
            {
                wrapper = JVMWrapperHelper.GlobalWrapper;
            }
            wrapperDirect = wrapper;
            wrapperManagement = wrapper;
        }

        /// <summary>
        /// Runs on finalization and passes this and its wrapper to DeleteVM, however the wrapper
        /// was obtained.
        /// </summary>
        ~SetupJVMWrapper()
        {
            JVMWrapperHelper.DeleteVM(this, ref wrapper);
        }

        /// <summary>
        /// Initialize the bridge
        /// </summary>
        protected virtual void Initialize()
        {
            // A trial fallback or a missing license file is only reported, and setup carries on.
            // Any other failure is reported and rethrown, which stops the constructor before
            // CreateVM.
            try
            {
                JCOBridge.Initialize(_LicensePath);
            }
            catch (FallbackInTrialModeException ex1)
            {
                Console.WriteLine("FallbackInTrialModeException: {0}", ex1.Message);
            }
            catch (MissingLicenseFileException ex2)
            {
                Console.WriteLine("MissingLicenseFileException: {0}", ex2.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Prints every option with its meaning and then ends the process with exit code 1, so no
        /// caller resumes after it.
        /// </summary>
        void showHelp()
        {
            StringBuilder cap = new StringBuilder();
            cap.AppendLine(string.Format("{0} version {1} - JVM command-line arguments help:", "JCOBridge", "2.4.6.0"));
            cap.AppendLine(string.Format("{0}", JCOBridgeNotGlobalize));
            cap.AppendLine(string.Format("{0}<The path where is located the license file>", JCOBridgeLicensePathString));
            cap.AppendLine(string.Format("{0}<The path where is located the JRE of the installed JDK>", JDKHomeString));
            cap.AppendLine(string.Format("{0}<The path to the JRE ennvironment or full path to (jvm.dll/libjvm.so). If not set the library try to find a suitable version on the system.>", JVMPathString));
            cap.AppendLine(string.Format("{0}<The starting JVM class path. Further path can be added later>", ClassPathString));
            cap.AppendLine(string.Format("{0}<Sets the verbosity of the JNI interface. See oracle documentation.>", JNIVerbosityString));
            cap.AppendLine(string.Format("{0}<The path where the JNI verbose info will be written. The file will be opened in append mode.>", JNIOutputFileString));
            cap.AppendLine(string.Format("{0}<The list of packages on startup. Further packages can be added later. Comma separated list of package name to be used (java.lang,java.util,...>", JVMPackagesString));
            cap.AppendLine(string.Format("{0}<The option to pass to the JVM when a JVM will be created. Repeat multiple times this option to sent it to jvm ({0}-Xmx128M {0}-XX:OnError=\"gcore %p;dbx - %p\")>", JVMOptionString));
            cap.AppendLine(string.Format("{0}<The key-value option (-Dkey-value) to pass to the JVM when a JVM will be created. Repeat multiple times this option to sent it to jvm>", JVMKVOptionString));
            Console.WriteLine(cap.ToString());
            Environment.Exit(1);
        }

        /// <summary>
        /// Returns the arguments that are not the bridge's own, after dropping the first entry of
        /// GetCommandLineArgs, the program. Each argument matches at most one branch, in the order
        /// written. Recognised arguments are removed from the result, except --NotGlobalize, which
        /// stays in it. A later repeat of a single-value option overwrites the earlier one.
        /// </summary>
        private string[] ProcessCommandLine()
        {
            Dictionary <string, string> jvmKVOptions = new Dictionary<string, string>();
            List<string> commandLineArgs = new List<string>(Environment.GetCommandLineArgs());
            commandLineArgs.RemoveAt(0);
            // Iterates over a copy because matched arguments are removed from commandLineArgs
            // inside the loop.
            foreach (string arg in commandLineArgs.ToArray())
            {
                if (arg.ToLowerInvariant().StartsWith(JCOBridgeNotGlobalize.ToLowerInvariant()))
                {
                    _Globalize = false;
                }
                else if (arg.ToLowerInvariant().StartsWith(JCOBridgeLicensePathString.ToLowerInvariant()))
                {
                    _LicensePath = arg.Remove(0, JCOBridgeLicensePathString.Length);
                    // Only the folder part is kept: "--LicensePath/opt/lic/app.lic" keeps
                    // "/opt/lic", while a bare folder such as "/opt/lic" keeps its parent "/opt".
                    _LicensePath = Path.GetDirectoryName(_LicensePath);
                    commandLineArgs.Remove(arg);
                    if (!Directory.Exists(_LicensePath))
                    {
                        Console.WriteLine("{0} error. {1} is not a directory.", JCOBridgeLicensePathString, _LicensePath);
                        showHelp();
                    }
                }
                else if (arg.ToLowerInvariant().StartsWith(JCOBridgeHelpString.ToLowerInvariant()))
                {
                    // showHelp ends the process before the break is reached.
                    showHelp();
                    break;
                }
                else if (arg.ToLowerInvariant().StartsWith(JDKHomeString.ToLowerInvariant()))
                {
                    _JDKHome = arg.Remove(0, JDKHomeString.Length);
                    commandLineArgs.Remove(arg);
                    if (!Directory.Exists(_JDKHome))
                    {
                        Console.WriteLine("{0} error. {1} is not a directory.", JDKHomeString, _JDKHome);
                        showHelp();
                    }
                }
                else if (arg.ToLowerInvariant().StartsWith(JVMPathString.ToLowerInvariant()))
                {
                    _JVMPath = arg.Remove(0, JVMPathString.Length);
                    commandLineArgs.Remove(arg);
                    // Either a folder or a file path is accepted.
                    if (!(Directory.Exists(_JVMPath) || File.Exists(_JVMPath)))
                    {
                        Console.WriteLine("{0} error. {1} is not a valid file or directory.", JVMPathString, _JVMPath);
                        showHelp();
                    }
                }
                else if (arg.ToLowerInvariant().StartsWith(ClassPathString.ToLowerInvariant()))
                {
                    _ClassPath = arg.Remove(0, ClassPathString.Length);
                    commandLineArgs.Remove(arg);
                }
                else if (arg.ToLowerInvariant().StartsWith(JNIVerbosityString.ToLowerInvariant()))
                {
                    _JNIVerbosity = arg.Remove(0, JNIVerbosityString.Length);
                    commandLineArgs.Remove(arg);
                }
                else if (arg.ToLowerInvariant().StartsWith(JNIOutputFileString.ToLowerInvariant()))
                {
                    _JNIOutputFile = arg.Remove(0, JNIOutputFileString.Length);
                    commandLineArgs.Remove(arg);
                    // The folder of the output file is created up front; a failure there prints
                    // help and exits.
                    string dirname = Path.GetDirectoryName(_JNIOutputFile);
                    try
                    {
                        if (!Directory.Exists(dirname)) Directory.CreateDirectory(dirname);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("{0} error. Problem with {1}: {2}", JNIOutputFileString, dirname, ex.Message);
                        showHelp();
                    }
                }
                else if (arg.ToLowerInvariant().StartsWith(JVMPackagesString.ToLowerInvariant()))
                {
                    // Split on commas with no trimming: "java.lang,java.util" gives two package
                    // names.
                    _JVMPackages = arg.Remove(0, JVMPackagesString.Length).Split(',');
                    commandLineArgs.Remove(arg);
                }
                else if (arg.ToLowerInvariant().StartsWith(JVMKVOptionString.ToLowerInvariant()))
                {
                    var option = arg.Remove(0, JVMKVOptionString.Length);
                    // Splits at the first '=': "a=b=c" gives key "a" and value "b=c". Text with no
                    // '=' becomes a key with a null value. A repeated key keeps the last value.
                    int indexOfAssign = option.IndexOf('=');
                    if (indexOfAssign < 0)
                    {
                        jvmKVOptions[option] = null;
                    }
                    else
                    { 
                        string key = option.Substring(0, indexOfAssign);
                        string value = option.Remove(0, indexOfAssign + 1);
                        jvmKVOptions[key] = value;
                    }
                    commandLineArgs.Remove(arg);
                }
                else if (arg.ToLowerInvariant().StartsWith(JVMOptionString.ToLowerInvariant()))
                {
                    var option = arg.Remove(0, JVMOptionString.Length);
                    // Plain options share the dictionary as keys with null values; a repeated
                    // option is kept once.
                    jvmKVOptions[option] = null;
                    commandLineArgs.Remove(arg);
                }
            }
            // Options stay null when none were given, rather than becoming an empty set.
            if (jvmKVOptions.Count != 0) _JVMOptions = jvmKVOptions;
            return commandLineArgs.ToArray();
        }

        /// <summary>
        /// Forwarded straight to the wrapper, without the remote initialization that the methods
        /// below run first.
        /// </summary>
        public void ImportPackage(string packageName)
        {
            wrapperDirect.ImportPackage(packageName);
        }

        /// <summary>
        /// Each management method below takes the same lock, runs InitializeRemote on first use and
        /// forwards to the wrapper while still holding the lock, so these calls never overlap.
        /// </summary>
        public void RegisterCLRGlobal(string key, object obj)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                wrapperManagement.RegisterCLRGlobal(key, obj);
            }
        }

        public void UnregisterCLRGlobal(string key)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                wrapperManagement.UnregisterCLRGlobal(key);
            }
        }

        public IJavaObject GetJVMGlobal(string key)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                return wrapperManagement.GetJVMGlobal(key);
            }
        }

        public object GetCLRGlobal(string key)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                return wrapperManagement.GetCLRGlobal(key);
            }
        }

        public void InitializeListener(ICLRListener listener)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                wrapperManagement.InitializeListener(listener);
            }
        }

        public ICLRListener GetListener(IJavaObject eventListener)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                return wrapperManagement.GetListener(eventListener);
            }
        }

        public void ReleaseListener(ICLRListener listener)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                wrapperManagement.ReleaseListener(listener);
            }
        }

        public IJCGraphicContainer GetJCGraphicContainer(string className, bool isWPF)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                return wrapperManagement.GetJCGraphicContainer(className, isWPF);
            }
        }

        public IJCGraphicContainer GetJCGraphicContainer(IJavaObject graphicObject, bool isWPF)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                return wrapperManagement.GetJCGraphicContainer(graphicObject, isWPF);
            }
        }

        public void ReleaseJCGraphicContainer(IJCGraphicContainer container)
        {
            lock (_remoteInitializedLock)
            {
                if (!_remoteInitialized)
                {
                    InitializeRemote();
                }
                wrapperManagement.ReleaseJCGraphicContainer(container);
            }
        }

        /// <summary>
        /// The flag is checked again because this method can be called directly. The lock is
        /// re-entrant, so callers that already hold it do not block. The flag is set only after
        /// success or after one of the two reported license exceptions; any other failure is
        /// rethrown with the flag still false, so the next call tries again.
        /// </summary>
        protected virtual void InitializeRemote()
        {
            lock (_remoteInitializedLock)
            {
                if (_remoteInitialized) return;
                try
                {
                    // Passes the license path known on the .NET side to the Java-side bridge
                    // class.
                    RemoteBridge.Invoke("InitializeFromRemote", JCOBridge.LicencePath);
                }
                catch (FallbackInTrialModeException ex1)
                {
                    Console.WriteLine("FallbackInTrialModeException: {0}", ex1.Message);
                }
                catch (MissingLicenseFileException ex2)
                {
                    Console.WriteLine("MissingLicenseFileException: {0}", ex2.Message);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
                    throw;
                }
                _remoteInitialized = true;
            }
        }

        /// <summary>
        /// wrapperDirect and wrapperManagement refer to the same object as wrapper, seen through
        /// two interfaces. The constructors and AttachThread set all three together.
        /// </summary>
        IJVMWrapperDirect wrapperDirect;
        IJVMWrapperManagement wrapperManagement;
        IJVMWrapper wrapper;
        readonly string[] _filteredArgs;
        
        public IJVMWrapperDirect JVM => wrapper;
        
        /// <summary>
        /// Returns this rather than the wrapper, so callers go through the lazy remote
        /// initialization above.
        /// </summary>
        public IJVMWrapperManagement Management => this;

        protected IJVMWrapperStatistics JVMStats => wrapper as IJVMWrapperStatistics;
        
        public dynamic DynJVM => wrapper;

        
        IJavaType remoteJCOBridge;
        object remoteJCOBridgeLock = new object();
        /// <summary>
        /// Looks the Java class up once, under its own lock, and reuses it afterwards.
        /// </summary>
        protected IJavaType RemoteBridge
        {
            get
            {
                lock (remoteJCOBridgeLock)
                {
                    if (remoteJCOBridge == null)
                    {
                        remoteJCOBridge = JVM.GetClass("org.selronix.jcobridge.JCOBridge");
                    }
                    return remoteJCOBridge;
                }
            }
        }

        protected dynamic RemoteJCOBridge => RemoteBridge;
        
        public virtual string LicensePath => _LicensePath;

        public virtual string JDKHome => _JDKHome;

        public virtual string JVMPath => _JVMPath;

        public virtual string ClassPath => _ClassPath;

        public virtual IEnumerable<KeyValuePair<string, string>> JVMOptions => _JVMOptions;

        public virtual IEnumerable<string> JVMPackages => _JVMPackages;

        public virtual string JNIVerbosity => _JNIVerbosity;

        public virtual string JNIOutputFile => _JNIOutputFile;

        public string[] FilteredArgs => _filteredArgs;

        Exception lastInternalBindingException;
        object exceptionsQueueLock = new object();
        /// <summary>
        /// At most this many exceptions are kept, and LastBindingException lists them oldest first.
        /// </summary>
        const int queueLength = 5;
        Queue<Exception> exceptionsQueue = new Queue<Exception>();
        /// <summary>
        /// Builds a new AggregateException from a snapshot on every read; it holds no inner
        /// exceptions when none have been recorded.
        /// </summary>
        public AggregateException LastBindingException
        {
            get
            {
                lock (exceptionsQueueLock)
                {
                    return new AggregateException(exceptionsQueue.ToArray());
                }
            }
        }


        ISetupJVMWrapperReporting SetupJVMWrapperReporting { get { return this; } }
        Exception ISetupJVMWrapperReporting.LastInternalBindingException 
        { 
            get
            {
                return lastInternalBindingException;
            }
            set
            {
                // The single latest exception is stored outside the lock; the queue is updated
                // under it.
                lastInternalBindingException = value;
                lock (exceptionsQueueLock)
                {
                    // When the queue is full, the oldest entry is dropped by copying entries 1 to
                    // 4 back in: with A, B, C, D, E queued, setting F leaves B, C, D, E, F.
                    if (exceptionsQueue.Count >= queueLength)
                    {
                        var heldExceptions = exceptionsQueue.ToArray();
                        exceptionsQueue.Clear();
                        for (int i = 1; i < queueLength; i++)
                        {
                            exceptionsQueue.Enqueue(heldExceptions[i]);
                        }
                    }
                    exceptionsQueue.Enqueue(value);
                }
            }
        }

        /// <summary>
        /// Clears only the queue; LastInternalBindingException keeps its value.
        /// </summary>
        void ISetupJVMWrapperReporting.LastInternalBindingExceptionClean()
        {
            lock (exceptionsQueueLock) exceptionsQueue.Clear();
        }

        /// <summary>
        /// Static, so only one creation runs at a time across all instances. The shared fields
        /// below carry the result from the worker thread to the waiting caller.
        /// </summary>
        private static object wrappedInstanceLock = new object();

        private static SetupJVMWrapper wrappedInstance = null;
        private static ExceptionDispatchInfo wrappedException = null;

        public T UnwrapOn<T>(ParameterizedThreadStart handler, object arg = null, ApartmentState apartment = ApartmentState.STA) where T : SetupJVMWrapper
        {
            return createAndUnwrap<T>(false, handler, arg, apartment);
        }

        public T UnwrapAndDemonizeOn<T>(ParameterizedThreadStart handler, object arg = null, ApartmentState apartment = ApartmentState.STA) where T : SetupJVMWrapper
        {
            return createAndUnwrap<T>(true, handler, arg, apartment);
        }
        
        /// <summary>
        /// Returns as soon as the instance exists and its thread is attached; handler then runs on
        /// the worker thread, independently of the caller. Generic, abstract and static methods are
        /// refused, since only the method name is used to call it again on the new instance.
        /// </summary>
        private T createAndUnwrap<T>(bool demonized, ParameterizedThreadStart handler, object arg, ApartmentState apartment) where T : SetupJVMWrapper
        {
            lock (wrappedInstanceLock)
            {
                if (handler.Method.IsGenericMethod || handler.Method.IsAbstract || handler.Method.IsStatic) throw new InvalidOperationException("Method cannot be used.");
                using ManualResetEvent waitCreation = new ManualResetEvent(false);
                Thread thdUnwrap = new Thread(Unwrap);
#pragma warning disable CA1416 // 'Thread.SetApartmentState(ApartmentState)' is unsupported on: 'linux', 'macOS/OSX'
                // The apartment state is applied on Windows only, and it must be set before Start.
                if (OperatingSystem.IsWindows())
                {
                    thdUnwrap.SetApartmentState(apartment);
                }
#pragma warning restore CA1416

                // Cleared so that an error from an earlier call is not rethrown here.
                wrappedException = null;
                thdUnwrap.Start(new object[] { typeof(T), waitCreation, demonized, handler, arg });
                // Blocks until the worker has created and attached the instance, so
                // wrappedInstance is set before it is read, or has failed, which is thrown here.
                waitCreation.WaitOne();
                wrappedException?.Throw();
                return wrappedInstance as T;
            }
        }

        /// <summary>
        /// Worker body. args holds, in order, the target type, the creation event, the demonized
        /// flag, the handler and its argument.
        /// </summary>
        private void Unwrap(object o)
        {
            object[] args = o as object[];
            Type type = args[0] as Type;
            ManualResetEvent mre = args[1] as ManualResetEvent;
            bool demonized = (bool)(args[2]);
            var handler = args[3] as ParameterizedThreadStart;
            var handlerArgs = args[4];

            // The worker keeps its own instance: a later createAndUnwrap may replace
            // wrappedInstance while handler still runs here.
            SetupJVMWrapper instance;
            try
            {
                // type needs a public parameterless constructor. That constructor runs on this
                // thread and, once a JVM is ready, takes the global wrapper before AttachThread
                // attaches this thread.
                instance = Activator.CreateInstance(type) as SetupJVMWrapper;

                instance.AttachThread(demonized);
                wrappedInstance = instance;
            }
            catch (Exception e)
            {
                wrappedException = ExceptionDispatchInfo.Capture(e);
                return;
            }
            finally
            {
                // Signalled in finally, so the caller wakes on success and on failure alike. On
                // failure, the early return skips the handler.
                mre.Set();
            }
            try
            {
                // The flags follow the method's visibility: Public, or NonPublic for any other
                // one. InvokeMember looks the name up on T, so T must declare a matching method
                // taking one object argument.
                var flags = BindingFlags.Instance | BindingFlags.InvokeMethod;
                if (handler.Method.IsPublic)
                    flags |= BindingFlags.Public;
                else
                    flags |= BindingFlags.NonPublic;

                // The delegate's own target is not used; the method runs on the new instance with
                // handlerArgs as its only argument.
                type.InvokeMember(handler.Method.Name, flags, null, instance, new object[] { handlerArgs });
            }
            catch
            {

            }
            finally
            {
                try
                {
                    // The thread is detached after the handler returns or throws. When JVM does
                    // not implement IJVMWrapperLow, the detach is skipped.
                    IJVMWrapperLow jvm = instance.JVM as IJVMWrapperLow;
                    if (jvm != null) jvm.DetachThread();
                }
                catch
                {

                }
            }
        }
    }
}
