using System;
using System.IO;
using Xunit;

namespace C2JBridge.Tests
{
    /// <summary>
    /// Issue 7: Java events raised by the example's Java code (org.selronix.example.Events, Calculator) reach its .NET listeners.
    /// The AWT event runs on the headless toolkit (no DISPLAY): it needs no display.
    /// </summary>
    public class ListenerTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("listener").FullName;
        public void Dispose() => Directory.Delete(dir, true);

        [Theory]
        [InlineData("action", "actionPerformed: ActionCommand save, Modifiers 2, source OK")]
        [InlineData("change", "stateChanged: source javax/swing/DefaultBoundedRangeModel value 42")]
        [InlineData("property", "propertyChange: title from old to new, source bean")]
        // Only the click dispatched while the listener is added to the toolkit arrives
        [InlineData("awt", "eventDispatched: id 500 at 5,7, source javax/swing/JButton")]
        public void JavaEvent_ReachesHandlerWithItsData(string part, string line)
        {
            var (code, output) = Example.Run(dir, part);
            Assert.Equal(0, code);
            Assert.EndsWith($"FilteredArgs: [{part}]\n{line}\n", output);
        }

        [Fact]
        public void OwnListener_ExtraDataIn_ReturnDataOut_ReleaseStopsDelivery()
        {
            var (code, output) = Example.Run(dir, "calculator");
            Assert.Equal(0, code);
            Assert.EndsWith("GetListener(Instance) is the listener = True\ncompute add: HasExtraData True, ExtraDataLength 2, [0] 2, [1] 3\ncompute(add, 2, 3) = 5\n"
                + "after ReleaseListener: compute(add, 4, 5) = null, handler calls 1, GetListener(Instance) = null\n", output);
        }
    }
}
