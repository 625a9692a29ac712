package org.selronix.jcobridge;

/** Receives a .NET event through JCObject.registerEventListener. */
public interface IJCEventEmit {
    Object EventRaised(Object... args);
}
