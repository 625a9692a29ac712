/* Start of .NET in a Java process (a Java program hosts the bridge): the first
   JCOBridge.initializeNative, while no callback is registered, finds hostfxr through nethost,
   initializes the runtime from C2JBridge.runtimeconfig.json beside this library, loads
   C2JBridge.dll into the default load context and calls its CreateWrapperHandler entry
   (JCOBridge.CreateWrapper): licence check, global wrapper on this JVM, callbacks registered. */
#define _GNU_SOURCE
#include <jni.h>
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <nethost.h>
#include <hostfxr.h>
#include <coreclr_delegates.h>

typedef int (*create_wrapper_fn)(void *jvmModule, const char *licencePath);

static int failed(JNIEnv *env, const char *step, int rc)
{
    char message[PATH_MAX + 128];
    snprintf(message, sizeof message, "JCOBridge: .NET not started, %s failed (0x%x)", step, (unsigned)rc);
    jclass c = (*env)->FindClass(env, "java/lang/IllegalStateException");
    if (c) (*env)->ThrowNew(env, c, message);
    return rc ? rc : -1;
}

/* Returns 0 once the callbacks are registered, else an error code with a Java exception pending. */
int J2CBridge_startDotnet(JNIEnv *env, jstring licencePath)
{
    char fxr[PATH_MAX], config[PATH_MAX], assembly[PATH_MAX];
    size_t size = sizeof fxr;
    Dl_info self, jvm;
    hostfxr_handle context = NULL;
    load_assembly_fn load_assembly = NULL;
    get_function_pointer_fn get_function_pointer = NULL;
    create_wrapper_fn create_wrapper = NULL;
    void *hostfxr, *jvmModule;
    int rc;

    /* This library's folder holds C2JBridge.dll; the JVM library is the one of the JNI functions. */
    if (!dladdr((void *)J2CBridge_startDotnet, &self) || !dladdr((void *)(*env)->GetVersion, &jvm)
        || !(jvmModule = dlopen(jvm.dli_fname, RTLD_NOW | RTLD_NOLOAD)))
        return failed(env, "dladdr", 0);
    const char *slash = strrchr(self.dli_fname, '/');
    int dir_length = slash ? (int)(slash - self.dli_fname + 1) : 0;
    snprintf(config, sizeof config, "%.*sC2JBridge.runtimeconfig.json", dir_length, self.dli_fname);
    snprintf(assembly, sizeof assembly, "%.*sC2JBridge.dll", dir_length, self.dli_fname);

    /* The JVM's SIGSEGV handler would turn a NullReferenceException into an abort. */
    setenv("DOTNET_EnableAlternateStackCheck", "1", 0);
    if ((rc = get_hostfxr_path(fxr, &size, NULL)) != 0) return failed(env, "get_hostfxr_path", rc);
    if (!(hostfxr = dlopen(fxr, RTLD_NOW | RTLD_LOCAL))) return failed(env, fxr, 0);
    hostfxr_initialize_for_runtime_config_fn initialize = (hostfxr_initialize_for_runtime_config_fn)dlsym(hostfxr, "hostfxr_initialize_for_runtime_config");
    hostfxr_get_runtime_delegate_fn get_delegate = (hostfxr_get_runtime_delegate_fn)dlsym(hostfxr, "hostfxr_get_runtime_delegate");
    hostfxr_close_fn close_context = (hostfxr_close_fn)dlsym(hostfxr, "hostfxr_close");
    if (!initialize || !get_delegate || !close_context) return failed(env, "dlsym hostfxr", 0);
    if ((rc = initialize(config, NULL, &context)) < 0 || !context) return failed(env, config, rc);
    rc = get_delegate(context, hdt_load_assembly, (void **)&load_assembly);
    if (rc >= 0) rc = get_delegate(context, hdt_get_function_pointer, (void **)&get_function_pointer);
    close_context(context);
    if (rc < 0) return failed(env, "hostfxr_get_runtime_delegate", rc);
    if ((rc = load_assembly(assembly, NULL, NULL)) < 0) return failed(env, assembly, rc);
    if ((rc = get_function_pointer("SELRONIX.JCOBridge.C2JBridge.JCOBridge, C2JBridge", "CreateWrapper",
                                   "CreateWrapperHandler, C2JBridge", NULL, NULL, (void **)&create_wrapper)) < 0)
        return failed(env, "JCOBridge.CreateWrapper", rc);

    const char *path = licencePath ? (*env)->GetStringUTFChars(env, licencePath, NULL) : NULL;
    rc = create_wrapper(jvmModule, path);
    if (path) (*env)->ReleaseStringUTFChars(env, licencePath, path);
    return rc ? failed(env, "JCOBridge.CreateWrapper", rc) : 0;
}
