package org.selronix.example;

import java.util.ArrayList;
import java.util.Arrays;
import java.util.List;
import org.selronix.jcobridge.*;

/** Java code of the example that uses .NET through org.selronix.jcobridge; C2JExample calls its static methods. */
public class UseDotNet {
    /** Describes the .NET global under key (a System.Version or null) and publishes a Java list under "fromJava". */
    public static String globals(String key) {
        Object clr = JCOBridge.getCLRGlobal(key);
        JCOBridge.unregisterJVMGlobal("fromJava");
        JCOBridge.registerJVMGlobal("fromJava", new ArrayList<>(List.of("set", "by", "Java")));
        if (!(clr instanceof JCObject)) {
            return String.valueOf(clr);
        }
        JCObject version = (JCObject) clr;
        return version + ", Major " + JCObject.get(version.getBridgeReference(), version.getReference(), false, false, "Major");
    }

    /** Uses the .NET class C2JExample.Counter and, from pluginDir, the assembly and type of pluginType; gives what it saw, a line each. */
    public static String use(String pluginDir, String pluginType) {
        String pluginAssembly = pluginType.substring(pluginType.indexOf(',') + 1).trim();
        long b = JCOBridge.getBridgeReference();
        StringBuilder out = new StringBuilder();
        JCOBridge.registerEventLog(b, new IJCLogger() {
            public void EventLog(String message) {
                if (message.startsWith("Creating object")) out.append("EventLog: ").append(message).append('\n');
            }

            public void FusionLog(String message) {
                if (message.endsWith("as repository.")) out.append("FusionLog: ").append(message).append('\n');
            }
        });
        JCObject counter = (JCObject) JCOBridge.newObject(b, "C2JExample.Counter, C2JExample", new Object[] { "java" });
        long c = counter.getReference();
        out.append("newObject: ").append(counter).append('\n');
        JCObject.registerEventListener(b, c, "Changed", new IJCVoidEventEmit() {
            public void EventRaised(Object... args) {
                out.append("Changed raised by ").append(args[0]).append('\n');
            }
        });
        JCObject.registerEventListener(b, c, "Asked", new IJCEventEmit() {
            public Object EventRaised(Object... args) {
                out.append("Asked raised by ").append(args[0]).append(": ").append(args[1]).append('\n');
                return "answer from Java";
            }
        });
        JCObject.invoke(b, c, false, "Add", new Object[] { "a" });
        Object count = JCObject.invoke(b, c, false, "Add", new Object[] { "b" });
        out.append("Add(b) = ").append(count).append('\n');
        JCObject.set(b, c, false, false, "Count", 10);
        JCObject.set(b, c, true, false, "Name", "renamed");
        out.append("Count = ").append(JCObject.get(b, c, false, false, "Count")).append(", Name = ").append(JCObject.get(b, c, true, false, "Name")).append('\n');
        JCType math = JCOBridge.getType(b, "System.Math");
        out.append("Math.Max(3, 7) = ").append(JCType.invoke(b, math.getReference(), false, "Max", new Object[] { 3, 7 })).append('\n');
        JCEnum day = JCOBridge.getEnum(b, "System.DayOfWeek, System.Runtime");
        out.append("getEnum: ").append(day.getTypeName().split(",")[0]).append(' ').append(String.join("|", day.getNames())).append('\n');
        JCObject.set(b, c, false, false, "Day", new JCEnum(day.getTypeName(), "Friday", day.getNames()));
        out.append("Day = ").append(JCObject.get(b, c, false, false, "Day")).append('\n');
        JCRefOut doubled = new JCRefOut(0, false);
        Object done = JCObject.invoke(b, c, false, "TryDouble", new Object[] { 21, doubled });
        out.append("TryDouble(21, out) = ").append(done).append(", out ").append(doubled.getObject()).append('\n');
        JCRefOut empty = new JCRefOut(null, false);
        JCObject.invoke(b, c, false, "TryDouble", new Object[] { 5, empty });
        out.append("TryDouble(5, out) from an empty JCRefOut: out ").append(empty.getObject()).append('\n');
        JCRefOut values = new JCRefOut(new int[] { 1, 2, 3 }, true);
        JCObject.invoke(b, c, false, "Reverse", new Object[] { values });
        out.append("Reverse(ref int[]) = ").append(Arrays.toString((int[]) values.getObject())).append('\n');
        JCObject other = (JCObject) JCOBridge.newObject(b, "C2JExample.Counter, C2JExample", new Object[] { "other" });
        JCObject.invoke(b, c, false, "Rename", new Object[] { new JCRefOut(other, true) });
        out.append("Rename(ref Counter) = ").append(other).append('\n');
        out.append("Items:");
        for (Object item : (JCObject) JCObject.get(b, c, false, false, "Items")) {
            out.append(' ').append(item);
        }
        out.append('\n');
        out.append("Shouted:");
        for (Object item : (JCObject) JCObject.get(b, c, false, false, "Shouted")) {
            out.append(' ').append(item);
        }
        out.append('\n');
        JCObject.invoke(b, c, false, "ForEach", new Object[] { new JCVoidDelegate("System.Action`1[System.String]") {
            public void DelegateInvoked(Object... args) {
                out.append("JCVoidDelegate got ").append(args[0]).append('\n');
            }
        } });
        Object answer = JCObject.invoke(b, c, false, "Ask", new Object[] { "question" });
        out.append("Ask(question) = ").append(answer).append('\n');
        out.append("Apply(JCDelegate, 20) = ").append(JCObject.invoke(b, c, false, "Apply", new Object[] { new JCDelegate("System.Func`2[System.Object,System.Object]") {
            public Object DelegateInvoked(Object... args) {
                return (Integer) args[0] + 1;
            }
        }, 20 })).append('\n');
        JCOBridge.addPath(b, pluginDir);
        JCAssembly assembly = JCOBridge.addReference(b, pluginAssembly);
        out.append("addReference(").append(pluginAssembly).append(") = JCAssembly ").append(assembly.getReference()).append('\n');
        out.append("getType(").append(pluginType).append(") = ").append(JCOBridge.getType(b, pluginType)).append('\n');
        return out.toString();
    }

    /** Hosts the .NET control typeName in a Java JCControl; gives the JCNativeException of a failed start, a line. */
    public static String control(String typeName) {
        try {
            return new JCControl(JCOBridge.getBridgeReference(), typeName).toString();
        } catch (JCNativeException e) {
            return e.getMessage().replace('\n', '|');
        }
    }

    /** Throws a JCNativeException of its own, as Java code may */
    public static void fail(String message) {
        throw new JCNativeException(message);
    }

    /** Calls .NET members that throw; each JCNativeException is caught here and described. */
    public static String exceptions() {
        long b = JCOBridge.getBridgeReference();
        StringBuilder out = new StringBuilder();
        JCObject counter = (JCObject) JCOBridge.newObject(b, "C2JExample.Counter, C2JExample", new Object[] { "java" });
        for (String method : new String[] { "Fail", "NoSuchMethod" }) {
            try {
                JCObject.invoke(b, counter.getReference(), false, method, new Object[] { "from Java" });
            } catch (JCNativeException e) {
                out.append(method).append(": ").append(e.getClass().getSimpleName()).append(": ").append(e.getMessage().replace('\n', '|')).append('\n');
            }
        }
        try {
            JCOBridge.newObject(b, "No.Such.Type", new Object[0]);
        } catch (JCNativeException e) {
            out.append("newObject: ").append(e.getMessage().split("\n")[0]).append('\n');
        }
        try {
            JCOBridge.addReference(b, "xunit.assert");
        } catch (JCNativeException e) {
            out.append("addReference without addPath: ").append(e.getMessage().split("\n")[0]).append('\n');
        }
        // IJCEventEmit and JCDelegate give Java's return value to .NET: a .NET delegate type without one is refused
        try {
            JCObject.registerEventListener(b, counter.getReference(), "Changed", new IJCEventEmit() {
                public Object EventRaised(Object... args) {
                    return null;
                }
            });
        } catch (JCNativeException e) {
            out.append("IJCEventEmit on Changed: ").append(e.getMessage().replace('\n', '|')).append('\n');
        }
        try {
            JCObject.invoke(b, counter.getReference(), false, "ForEach", new Object[] { new JCDelegate("System.Action`1[System.String]") {
                public Object DelegateInvoked(Object... args) {
                    return null;
                }
            } });
        } catch (JCNativeException e) {
            out.append("JCDelegate as Action<string>: ").append(e.getMessage().replace('\n', '|')).append('\n');
        }
        return out.toString();
    }
}
