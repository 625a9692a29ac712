package org.selronix.jcobridge;

/** Receives the log of a bridge; see JCOBridge.registerEventLog. */
public interface IJCLogger {
    void EventLog(String message);

    void FusionLog(String message);
}
