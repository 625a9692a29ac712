package org.selronix.jcobridge.specialized;

import java.awt.AWTEvent;
import java.awt.event.AWTEventListener;
import org.selronix.jcobridge.JCListener;

/** Java side of CLRAWTEventListener. */
public class JCAWTEventListener extends JCListener implements AWTEventListener {
    public JCAWTEventListener(String key) {
        super(key);
    }

    @Override
    public void eventDispatched(AWTEvent event) {
        raiseEvent("eventDispatched", event);
    }
}
