package org.selronix.jcobridge.specialized;

import java.awt.event.ActionEvent;
import java.awt.event.ActionListener;
import org.selronix.jcobridge.JCListener;

/** Java side of CLRActionListener. */
public class JCActionListener extends JCListener implements ActionListener {
    public JCActionListener(String key) {
        super(key);
    }

    @Override
    public void actionPerformed(ActionEvent e) {
        raiseEvent("actionPerformed", e);
    }
}
