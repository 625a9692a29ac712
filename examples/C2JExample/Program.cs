using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace C2JExample
{
    /// <summary>
    /// The bridge of the program: its constructor reads the JCOBridge switches of the command line, runs the licence check and creates the JVM
    /// </summary>
    class ExampleJVM : SetupJVMWrapper
    {
        /// <summary>
        /// Without --JVMClassPath: the class path is the example's own Java classes, C2JExample.jar beside the program
        /// </summary>
        public override string ClassPath => base.ClassPath ?? Path.Combine(AppContext.BaseDirectory, "C2JExample.jar");

        /// <summary>
        /// Starts the Java side of the bridge (Java's JCOBridge.InitializeFromRemote), which Java code needs to reach .NET; the first management call (globals, listeners) does it as well
        /// </summary>
        public IJavaType JavaToDotNet(string className)
        {
            InitializeRemote();
            return JVM.GetClass(className);
        }
    }

    /// <summary>
    /// A .NET class that the example's Java code (java/org/selronix/example/UseDotNet.java) creates and uses
    /// </summary>
    public class Counter
    {
        public string Name;
        public int Count { get; set; }
        public DayOfWeek Day { get; set; }
        public List<string> Items { get; } = new List<string>();
        public event EventHandler Changed;
        public event Func<object, string, object> Asked;

        public Counter(string name) { Name = name; }
        public int Add(string item) { Items.Add(item); Count++; Changed?.Invoke(this, EventArgs.Empty); return Count; }
        public object Ask(string question) => Asked?.Invoke(this, question);
        public bool TryDouble(int value, out int doubled) { doubled = 2 * value; return true; }
        public void Reverse(ref int[] values) => Array.Reverse(values);
        public void Rename(ref Counter other) => other.Name += " and " + Name;
        public IEnumerable<string> Shouted => Items.Select(item => item.ToUpperInvariant());
        public void ForEach(Action<string> action) => Items.ForEach(action);
        public object Apply(Func<object, object> function, object value) => function(value);
        public void Fail(string message) => throw new InvalidOperationException($"Fail called {message}");
        public override string ToString() => $"Counter {Name}";
    }

    static class Program
    {
        /// <summary>
        /// Runs the parts named by the program's own arguments, in order (all the parts when none is named):
        /// start, calls, arrays, exceptions, prop:NAME (a Java system property), class:NAME (the Java class found for NAME),
        /// globals, dotnet:FOLDER:TYPE (Java uses .NET, loads the assembly of the assembly-qualified TYPE from FOLDER), dotnetexceptions,
        /// action, change, property, awt, calculator (Java events at .NET listeners), visual (Java components in .NET windows and .NET controls in Java ones: Windows only)
        /// </summary>
        static void Main()
        {
            var jvm = new ExampleJVM();
            Console.WriteLine($"FilteredArgs: [{string.Join(", ", jvm.FilteredArgs)}]");
            var parts = jvm.FilteredArgs.Where(arg => !arg.StartsWith("--")).ToArray();
            foreach (var part in parts.Length == 0 ? new[] { "start", "calls", "arrays", "exceptions" } : parts)
            {
                var value = part.Substring(part.IndexOf(':') + 1);
                switch (part.Split(':')[0])
                {
                    case "start": Start(jvm); break;
                    case "calls": Calls(jvm); break;
                    case "arrays": Arrays(jvm); break;
                    case "exceptions": Exceptions(jvm); break;
                    case "prop": Console.WriteLine($"prop {value} = {jvm.JVM.GetClass("java.lang.System").Invoke<string>("getProperty", value) ?? "null"}"); break;
                    case "class": Console.WriteLine($"class {value} = {jvm.JVM.GetClass(value).Name}"); break;
                    case "globals": Globals(jvm); break;
                    case "dotnet": Console.Write(jvm.JavaToDotNet(UseDotNet).Invoke("use", value.Split(':')[0], value.Split(':')[1])); break;
                    case "dotnetexceptions": Console.Write(jvm.JavaToDotNet(UseDotNet).Invoke("exceptions")); break;
                    case "action": Listeners.Action(jvm); break;
                    case "change": Listeners.Change(jvm); break;
                    case "property": Listeners.Property(jvm); break;
                    case "awt": Listeners.AWT(jvm); break;
                    case "calculator": Listeners.Calculator(jvm); break;
                    case "visual": Visual(jvm); break;
                    default: Console.WriteLine($"unknown part {part}"); break;
                }
            }
        }

        const string UseDotNet = "org.selronix.example.UseDotNet";

        /// <summary>
        /// A Java component hosted by .NET (GetJCGraphicContainer) and a .NET control hosted by Java (JCControl): both need the
        /// WPF part C2JBridgeDesktop, so elsewhere than on Windows each ends with the error that stops it
        /// </summary>
        static void Visual(ExampleJVM jvm)
        {
            try { jvm.GetJCGraphicContainer("javax.swing.JButton", true); }
            catch (Exception e) { Console.WriteLine($"GetJCGraphicContainer: {e.GetType().Name}: {e.Message}"); }
            Console.WriteLine($"JCControl: {jvm.JavaToDotNet(UseDotNet).Invoke<string>("control", "System.Windows.Controls.Button, PresentationFramework")}");
        }

        /// <summary>
        /// Globals both ways: .NET registers "k", the example's Java code reads it and registers "fromJava"
        /// </summary>
        static void Globals(ExampleJVM jvm)
        {
            jvm.RegisterCLRGlobal("k", new Version(1, 2, 3));
            var useDotNet = jvm.JVM.GetClass(UseDotNet);
            Console.WriteLine($"Java getCLRGlobal(k) = {useDotNet.Invoke("globals", "k")}");
            Console.WriteLine($"GetJVMGlobal(fromJava) = {jvm.GetJVMGlobal("fromJava").Invoke("toString")}");
            jvm.UnregisterCLRGlobal("k");
            Console.WriteLine($"after UnregisterCLRGlobal: Java getCLRGlobal(k) = {useDotNet.Invoke("globals", "k")}");
        }

        static void Start(ExampleJVM jvm)
        {
            Console.WriteLine($"java.version = {jvm.DynJVM.java.lang.System.getProperty("java.version")}");
            Console.WriteLine($"maxMemory = {jvm.DynJVM.java.lang.Runtime.getRuntime().maxMemory() / (1024 * 1024)} MiB");
            try
            {
                Console.WriteLine($"globalized = {JCOBridge.Global == jvm}");
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine($"globalized = False ({e.Message})");
            }
        }

        static void Calls(ExampleJVM jvm)
        {
            var integer = jvm.JVM.GetClass("java.lang.Integer");
            Console.WriteLine($"Integer.MAX_VALUE = {integer.GetField<int>("MAX_VALUE")}");
            Console.WriteLine($"Integer.toHexString(255) = {integer.Invoke("toHexString", 255)}");

            // Overloads: the most specific Java method for the .NET arguments
            var math = jvm.JVM.GetClass("java.lang.Math");
            foreach (var args in new object[][] { new object[] { 3, 7 }, new object[] { 3L, 7L }, new object[] { 3.5, 7.25 }, new object[] { 1.5f, 0.5f } })
            {
                var max = math.Invoke("max", args);
                Console.WriteLine($"Math.max({args[0]}, {args[1]}) = {max} ({max.GetType().Name})");
            }
            var stringClass = jvm.JVM.GetClass("java.lang.String");
            foreach (var arg in new object[] { 'x', true, (short)12, (byte)7, "text" })
            {
                Console.WriteLine($"String.valueOf({arg.GetType().Name}) = {stringClass.Invoke("valueOf", arg)}");
            }
            Console.WriteLine($"Character.toUpperCase('a') = {jvm.JVM.GetClass("java.lang.Character").Invoke("toUpperCase", 'a')}");

            // Instances, strings and null both ways
            var list = jvm.JVM.New("java.util.ArrayList") as IJavaObject;
            list.Invoke("add", "one");
            list.Invoke("add", 2);
            list.Invoke("add", (object)null);
            Console.WriteLine($"list = {list.Invoke("toString")}, size {list.Invoke<int>("size")}, get(0) = {list.Invoke("get", 0)}, get(2) is null = {list.Invoke("get", 2) == null}");
            Console.WriteLine($"Objects.toString(null, \"none\") = {jvm.JVM.GetClass("java.util.Objects").Invoke("toString", null, "none")}");
            Console.WriteLine($"System.getProperty(\"no.such.property\") is null = {jvm.DynJVM.java.lang.System.getProperty("no.such.property") == null}");
            dynamic builder = jvm.JVM.New("java.lang.StringBuilder", "héllo");
            builder.append(' ').append("wörld").append(1).append(2.5);
            Console.WriteLine($"StringBuilder = {builder.toString()}");

            // Instance fields
            var point = jvm.JVM.New("java.awt.Point", 1, 2) as IJavaObject;
            point.SetField("y", 5);
            Console.WriteLine($"Point = x {point.GetField<int>("x")}, y {point.GetField("y")}");
        }

        static void Arrays(ExampleJVM jvm)
        {
            var arrays = jvm.JVM.GetClass("java.util.Arrays");
            var numbers = jvm.JVM.NewArray(3, 1, 2);
            arrays.Invoke("sort", numbers);
            Console.WriteLine($"sorted int[] = {string.Join(", ", numbers.Cast<object>())}, as .NET {numbers.ToArray().GetType().Name}, length {numbers.Length}");
            Console.WriteLine($"Arrays.toString(String[]) = {arrays.Invoke("toString", jvm.JVM.NewArray<string>("b", "a"))}");
            Console.WriteLine($"Arrays.toString(Integer[]) = {arrays.Invoke("toString", jvm.JVM.NewArray("java.lang.Integer", 5, 6))}");
            Console.WriteLine($"Short[] as .NET = {string.Join(", ", (short[])jvm.JVM.NewArray("java.lang.Short", (short)7, (short)8).ToArray())}");
            var words = jvm.JVM.NewArray<string>("b", "a");
            words.Set(0, "c");
            words.Set(1, null);
            Console.WriteLine($"after Set(0, c), Set(1, null): {arrays.Invoke("toString", words)}");

            var text = jvm.JVM.New("java.lang.String", "x,y,z") as IJavaObject;
            var parts = text.Invoke("split", ",") as IJavaArray;
            Console.WriteLine($"split = {string.Join("|", parts.Cast<object>())} ({parts.ToArray().GetType().Name})");
            Console.WriteLine($"toCharArray = {new string((char[])(text.Invoke("toCharArray") as IJavaArray).ToArray())}");
        }

        static void Exceptions(ExampleJVM jvm)
        {
            try
            {
                jvm.JVM.GetClass("java.lang.Integer").Invoke("parseInt", "x");
            }
            catch (SELRONIX.JCOBridge.C2JBridge.Exceptions.NumberFormatException e)
            {
                Console.WriteLine($"{e.GetType().FullName}: {e.Message}");
                Console.WriteLine($"  Java stack: {e.StackTrace.Split('\n')[0].Trim()}");
            }
            try
            {
                dynamic list = jvm.JVM.New("java.util.ArrayList");
                list.noSuchMethod();
            }
            catch (Exception e)
            {
                Console.WriteLine($"binding error: {e.GetType().Name}");
            }
            try
            {
                jvm.JVM.GetClass(UseDotNet).Invoke("fail", "thrown by Java");
                Console.WriteLine("UseDotNet.fail: no exception");
            }
            catch (Exception e)
            {
                Console.WriteLine($"UseDotNet.fail: {e.GetType().Name}: {e.Message}");
            }
            Console.WriteLine($"LastBindingException: {string.Join(" | ", jvm.LastBindingException.InnerExceptions.Select(e => $"{e.GetType().Name}: {e.Message}"))}");
        }
    }
}
