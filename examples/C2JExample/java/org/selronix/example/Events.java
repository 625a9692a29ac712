package org.selronix.example;

import java.awt.AWTEvent;
import java.awt.EventQueue;
import java.awt.Toolkit;
import java.awt.event.ActionEvent;
import java.awt.event.ActionListener;
import java.awt.event.AWTEventListener;
import java.awt.event.MouseEvent;
import java.beans.PropertyChangeListener;
import java.beans.PropertyChangeSupport;
import javax.swing.DefaultBoundedRangeModel;
import javax.swing.JButton;
import javax.swing.event.ChangeListener;

/** Java code of the example that raises Java events at listeners; C2JExample hands it the Java side of its .NET listeners. */
public class Events {
    /** Fires an ActionEvent of a button at listener. */
    public static void fireAction(ActionListener listener, String command, int modifiers) {
        listener.actionPerformed(new ActionEvent(new JButton("OK"), ActionEvent.ACTION_PERFORMED, command, modifiers));
    }

    /** Sets the value of a Swing range model that listener listens to. */
    public static void changeModel(ChangeListener listener, int value) {
        DefaultBoundedRangeModel model = new DefaultBoundedRangeModel();
        model.addChangeListener(listener);
        model.setValue(value);
    }

    /** Fires a bound property change of a bean at listener. */
    public static void changeProperty(PropertyChangeListener listener, String name, Object oldValue, Object newValue) {
        PropertyChangeSupport support = new PropertyChangeSupport("bean");
        support.addPropertyChangeListener(listener);
        support.firePropertyChange(name, oldValue, newValue);
    }

    /** Dispatches a mouse click on a button on the AWT event thread, while listener is added to the toolkit for mouse events and again after it is removed. */
    public static void dispatchClick(AWTEventListener listener, int x, int y) throws Exception {
        JButton button = new JButton("OK");
        Toolkit.getDefaultToolkit().addAWTEventListener(listener, AWTEvent.MOUSE_EVENT_MASK);
        EventQueue.invokeAndWait(() -> button.dispatchEvent(new MouseEvent(button, MouseEvent.MOUSE_CLICKED, 0, 0, x, y, 1, false)));
        Toolkit.getDefaultToolkit().removeAWTEventListener(listener);
        EventQueue.invokeAndWait(() -> button.dispatchEvent(new MouseEvent(button, MouseEvent.MOUSE_CLICKED, 0, 0, x + 1, y + 1, 1, false)));
    }
}
