package org.selronix.jcobridge;

/** A value of a .NET enum: its assembly-qualified type name and member name. */
public class JCEnum {
    private final String typeName;
    private final String value;
    private final String[] names;

    public JCEnum(String typeName, String value, String[] names) {
        this.typeName = typeName;
        this.value = value;
        this.names = names;
    }

    public String getTypeName() {
        return typeName;
    }

    public String getValue() {
        return value;
    }

    public String[] getNames() {
        return names;
    }
}
