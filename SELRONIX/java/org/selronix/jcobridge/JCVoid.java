package org.selronix.jcobridge;

/** Marks a .NET void result. */
public final class JCVoid {
}
