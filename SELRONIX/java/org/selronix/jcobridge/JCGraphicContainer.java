package org.selronix.jcobridge;

import java.awt.Component;
import java.awt.Frame;

/** A frame holding a Java component, whose window .NET places in a WPF or Windows Forms host (Windows only). */
public class JCGraphicContainer extends Frame {
    private final Component graphicObject;

    public JCGraphicContainer(Component graphicObject) {
        this.graphicObject = graphicObject;
        add(graphicObject);
    }

    public Component getGraphicObject() {
        return graphicObject;
    }

    /** Shows the frame so that it has a native window; .NET then makes it a child of hwndParent. */
    public void initialize(long hwndParent) {
        pack();
        setVisible(true);
    }

    public void initialize(int hwndParent) {
        initialize((long) hwndParent);
    }

    public long getNativeWindowHandle() {
        return getHWNDNative();
    }

    /** False: .NET removes the frame style and sets the parent window itself. */
    public boolean isRemoteManaged() {
        return false;
    }

    public void destroy() {
        dispose();
    }

    public boolean hasMeasureOverride() {
        return true;
    }

    public void startMeasureOverride(int width, int height) {
    }

    public double getMeasureOverrideWidth() {
        return graphicObject.getPreferredSize().getWidth();
    }

    public double getMeasureOverrideHeight() {
        return graphicObject.getPreferredSize().getHeight();
    }

    public void endMeasureOverride() {
    }

    public boolean hasWndProcHandler() {
        return false;
    }

    public boolean wndProcHandler(long hwnd, int msg, long wParam, long lParam, boolean handled) {
        return handled;
    }

    public boolean wndProcHandler(int hwnd, int msg, int wParam, int lParam, boolean handled) {
        return handled;
    }

    /** The window handle of this frame (JAWT), 0 when there is none. */
    public native long getHWNDNative();
}
