package org.selronix.jcobridge;

/** Holds an argument passed by reference (ref) or as out to a .NET method. */
public class JCRefOut {
    private Object object;
    private final boolean ref;

    public JCRefOut(Object object, boolean ref) {
        this.object = object;
        this.ref = ref;
    }

    public Object getObject() {
        return object;
    }

    public void setObject(Object object) {
        this.object = object;
    }

    public boolean isRef() {
        return ref;
    }
}
