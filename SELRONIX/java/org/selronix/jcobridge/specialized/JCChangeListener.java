package org.selronix.jcobridge.specialized;

import javax.swing.event.ChangeEvent;
import javax.swing.event.ChangeListener;
import org.selronix.jcobridge.JCListener;

/** Java side of CLRChangeListener. */
public class JCChangeListener extends JCListener implements ChangeListener {
    public JCChangeListener(String key) {
        super(key);
    }

    @Override
    public void stateChanged(ChangeEvent e) {
        raiseEvent("stateChanged", e);
    }
}
