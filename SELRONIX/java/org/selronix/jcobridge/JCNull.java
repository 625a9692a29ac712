package org.selronix.jcobridge;

/** Marks a .NET null. */
public final class JCNull {
}
