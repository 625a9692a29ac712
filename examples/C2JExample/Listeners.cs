/*
 * Each method builds a .NET listener whose handler prints the event data, hands its Java instance
 * to a static method of org.selronix.example.Events, and lets `using` dispose the listener when
 * the method returns. CalculatorListener binds a custom Java class instead of a stock listener.
 * Calculator adds return values sent back to Java through SetReturnValue.
 */
using SELRONIX.JCOBridge.C2JBridge;
using SELRONIX.JCOBridge.C2JBridge.JVMInterop;
using SELRONIX.JCOBridge.C2JBridge.Specialized;
using System;

namespace C2JExample
{
    /// <summary>
    /// A listener of the example's own, whose Java side is org.selronix.example.Calculator
    /// </summary>
    class CalculatorListener : CLRListener
    {
        public override string ClassName => "org.selronix.example.Calculator";

        /// <summary>
        /// Handles the Java "compute" event; TypedEventData is the string argument (e.g. "add"),
        /// and the numbers that follow it arrive as extra data.
        /// </summary>
        public CalculatorListener(EventHandler<CLRListenerEventArgs<CLREventData<string>>> handler) => AddEventHandler("compute", handler);
    }

    /// <summary>
    /// The parts where Java events reach .NET listeners; the Java code raising them is org.selronix.example.Events
    /// </summary>
    static class Listeners
    {
        const string Events = "org.selronix.example.Events";

        internal static void Action(ExampleJVM jvm)
        {
            // Because of `using var`, the listener is disposed as Action returns, so the Java call
            // that fires it must happen inside this method.
            using var listener = new CLRActionListener((sender, e) =>
                Console.WriteLine($"actionPerformed: ActionCommand {e.EventData.ActionCommand}, Modifiers {e.EventData.Modifiers}, source {((dynamic)e.EventData.Source).getText()}"));
            // Java receives listener.Instance, the Java side of the listener, not the .NET object
            // itself.
            jvm.JVM.GetClass(Events).Invoke("fireAction", listener.Instance, "save", 2);
        }

        internal static void Change(ExampleJVM jvm)
        {
            using var listener = new CLRChangeListener((sender, e) =>
                Console.WriteLine($"stateChanged: source {((IJavaObject)e.EventData.Source).JniClassName} value {((dynamic)e.EventData.Source).getValue()}"));
            jvm.JVM.GetClass(Events).Invoke("changeModel", listener.Instance, 42);
        }

        internal static void Property(ExampleJVM jvm)
        {
            using var listener = new CLRPropertyChangeListener((sender, e) =>
                Console.WriteLine($"propertyChange: {e.EventData.DynEventData.getPropertyName()} from {e.EventData.DynEventData.getOldValue()} to {e.EventData.DynEventData.getNewValue()}, source {e.EventData.Source}"));
            jvm.JVM.GetClass(Events).Invoke("changeProperty", listener.Instance, "title", "old", "new");
        }

        internal static void AWT(ExampleJVM jvm)
        {
            using var listener = new CLRAWTEventListener((sender, e) =>
                Console.WriteLine($"eventDispatched: id {e.EventData.DynEventData.getID()} at {e.EventData.DynEventData.getX()},{e.EventData.DynEventData.getY()}, source {((IJavaObject)e.EventData.Source).JniClassName}"));
            jvm.JVM.GetClass(Events).Invoke("dispatchClick", listener.Instance, 5, 7);
        }

        /// <summary>
        /// Extra data in, return data out; after ReleaseListener the Java listener reaches no handler
        /// </summary>
        internal static void Calculator(ExampleJVM jvm)
        {
            int calls = 0;
            var listener = new CalculatorListener((sender, e) =>
            {
                calls++;
                var data = e.EventData;
                Console.WriteLine($"compute {data.TypedEventData}: HasExtraData {data.HasExtraData}, ExtraDataLength {data.ExtraDataLength}, [0] {data[0]}, [1] {data[1]}");
                // For compute("add", 2, 3): GetAt<int>(0) is 2 and GetAt<int>(1) is 3, so 5 is
                // returned to Java as the result of compute.
                e.SetReturnValue(data.GetAt<int>(0) + data.GetAt<int>(1));
            });
            var calculator = listener.Instance;
            // Checks that GetListener maps the Java instance back to this same .NET listener
            // object.
            Console.WriteLine($"GetListener(Instance) is the listener = {jvm.GetListener(calculator) == listener}");
            Console.WriteLine($"compute(add, 2, 3) = {calculator.Invoke("compute", "add", 2, 3)}");
            // The listener is released explicitly rather than with `using`, so its Java instance
            // can still be called below.
            jvm.ReleaseListener(listener);
            // `?? "null"` covers compute returning null, and calls stays at 1 from the first call.
            Console.WriteLine($"after ReleaseListener: compute(add, 4, 5) = {calculator.Invoke("compute", "add", 4, 5) ?? "null"}, handler calls {calls}, GetListener(Instance) = {jvm.GetListener(calculator)?.ToString() ?? "null"}");
        }
    }
}
