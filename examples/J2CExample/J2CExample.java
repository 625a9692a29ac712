import org.selronix.jcobridge.JCOBridge;
import org.selronix.jcobridge.JCObject;

/** README's Java-hosted example: a Java program starts the bridge, which starts .NET in this process, and uses .NET objects.
    Run with the single-file source launcher: java -cp <folder of C2JBridge.dll>/JCOBridge.jar J2CExample.java [licence folder] */
public class J2CExample {
    public static void main(String[] args) throws Exception {
        JCOBridge.Initialize(args.length > 0 ? args[0] : "");
        long bridge = JCOBridge.getBridgeReference();

        JCObject builder = (JCObject) JCOBridge.newObject(bridge, "System.Text.StringBuilder", new Object[] { "Hello" });
        JCObject.invoke(bridge, builder.getReference(), false, "Append", new Object[] { " from .NET " });
        JCObject.invoke(bridge, builder.getReference(), false, "Append", new Object[] { 42 });
        System.out.println("StringBuilder = " + builder + ", Length = " + JCObject.get(bridge, builder.getReference(), false, false, "Length"));

        JCObject list = (JCObject) JCOBridge.newObject(bridge, "System.Collections.Generic.List`1[[System.String]]", new Object[0]);
        for (String item : new String[] { "one", "two", "three" }) {
            JCObject.invoke(bridge, list.getReference(), false, "Add", new Object[] { item });
        }
        System.out.println("List<string> Count = " + JCObject.get(bridge, list.getReference(), false, false, "Count")
            + ", [1] = " + JCObject.invoke(bridge, list.getReference(), false, "get_Item", new Object[] { 1 })
            + ", Contains(\"three\") = " + JCObject.invoke(bridge, list.getReference(), false, "Contains", new Object[] { "three" }));
    }
}
