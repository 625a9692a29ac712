/*
 * Keeps a process-wide cache of assemblies and a list of search directories, and hooks the
 * runtime's assembly, type and resource resolution events. A missing assembly is then found in
 * that cache, among the assemblies already loaded in the domain, or as a file in one of the
 * directories. The static constructor hooks the events and registers this assembly and its folder
 * before any member runs. AppDomainAssemblyResolve holds the search order, and the scans and Load
 * overloads feed each assembly they see back into the cache through Add. The cache dictionary is
 * its own lock and is taken before the repository and type locks.
 */
using SELRONIX.JCOBridge.C2JBridge;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    /// <summary>
    /// All members are static, so one copy of this state is shared by the whole process and all its
    /// threads.
    /// </summary>
    internal class AssemblyFactoryResolverHelper : AssemblyLoadContext
    {
        /// <summary>
        /// Guards repositoryPathList; AddRepository and PathBasedAssemblyResolve both take it.
        /// </summary>
        static readonly object repositoryListLock = new object();

        /// <summary>
        /// Directories searched for "&lt;name&gt;.dll", kept as full paths in the order they were
        /// added, with no duplicates.
        /// </summary>
        static IList<string> repositoryPathList = new List<string>();

        static Dictionary<string, Assembly> InternalAssemblyCache = new Dictionary<string, Assembly>();

        /// <summary>
        /// Maps both a type's short name and its full name to the first type seen with that key.
        /// Two types named "Item" in different namespaces therefore share one short-name entry. It
        /// is read and written only while its monitor is held, either directly or by the caller.
        /// </summary>
        static Dictionary<string, Type> InternalTypeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Set once the handlers are attached, so a later InitResolve call doesn't subscribe them
        /// again.
        /// </summary>
        static bool resolverInitialized = false;

        static AssemblyFactoryResolverHelper()
        {
            // Passing true attaches the resolution handlers the first time the class is touched.
            InitResolve(true);

#pragma warning disable CS0168 // Variable is declared but never used
            // Constructing this exception makes the runtime load the assembly that defines
            // RuntimeBinderException. That puts it among the domain's loaded assemblies, which the
            // in-memory scans register.
            RuntimeBinderException rex = new RuntimeBinderException();
#pragma warning restore CS0168 // Variable is declared but never used

            // add standard libraries to resolution
            Assembly assembly = typeof(AssemblyFactoryResolverHelper).Assembly;
            // Registered under its simple name, so a request for this assembly is answered
            // straight from the cache.
            Add(assembly);

            // Because the static constructor runs before any other member, this folder is always
            // the first repository, and sibling DLLs there are found by PathBasedAssemblyResolve.
            AddRepository(Path.GetDirectoryName(assembly.Location));
        }

        /// <summary>
        /// Attaches the five handlers only when initResolve is true and they are not attached yet;
        /// a false argument or a repeat call does nothing.
        /// </summary>
        public static void InitResolve(bool initResolve)
        {
            if (!resolverInitialized && initResolve)
            {
                AssemblyLoadContext.Default.Resolving += OnAssemblyResolve;
                AppDomain.CurrentDomain.AssemblyResolve += AppDomainAssemblyResolve;
                AppDomain.CurrentDomain.FirstChanceException += FirstChanceException;
                AppDomain.CurrentDomain.TypeResolve += TypeResolve;
                AppDomain.CurrentDomain.ResourceResolve += ResourceResolve;

                resolverInitialized = true;
            }
        }

        /// <summary>
        /// Runs under the cache lock, then the repository lock, the order every other path takes
        /// them in, and tries the cache, memory and path search first.
        /// </summary>
        protected static Assembly OnAssemblyResolve(AssemblyLoadContext assemblyLoadContext, AssemblyName assemblyName)
        {
            lock (InternalAssemblyCache)
            lock (repositoryListLock)
            {
                // Runs the same search as the AppDomain handler on the bare simple name. That
                // search returns null only for names it skips, those containing "resources" or
                // "XmlSerializer"; any other name ends in a match or an exception.
                Assembly assembly = AppDomainAssemblyResolve(null, new ResolveEventArgs(assemblyName.Name, null));
                if (assembly == null)
                {
                    try
                    {
                        // Detached while the context loads the name itself, so that a failed load
                        // through the default context doesn't raise this handler again and
                        // recurse. The finally block reattaches it even when the load throws.
                        AssemblyLoadContext.Default.Resolving -= OnAssemblyResolve;
                        assembly = assemblyLoadContext.LoadFromAssemblyName(assemblyName);
                    }
                    finally
                    {
                        AssemblyLoadContext.Default.Resolving += OnAssemblyResolve;
                    }
                }

                return assembly;
            }
        }

        /// <summary>
        /// Attached in InitResolve, but the body is empty, so first-chance exceptions are observed
        /// and nothing is done with them.
        /// </summary>
        private static void FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
        }

        #region Runtime Loader

        /// <summary>
        /// Answers from the cache by simple name; otherwise it loads by name and registers the
        /// result. Add takes the same monitor again, which works because Monitor is re-entrant on
        /// one thread.
        /// </summary>
        public static Assembly Load(AssemblyName assemblyName)
        {
            try
            {
                Monitor.Enter(InternalAssemblyCache);
                if (InternalAssemblyCache.ContainsKey(assemblyName.Name)) return InternalAssemblyCache[assemblyName.Name];

                return Add(Assembly.Load(assemblyName));
            }
            finally
            {
                Monitor.Exit(InternalAssemblyCache);
            }
        }

        /// <summary>
        /// Normalizes to a full path before the duplicate check, so "libs" with current directory
        /// "/app" and "/app/libs" count as one entry. The comparison is case-sensitive.
        /// </summary>
        public static void AddRepository(string path)
        {
            try
            {
                Monitor.Enter(repositoryListLock);
                path = Path.GetFullPath(path);
                if (!repositoryPathList.Contains(path))
                {
                    repositoryPathList.Add(path);
                    JCLogger.EmitFusionLog($"Added {path} as repository.");
                }
            }
            finally
            {
                Monitor.Exit(repositoryListLock);
            }
        }

        /// <summary>
        /// First registration wins: if the key already exists, the cache keeps its old assembly.
        /// The method still returns the assembly passed in, not the cached one.
        /// </summary>
        public static Assembly Add(string key, Assembly assembly)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
            if (assembly == null) throw new ArgumentNullException("assembly");

            try
            {
                Monitor.Enter(InternalAssemblyCache);

                if (!InternalAssemblyCache.ContainsKey(key))
                {
                    InternalAssemblyCache.Add(key, assembly);
                    JCLogger.EmitFusionLog($"Added assembly {assembly.FullName} with key {key}.");
                }

                return assembly;
            }
            finally
            {
                Monitor.Exit(InternalAssemblyCache);
            }
        }

        /// <summary>
        /// Uses the simple name as the key, the same key that Load, Contains and the resolvers look
        /// up.
        /// </summary>
        public static Assembly Add(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");

            return Add(assembly.GetName().Name, assembly);
        }

        /// <summary>
        /// Before dropping the assembly, copies its exported types into InternalTypeCache under
        /// their short and full names, so TypeResolve can still answer for them afterwards. The
        /// locks are taken assembly cache first, then type cache. An unknown key does nothing.
        /// </summary>
        public static void Remove(string key)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");

            try
            {
                Monitor.Enter(InternalAssemblyCache);

                if (InternalAssemblyCache.ContainsKey(key))
                {
                    foreach (var item in InternalAssemblyCache[key].GetExportedTypes())
                    {
                        try
                        {
                            Monitor.Enter(InternalTypeCache);

                            if (!InternalTypeCache.ContainsKey(item.Name))
                            {
                                InternalTypeCache.Add(item.Name, item);
                            }
                            if (!InternalTypeCache.ContainsKey(item.FullName))
                            {
                                InternalTypeCache.Add(item.FullName, item);
                            }
                        }
                        finally
                        {
                            Monitor.Exit(InternalTypeCache);
                        }
                    }

                    InternalAssemblyCache.Remove(key);

                }
            }
            finally
            {
                Monitor.Exit(InternalAssemblyCache);
            }
        }

        public static void Remove(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");

            Remove(assembly.GetName().Name);
        }

        /// <summary>
        /// A null key makes the dictionary throw ArgumentNullException; the finally block still
        /// releases the monitor.
        /// </summary>
        public static bool Contains(string key)
        {
            try
            {
                Monitor.Enter(InternalAssemblyCache);

                return InternalAssemblyCache.ContainsKey(key);
            }
            finally
            {
                Monitor.Exit(InternalAssemblyCache);
            }
        }

        public static bool Contains(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");

            try
            {
                Monitor.Enter(InternalAssemblyCache);

                return InternalAssemblyCache.ContainsKey(assembly.GetName().Name);
            }
            finally
            {
                Monitor.Exit(InternalAssemblyCache);
            }
        }

        /// <summary>
        /// Follows the same null-key rule as Contains(string).
        /// </summary>
        public static bool TryGetValue(string key, out Assembly assembly)
        {
            try
            {
                Monitor.Enter(InternalAssemblyCache);

                return InternalAssemblyCache.TryGetValue(key, out assembly);
            }
            finally
            {
                Monitor.Exit(InternalAssemblyCache);
            }
        }

        /// <summary>
        /// Search order is: exact key, then simple name, then assemblies loaded in the domain, then
        /// repository files, then the same checks ignoring case, then the GAC step. The GAC step
        /// always throws, so a name that nothing matches ends in InvalidOperationException rather
        /// than null.
        /// </summary>
        private static Assembly AppDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string assName = args.Name;
            // Resource and serializer assemblies are declined at once. The test is a
            // case-sensitive substring match anywhere in the full name, so "MyLib.resources,
            // Culture=it" returns null, and so does any other name that merely contains
            // "resources".
            if ((assName.Contains("resources") || assName.Contains("XmlSerializer"))) return null;

            string correctedName = new AssemblyName(assName).Name;

            JCLogger.EmitFusionLog($"Resolving assembly with name {correctedName}.");

            try
            {
                Monitor.Enter(InternalAssemblyCache);
                // Keys are simple names, so this lookup hits only when the request carries no
                // version or culture parts.
                if (InternalAssemblyCache.ContainsKey(assName)) return InternalAssemblyCache[assName];

                foreach (var cachedAssembly in InternalAssemblyCache.Values)
                {
                    if (cachedAssembly.GetName().Name == correctedName)
                    {
                        return cachedAssembly;
                    }
                }

                Assembly assembly = null;

                // Scanning the domain also adds to the cache each loaded, non-dynamic assembly it
                // passes.
                assembly = checkAssemblyInMemory(correctedName, false);
                if (assembly != null)
                {
                    return assembly;
                }

                assembly = PathBasedAssemblyResolve(sender, args);
                if (assembly == null)
                {
                    // This second pass ignores case. The cache may now hold more entries, since
                    // the earlier in-memory scan and any repository load have added to it.
                    correctedName = correctedName.ToLowerInvariant();

                    foreach (var cachedAssembly in InternalAssemblyCache.Values)
                    {
                        if (cachedAssembly.GetName().Name.ToLowerInvariant() == correctedName)
                        {
                            return cachedAssembly;
                        }
                    }

                    assembly = checkAssemblyInMemory(correctedName, true);
                }

                if (assembly == null)
                {
                    assembly = GACBasedAssemblyResolve(sender, args);
                }

                return assembly;
            }
            finally
            {
                Monitor.Exit(InternalAssemblyCache);
            }
        }

        /// <summary>
        /// Answers a type name with the assembly of the cached type, matched by short or full name.
        /// On a miss it indexes all loaded assemblies, and returns null if the name is still
        /// unknown.
        /// </summary>
        private static Assembly TypeResolve(object sender, ResolveEventArgs args)
        {
            string typeName = args.Name;

            try
            {
                // The assembly cache is taken first, as Remove takes them, since the lookup below
                // adds assemblies.
                Monitor.Enter(InternalAssemblyCache);
                Monitor.Enter(InternalTypeCache);
                if (InternalTypeCache.ContainsKey(typeName)) return InternalTypeCache[typeName].Assembly;

                return checkTypeInMemory(typeName);
            }
            finally
            {
                Monitor.Exit(InternalTypeCache);
                Monitor.Exit(InternalAssemblyCache);
            }
        }

        /// <summary>
        /// Answers each resource request with the assembly that made it.
        /// </summary>
        static private Assembly ResourceResolve(object sender, ResolveEventArgs args)
        {
            return args.RequestingAssembly;
        }

        private static void AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            AppDomain appDomain = (AppDomain)sender;
        }

        /// <summary>
        /// Loads every path in order and returns the first loaded assembly, or null for an empty
        /// list; each loaded assembly is also cached.
        /// </summary>
        public static Assembly Load(IList<string> paths)
        {
            Assembly first = null;
            foreach (var path in paths)
            {
                Assembly asm = Load(path);
                if (first == null) first = asm;
            }
            return first;
        }

        /// <summary>
        /// A cache hit by simple name skips loading. Otherwise all paths are loaded and the
        /// assembly from the first path is returned, whether or not its name matches.
        /// </summary>
        public static Assembly Load(AssemblyName name, IList<string> paths)
        {
            Assembly first = null;
            try
            {
                Monitor.Enter(InternalAssemblyCache);

                if (InternalAssemblyCache.ContainsKey(name.Name))
                {
                    return InternalAssemblyCache[name.Name];
                }

                foreach (var path in paths)
                {
                    Assembly asm = Load(path);
                    if (first == null) first = asm;
                }

                return first;
            }
            finally
            {
                Monitor.Exit(InternalAssemblyCache);
            }
        }

        /// <summary>
        /// LoadFromAssemblyPath needs a fully qualified path, which repository entries have because
        /// AddRepository stores them through Path.GetFullPath. The loaded assembly is returned even
        /// when another assembly already holds its simple name in the cache.
        /// </summary>
        public static Assembly Load(string filePath)
        {
            var assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(filePath);
            Add(assembly);
            return assembly;
        }

        #endregion

        #region private functions

        /// <summary>
        /// Runs under the caller's cache monitor. It registers each non-dynamic loaded assembly as
        /// it goes and stops at the first name match, so assemblies after the match are not
        /// registered in this pass. With useLowerInvariant set, the caller must pass a name that is
        /// already lowercase.
        /// </summary>
        static Assembly checkAssemblyInMemory(string name, bool useLowerInvariant)
        {
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var ass in loadedAssemblies)
            {
                if (!ass.IsDynamic)
                {
                    string thisAssName = ass.GetName().Name;

                    AssemblyFactoryResolverHelper.Add(ass);

                    if ((useLowerInvariant ? thisAssName.ToLowerInvariant() : thisAssName) == name)
                    {
                        return ass;
                    }
                }
            }

            return null;
        }

        private static Assembly PathBasedAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string assName = args.Name;
            int indexOf = args.Name.IndexOf(",");
            if (indexOf != -1)
            {
                assName = args.Name.Substring(0, indexOf) + ".dll";
            }

            if (!assName.EndsWith(".dll"))
            {
                assName += ".dll";
            }

            // Repositories are searched in the order they were added, and the first existing file
            // wins; AddRepository waits meanwhile.
            lock (repositoryListLock)
            foreach (var path in repositoryPathList)
            {
                JCLogger.EmitFusionLog($"Trying Path {path} for assembly with name {assName}.");

                string fileName = Path.Combine(path, assName);
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    return Load(fileName);
                }
            }

            return null;
        }

        /// <summary>
        /// Final step of the search. It never returns, so a failed lookup surfaces as this
        /// exception.
        /// </summary>
        private static Assembly GACBasedAssemblyResolve(object sender, ResolveEventArgs args)
        {
            throw new InvalidOperationException($"Last option to find an assembly is the GAC, but .NET Core does not have such option: try to add a reference to {args.Name} in your project.");
        }

        private static Assembly StandardAssemblyResolve(object sender, ResolveEventArgs args)
        {
            AppDomain appDomain = (AppDomain)sender;
            Assembly assembly = null;

            string name = args.Name;

            if (name.Contains("resources") || name.Contains("XmlSerializer"))
            {
                return null;
            }

            string path = appDomain.RelativeSearchPath;

            Assembly execAssembly = typeof(AssemblyFactoryResolverHelper).Assembly;
            if (name != execAssembly.FullName)
            {
                if (Path.IsPathRooted(path))
                {
                    path = Path.GetFullPath(path);

                    string asmFile = Path.Combine(path, new AssemblyName(name).Name + ".dll");

                    if (!File.Exists(asmFile)) throw new FileNotFoundException("Assembly not found", asmFile);

                    assembly = Assembly.LoadFrom(asmFile);

                    foreach (var item in assembly.GetReferencedAssemblies())
                    {
                        Assembly.Load(item);
                    }
                }
            }

            return assembly;
        }

        /// <summary>
        /// Writes InternalTypeCache without taking its monitor, relying on TypeResolve holding both
        /// locks. Every non-dynamic assembly is registered and all its exported types are indexed,
        /// even after a match. The result is the assembly of the entry found first, and assemblies
        /// whose GetExportedTypes throws are skipped.
        /// </summary>
        static Assembly checkTypeInMemory(string name)
        {
            bool toReturn = false;
            Assembly result = null;
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var ass in loadedAssemblies)
            {
                if (!ass.IsDynamic)
                {
                    AssemblyFactoryResolverHelper.Add(ass);
                    try
                    {
                        foreach (var item in ass.GetExportedTypes())
                        {
                            if (!InternalTypeCache.ContainsKey(item.Name))
                            {
                                InternalTypeCache.Add(item.Name, item);
                            }
                            if (!InternalTypeCache.ContainsKey(item.FullName))
                            {
                                InternalTypeCache.Add(item.FullName, item);
                            }

                            if (!toReturn)
                            {
                                if (InternalTypeCache.ContainsKey(name))
                                {
                                    result = InternalTypeCache[name].Assembly;
                                    toReturn = true;
                                }
                            }
                        }
                    }
                    catch (Exception) { } // in case of exception silently drop the type check
                }
            }

            if (!toReturn) return null;
            return result;
        }

        #endregion
    }
}
