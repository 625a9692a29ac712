package org.selronix.jcobridge;

import java.net.URISyntaxException;
import java.nio.file.Path;
import java.nio.file.Paths;

/** Entry point of the bridge: loads the native library and reaches the .NET side. */
public final class JCOBridge {
    private static boolean loaded;
    private static long bridgeRef;

    private JCOBridge() {
    }

    /** Called by a Java program: starts the bridge, and .NET in this process when it does not run yet (native side). */
    public static void Initialize(String licencePath) throws URISyntaxException {
        InitializeFromRemote(licencePath);
    }

    /** Called by .NET after it has started the JVM; initializes the Java side once. */
    public static synchronized void InitializeFromRemote(String licencePath) throws URISyntaxException {
        if (bridgeRef != 0) {
            return;
        }
        if (!loaded) {
            System.load(nativeLibraryPath());
            loaded = true;
        }
        initializeNative(licencePath);
        bridgeRef = createNew(null);
    }

    /** The bridge reference created by the initialization, 0 before it. */
    public static synchronized long getBridgeReference() {
        return bridgeRef;
    }

    private static String nativeLibraryPath() throws URISyntaxException {
        String path = System.getProperty("org.selronix.jcobridge.nativeLibrary");
        if (path != null) {
            return path;
        }
        String os = System.getProperty("os.name").toLowerCase();
        String extension = os.startsWith("windows") ? ".dll" : os.startsWith("mac") ? ".dylib" : ".so";
        String arch = switch (System.getProperty("os.arch")) {
            case "amd64", "x86_64" -> "x64";
            case "aarch64" -> "Arm64";
            case "x86", "i386" -> "x86";
            case "arm" -> "Arm";
            default -> throw new UnsupportedOperationException("Unsupported architecture " + System.getProperty("os.arch"));
        };
        Path jar = Paths.get(JCOBridge.class.getProtectionDomain().getCodeSource().getLocation().toURI());
        return jar.resolveSibling("J2CBridge_" + arch + extension).toString();
    }

    public static native void initializeNative(String licencePath);

    public static native long createNew(String path);

    public static native void registerJVMGlobal(String key, Object value);

    public static native void unregisterJVMGlobal(String key);

    public static native Object getJVMGlobal(String key);

    public static native Object getCLRGlobal(String key);

    public static native void release(long bridgeRef);

    public static native void registerEventLog(long bridgeRef, Object logger);

    public static native void addPath(long bridgeRef, String path);

    public static native JCAssembly addReference(long bridgeRef, String assemblyName);

    public static native JCType getType(long bridgeRef, String typeName);

    public static native JCEnum getEnum(long bridgeRef, String typeName);

    public static native Object newObject(long bridgeRef, String typeName, Object[] args);

    public static native Object newObject(long bridgeRef, Object type, Object[] args);

    public static native void releaseObject(long bridgeRef, long objectRef);
}
