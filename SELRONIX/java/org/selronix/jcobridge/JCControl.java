package org.selronix.jcobridge;

import java.awt.Canvas;
import java.awt.Graphics;
import java.awt.Point;
import java.awt.Window;
import javax.swing.SwingUtilities;

/** An AWT component that shows a .NET control (Windows only). */
public class JCControl extends Canvas {
    private final long bridgeRef;
    private final long windowRef;

    /** @param typeName assembly-qualified name of the .NET control type */
    public JCControl(long bridgeRef, String typeName) {
        this.bridgeRef = bridgeRef;
        this.windowRef = allocateRemote(bridgeRef, typeName);
    }

    public long getBridgeReference() {
        return bridgeRef;
    }

    public long getReference() {
        return windowRef;
    }

    /** Places the .NET window over this component, in the coordinates of its top-level window. */
    @Override
    public void paint(Graphics g) {
        Window top = SwingUtilities.getWindowAncestor(this);
        Point p = top == null ? new Point() : SwingUtilities.convertPoint(this, 0, 0, top);
        executePaint(bridgeRef, windowRef, isShowing(), top, p.x, p.y, getWidth(), getHeight());
    }

    public static native long allocateRemote(long bridgeRef, String typeName);

    public static native void release(long bridgeRef, long windowRef);

    public static native Object invoke(long bridgeRef, long objectRef, String methodName, Object[] args);

    public static native Object get(long bridgeRef, long objectRef, String name);

    public static native Object set(long bridgeRef, long objectRef, String name, Object value);

    public static native void executePaint(long bridgeRef, long windowRef, boolean isShowing, Object toplevelAncestor, double x, double y, int width, int height);

    public static native Object getReferenceObject(long bridgeRef, long windowRef);

    public static native boolean getIsWPF(long bridgeRef, long windowRef);

    public static native Object dispatcherinvokeobject(long bridgeRef, long objectRef, String methodName, Object[] args);

    public static native Object dispatchergetobject(long bridgeRef, long objectRef, String name);

    public static native Object dispatchersetobject(long bridgeRef, long objectRef, String name, Object value);

    public static native Object dispatcherinvoketype(long bridgeRef, long typeRef, String methodName, Object[] args);

    public static native Object dispatchergettype(long bridgeRef, long typeRef, String name);

    public static native Object dispatchersettype(long bridgeRef, long typeRef, String name, Object value);
}
