package wrappers;

import java.util.ArrayList;
import java.util.Iterator;
import java.util.List;
import java.util.function.Function;
import java.util.function.IntToDoubleFunction;

/** A named counter: instance and static members, the Iterable of its steps, functions it gives */
public class Counter implements Iterable<String> {
    public static int created;
    public int count;
    public final String name;
    final List<String> steps = new ArrayList<>();

    public Counter() { this("default"); }
    public Counter(String name) { this.name = name; created++; }

    public int add(int n) {
        if (n < 0) throw new IllegalArgumentException("negative step " + n);
        steps.add(name + "+" + n);
        return count += n;
    }
    public static String twice(String text) { return text + text; }
    public Iterator<String> iterator() { return steps.iterator(); }
    public Function<String, String> prefixer() { return text -> name + ":" + text; }
    public static IntToDoubleFunction half() { return i -> i / 2.0; }
}
