package org.selronix.jcobridge.specialized;

import java.beans.PropertyChangeEvent;
import java.beans.PropertyChangeListener;
import org.selronix.jcobridge.JCListener;

/** Java side of CLRPropertyChangeListener. */
public class JCPropertyChangeListener extends JCListener implements PropertyChangeListener {
    public JCPropertyChangeListener(String key) {
        super(key);
    }

    @Override
    public void propertyChange(PropertyChangeEvent evt) {
        raiseEvent("propertyChange", evt);
    }
}
