package wrappers;

import java.util.function.Function;

/** A class implementing java.util.function.Function */
public class Upper implements Function<String, String> {
    public String apply(String text) { return text.toUpperCase(); }
}
