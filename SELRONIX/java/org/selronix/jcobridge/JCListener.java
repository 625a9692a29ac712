package org.selronix.jcobridge;

/** Java side of a .NET listener (CLRListener) registered under a key. */
public class JCListener {
    private static final Object[] NO_DATA = new Object[0];

    private final String key;
    private Object eventData;
    private Object[] extraData = NO_DATA;
    private Object returnData;

    public JCListener(String key) {
        this.key = key;
    }

    public String getKey() {
        return key;
    }

    /** Stores the event and hands it to the .NET listener, which reads it back during the call. */
    protected void raiseEvent(String eventName, Object eventData, Object... extraData) {
        this.eventData = eventData;
        this.extraData = extraData;
        this.returnData = null;
        raiseEventNative(key, eventName);
    }

    public Object getEventData() {
        return eventData;
    }

    public boolean hasExtraData() {
        return extraData.length > 0;
    }

    public int extraDataLength() {
        return extraData.length;
    }

    public Object[] extraData() {
        return extraData;
    }

    public void setReturnData(Object returnData) {
        this.returnData = returnData;
    }

    public Object getReturnData() {
        return returnData;
    }

    /** Called by .NET when the listener is released; releaseNative(key) starts that from Java. */
    public void release() {
        eventData = null;
        extraData = NO_DATA;
        returnData = null;
    }

    public static native void raiseEventNative(String key, String eventName);

    public static native void releaseNative(String key);
}
