package org.selronix.jcobridge;

/** Receives a .NET event with no return value through JCObject.registerEventListener. */
public interface IJCVoidEventEmit {
    void EventRaised(Object... args);
}
