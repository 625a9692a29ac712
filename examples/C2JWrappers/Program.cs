/*
 * Drives a JVM from .NET through the JCOBridge bridge: Main makes one WrappersJVM, registers Upper
 * and JIntToDoubleFunction as the wrappers of two function interfaces, and then runs each part
 * named in its filtered arguments, in argument order. Counter, CounterList, Upper and
 * JIntToDoubleFunction wrap Java classes by naming them in ClassName and forwarding each member by
 * its Java method or field name, through IExecute, SExecute, GetField and SetField. Threads and
 * WrappersJVM.Work share the Done event, so the main thread waits for each worker run before it
 * starts the next one.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.Function;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace C2JWrappers
{
    /// <summary>
    /// The bridge of the program; its class path is built from the jars and the class folder copied beside the program (java/)
    /// </summary>
    class WrappersJVM : SetupJVMWrapper<WrappersJVM>
    {
        /// <summary>
        /// Resolved against the program's own folder, not the working directory, so the class path
        /// holds whatever folder the program is started from.
        /// </summary>
        static readonly string java = Path.Combine(AppContext.BaseDirectory, "java");
        /// <summary>
        /// Every jar directly in java/ plus the class folder java/classes, joined by
        /// ClassPathBuilder into one class path string.
        /// </summary>
        public override string ClassPath => new ClassPathBuilder(Path.Combine(java, "*.jar"), Path.Combine(java, "classes")).Build();

        /// <summary>
        /// Starts unsignalled and resets itself after releasing one waiter, so each Set matches
        /// exactly one WaitOne in Threads.
        /// </summary>
        internal static readonly AutoResetEvent Done = new AutoResetEvent(false);
        /// <summary>
        /// Handler of UnwrapOn/UnwrapAndDemonizeOn: runs on a new thread attached to the JVM, on the WrappersJVM made there
        /// </summary>
        internal void Work(object arg)
        {
            // Lets GetClass take the short name "Counter" on this bridge; Threads shows the same
            // lookup on the main bridge without this import going to its catch.
            ImportPackage("wrappers");
            // The Java view of the thread, asked for isDaemon, so attached and daemon runs can be
            // told apart in the output.
            var thread = JVM.GetClass("java.lang.Thread").Invoke<IJavaObject>("currentThread");
            Console.WriteLine($"{arg}: thread {Thread.CurrentThread.ManagedThreadId}, Java daemon {thread.Invoke("isDaemon")}, Counter = {JVM.GetClass("Counter").Name}, twice = {JVM.GetClass("Counter").Invoke("twice", arg)}");
            // Signalled only after the line is printed, so Threads cannot start the next run while
            // this one is still writing.
            Done.Set();
        }
    }

    /// <summary>
    /// The Java class wrappers.Counter; enumerated, it gives the steps added
    /// </summary>
    class Counter : JVMBridgeBaseEnumerable<Counter>
    {
        public override string ClassName => "wrappers.Counter";
        /// <summary>
        /// Direct execution is not offered on this wrapper; any call to it throws.
        /// </summary>
        public override void Execute<T>(params T[] args) => throw new NotSupportedException();
        /// <summary>
        /// Calls the Java instance method add; a Java exception from it comes back as a .NET
        /// exception, as Convert shows with Add(-1).
        /// </summary>
        public int Add(int step) => IExecute<int>("add", step);
        /// <summary>
        /// Reads and writes the Java field count directly, without going through any Java method.
        /// </summary>
        public int Count { get => Instance.GetField<int>("count"); set => Instance.SetField("count", value); }
        public string Name => Instance.GetField<string>("name");
        /// <summary>
        /// Static field read through the class object, so no instance is needed.
        /// </summary>
        public static int Created => Clazz.GetField<int>("created");
        public static string Twice(string text) => SExecute<string>("twice", text);
        /// <summary>
        /// The Java result comes back as the function interface; Main registers Upper as its
        /// wrapper, and Wrappers prints the type name it actually gets.
        /// </summary>
        public Function<string, string> Prefixer() => IExecute<Function<string, string>>("prefixer");
        public static IntToDoubleFunction Half() => SExecute<IntToDoubleFunction>("half");
    }

    /// <summary>
    /// A java.util.ArrayList of counters, enumerated as <see cref="Counter"/>
    /// </summary>
    class CounterList : JVMBridgeBaseEnumerable<CounterList, Counter>
    {
        /// <summary>
        /// Enumerating the list gives each element wrapped as Counter, the second type argument.
        /// </summary>
        public override string ClassName => "java.util.ArrayList";
        public override void Execute<T>(params T[] args) => throw new NotSupportedException();
        /// <summary>
        /// Forwards to List.add, which returns whether the list changed.
        /// </summary>
        public bool Add(Counter counter) => IExecute<bool>("add", counter);
    }

    /// <summary>
    /// The Java class wrappers.Upper, a java.util.function.Function; registered as the wrapper of <see cref="Function{TObject, TReturn}"/>
    /// </summary>
    class Upper : JVMBridgeBase<Upper, Function<string, string>>, Function<string, string>
    {
        public override string ClassName => "wrappers.Upper";
        public override void Execute<T>(params T[] args) => throw new NotSupportedException();
        public string Apply(string text) => IExecute<string>("apply", text);
    }

    /// <summary>
    /// Any Java java.util.function.IntToDoubleFunction; registered as the wrapper of <see cref="IntToDoubleFunction"/>
    /// </summary>
    class JIntToDoubleFunction : JVMBridgeBase<JIntToDoubleFunction>, IntToDoubleFunction
    {
        public override string ClassName => "java.util.function.IntToDoubleFunction";
        public override void Execute<T>(params T[] args) => throw new NotSupportedException();
        public double ApplyAsDouble(int value) => IExecute<double>("applyAsDouble", value);
    }

    /// <summary>
    /// The Java program wrappers.Hello (in the class folder java/classes)
    /// </summary>
    class HelloMain : JVMBridgeMain<HelloMain>
    {
        /// <summary>
        /// The base is given the Java class whose main method runs.
        /// </summary>
        public HelloMain() : base("wrappers.Hello") { }
    }

    static class Program
    {
        /// <summary>
        /// Runs the parts named by the program's own arguments (the JCOBridge switches filtered out), in order:
        /// wrappers, enumerate, main:ARG,ARG… (wrappers.Hello), mainof:CLASS:ARG,ARG… (the main of CLASS, through a JVMBridgeMain of another wrapper), classpath, convert, threads
        /// </summary>
        static void Main(string[] args)
        {
            var jvm = new WrappersJVM();
            JCOBridge.RegisterWrapper<Upper, Function<string, string>>();
            JCOBridge.RegisterWrapper<JIntToDoubleFunction, IntToDoubleFunction>();
            // Strips the bridge's own switches, so only the part names are left.
            var parts = args.FilterJCOBridgeArguments();
            Console.WriteLine($"parts: [{string.Join(", ", parts)}]");
            foreach (var part in parts)
            {
                // Text after the first colon; with no colon IndexOf gives -1, so the whole part is
                // kept. For "main:a,b" the value is "a,b"; for "mainof:X:y" it is "X:y".
                var value = part.Substring(part.IndexOf(':') + 1);
                switch (part.Split(':')[0])
                {
                    case "wrappers": Wrappers(jvm); break;
                    case "enumerate": Enumerate(); break;
                    // The value is split on commas, so "main:" passes one empty argument.
                    case "main": JVMBridgeRunner<HelloMain>.Run(value.Split(',')); break;
                    // The value must hold CLASS:ARGS; the class is what comes before the second
                    // colon and the arguments follow it, split on commas.
                    case "mainof": new JVMBridgeMain<Counter>(value.Split(':')[0]).Execute(value.Split(':')[1].Split(',')); break;
                    case "classpath": ClassPath(jvm); break;
                    case "convert": Convert(jvm); break;
                    case "threads": Threads(jvm); break;
                    default: Console.WriteLine($"unknown part {part}"); break;
                }
            }
        }

        static void Wrappers(WrappersJVM jvm)
        {
            var counter = Counter.New("c1");
            counter.Add(2);
            // Add(3) runs before the setter, so count is written as ten times what that add call
            // returns, replacing what add stored.
            counter.Count = counter.Add(3) * 10;
            Console.WriteLine($"Counter {counter.Name}: count {counter.Count}, default name {new Counter().Name}, created {Counter.Created}, Twice(ab) = {Counter.Twice("ab")}");
            Console.WriteLine($"new Upper().Apply(abc) = {new Upper().Apply("abc")}");
            // The untyped Wraps is handed the interface type and a raw Java object, and the cast
            // gives the typed view.
            var wrapped = (Function<string, string>)JVMBridgeBase.Wraps(typeof(Function<string, string>), jvm.JVM.New("wrappers.Upper") as IJavaObject);
            Console.WriteLine($"Wraps(Function): {wrapped.GetType().Name}.Apply(x) = {wrapped.Apply("x")}");
            // The generic overload returns the interface type, so no cast is needed.
            var typed = JVMBridgeBase.Wraps<Function<string, string>>(typeof(Function<string, string>), jvm.JVM.New("wrappers.Upper") as IJavaObject);
            Console.WriteLine($"Wraps<Function>(Function): {typed.GetType().Name}.Apply(y) = {typed.Apply("y")}");
            var prefixer = counter.Prefixer();
            Console.WriteLine($"Prefixer(): {prefixer.GetType().Name}.Apply(x) = {prefixer.Apply("x")}");
            var half = Counter.Half();
            Console.WriteLine($"Half(): {half.GetType().Name}.ApplyAsDouble(5) = {half.ApplyAsDouble(5)}");
        }

        static void Enumerate()
        {
            var counter = Counter.New("c2");
            counter.Add(1);
            counter.Add(4);
            // Counter is enumerable, so this lists the steps added to c2, 1 and then 4.
            Console.WriteLine($"steps: {string.Join(", ", counter.Cast<object>())}");
            // An empty Java ArrayList; Add then fills it with c2 and a new c3.
            var list = new CounterList();
            list.Add(counter);
            list.Add(Counter.New("c3"));
            Console.WriteLine($"counters: {string.Join(", ", list.Select(c => $"{c.GetType().Name} {c.Name}={c.Count}"))}");
        }

        static void ClassPath(WrappersJVM jvm)
        {
            // Compares the class path the wrapper built with what the running JVM reports.
            Console.WriteLine($"ClassPath = {jvm.ClassPath}");
            Console.WriteLine($"java.class.path = {jvm.JVM.GetClass("java.lang.System").Invoke("getProperty", "java.class.path")}");
            // For each class the resource path is its name with dots as slashes plus .class, e.g.
            // wrappers/Counter.class, so the location it was loaded from can be printed.
            foreach (var name in new[] { "wrappers.Counter", "wrappers.Hello" })
                Console.WriteLine($"{jvm.JVM.GetClass(name).Name} from {jvm.JVM.GetClass("java.lang.ClassLoader").Invoke<IJavaObject>("getSystemResource", name.Replace('.', '/') + ".class").Invoke("toString")}");
        }

        static void Convert(WrappersJVM jvm)
        {
            // A boxed Java Integer and a Java int array, each converted back into its .NET type.
            Console.WriteLine($"Integer 42 as int = {jvm.JVM.New("java.lang.Integer", 42).Convert<int>()}, int[] as int[] = {string.Join(" ", jvm.JVM.NewArray(1, 2).Convert<int[]>())}");
            try
            {
                // A negative step is expected to make Java throw, and the exception is caught as
                // the bridge's type of the same name.
                Counter.New("c4").Add(-1);
            }
            catch (SELRONIX.JCOBridge.C2JBridge.Exceptions.IllegalArgumentException e)
            {
                Console.WriteLine($"{e.GetType().FullName}: {e.Message}");
            }
        }

        static void Threads(WrappersJVM jvm)
        {
            try
            {
                // No ImportPackage has been called on this bridge, so the short name is not
                // resolved; the catch takes any exception and prints its type.
                jvm.JVM.GetClass("Counter");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Counter without ImportPackage: {e.GetType().Name}");
            }
            Console.WriteLine($"main: thread {Thread.CurrentThread.ManagedThreadId}");
            // Work runs on a new thread attached to the JVM; waiting here keeps the two runs from
            // overlapping.
            jvm.UnwrapOn(jvm.Work, "attached");
            WrappersJVM.Done.WaitOne();
            // Same handler, on a thread attached as a daemon.
            jvm.UnwrapAndDemonizeOn(jvm.Work, "daemon");
            WrappersJVM.Done.WaitOne();
        }
    }
}
