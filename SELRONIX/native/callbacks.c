/* JNI natives of org.selronix.jcobridge forwarded to the managed callbacks that the C#
   J2CBridgeWrapper classes register through the *_initCallback exports (order and types follow
   their DllImport parameter lists). A native called before registration throws
   java.lang.IllegalStateException. C# bool is a 4-byte BOOL: jboolean is passed as int32_t. */
#include <jni.h>
#include <stdatomic.h>
#include <stdint.h>
#ifdef _WIN32
#include <jawt_md.h>
#endif

static void not_registered(JNIEnv *env)
{
    jclass c = (*env)->FindClass(env, "java/lang/IllegalStateException");
    if (c) (*env)->ThrowNew(env, c, "JCOBridge callbacks not registered");
}

#define Z(x) ((int32_t)((x) != JNI_FALSE))
#define CB_TYPES(...) (JNIEnv *, jobject, __VA_ARGS__)
#define JNI_PARAMS(...) (JNIEnv *env, jobject self, __VA_ARGS__)
#define CB_ARGS(...) (env, self, __VA_ARGS__)

/* Shapes after (env, self): JNI parameters, callback parameter types, callback arguments.
   j jlong, s jstring, o jobject, a jobjectArray, z boolean, d jdouble, i jint. */
#define S_s      (jstring s), (jstring), (s)
#define S_ss     (jstring s, jstring t), (jstring, jstring), (s, t)
#define S_so     (jstring s, jobject o), (jstring, jobject), (s, o)
#define S_j      (jlong b), (jlong), (b)
#define S_jo     (jlong b, jobject o), (jlong, jobject), (b, o)
#define S_js     (jlong b, jstring s), (jlong, jstring), (b, s)
#define S_jsa    (jlong b, jstring s, jobjectArray a), (jlong, jstring, jobjectArray), (b, s, a)
#define S_joa    (jlong b, jobject o, jobjectArray a), (jlong, jobject, jobjectArray), (b, o, a)
#define S_jj     (jlong b, jlong r), (jlong, jlong), (b, r)
#define S_jjj    (jlong b, jlong r, jlong i), (jlong, jlong, jlong), (b, r, i)
#define S_jjo    (jlong b, jlong r, jobject o), (jlong, jlong, jobject), (b, r, o)
#define S_jja    (jlong b, jlong r, jobjectArray a), (jlong, jlong, jobjectArray), (b, r, a)
#define S_jjs    (jlong b, jlong r, jstring s), (jlong, jlong, jstring), (b, r, s)
#define S_jjso   (jlong b, jlong r, jstring s, jobject o), (jlong, jlong, jstring, jobject), (b, r, s, o)
#define S_jjsa   (jlong b, jlong r, jstring s, jobjectArray a), (jlong, jlong, jstring, jobjectArray), (b, r, s, a)
#define S_jjzsa  (jlong b, jlong r, jboolean z, jstring s, jobjectArray a), \
                 (jlong, jlong, int32_t, jstring, jobjectArray), (b, r, Z(z), s, a)
#define S_jjzzs  (jlong b, jlong r, jboolean q, jboolean t, jstring s), \
                 (jlong, jlong, int32_t, int32_t, jstring), (b, r, Z(q), Z(t), s)
#define S_jjzzso (jlong b, jlong r, jboolean q, jboolean t, jstring s, jobject o), \
                 (jlong, jlong, int32_t, int32_t, jstring, jobject), (b, r, Z(q), Z(t), s, o)
#define S_paint  (jlong b, jlong r, jboolean z, jobject o, jdouble x, jdouble y, jint w, jint h), \
                 (jlong, jlong, int32_t, jobject, jdouble, jdouble, jint, jint), (b, r, Z(z), o, x, y, w, h)

/* One callback slot <C>_<M>_t g_<C>_<M> and its forwarder Java_org_selronix_jcobridge_<C>_<M>.
   RET is "return" (value), empty (void), or "return JNI_FALSE !=" (BOOL to jboolean). */
#define DEF(C, M, JR, CR, ZERO, RET, P, T, A) /* the shape S of FWD* expands into P, T, A */ \
    typedef CR(*C##_##M##_t) CB_TYPES T;                                              \
    static _Atomic(C##_##M##_t) g_##C##_##M;                                          \
    JNIEXPORT JR JNICALL Java_org_selronix_jcobridge_##C##_##M JNI_PARAMS P           \
    {                                                                                 \
        C##_##M##_t cb = atomic_load_explicit(&g_##C##_##M, memory_order_acquire);    \
        if (!cb) { not_registered(env); return ZERO; }                                \
        RET cb CB_ARGS A;                                                             \
    }
#define FWD(C, M, R, S) DEF(C, M, R, R, 0, return, S)
#define FWDV(C, M, S) DEF(C, M, void, void, , , S)
#define FWDZ(C, M, S) DEF(C, M, jboolean, int32_t, JNI_FALSE, return JNI_FALSE !=, S)

#define T(C, M) C##_##M##_t
#define SET(C, M, p) atomic_store_explicit(&g_##C##_##M, p, memory_order_release)

/* JCOBridge (15). initializeNative: while nothing is registered, a Java program hosts the bridge and
   J2CBridge_startDotnet (hosting.c) starts .NET, which registers the callbacks. */
int J2CBridge_startDotnet(JNIEnv *env, jstring licencePath);
typedef void (*JCOBridge_initializeNative_t) CB_TYPES(jstring);
static _Atomic(JCOBridge_initializeNative_t) g_JCOBridge_initializeNative;
JNIEXPORT void JNICALL Java_org_selronix_jcobridge_JCOBridge_initializeNative(JNIEnv *env, jobject self, jstring s)
{
    JCOBridge_initializeNative_t cb = atomic_load_explicit(&g_JCOBridge_initializeNative, memory_order_acquire);
    if (!cb) {
        if (J2CBridge_startDotnet(env, s) != 0) return; /* its exception is pending */
        cb = atomic_load_explicit(&g_JCOBridge_initializeNative, memory_order_acquire);
        if (!cb) { not_registered(env); return; }
    }
    cb(env, self, s);
}
FWD(JCOBridge, createNew, jlong, S_s)
FWDV(JCOBridge, registerJVMGlobal, S_so)
FWDV(JCOBridge, unregisterJVMGlobal, S_s)
FWD(JCOBridge, getJVMGlobal, jobject, S_s)
FWD(JCOBridge, getCLRGlobal, jobject, S_s)
FWDV(JCOBridge, release, S_j)
FWDV(JCOBridge, registerEventLog, S_jo)
FWDV(JCOBridge, addPath, S_js)
FWD(JCOBridge, addReference, jobject, S_js)
FWD(JCOBridge, getType, jobject, S_js)
FWD(JCOBridge, getEnum, jobject, S_js)
FWD(JCOBridge, newObject__JLjava_lang_String_2_3Ljava_lang_Object_2, jobject, S_jsa)
FWD(JCOBridge, newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2, jobject, S_joa)
FWDV(JCOBridge, releaseObject, S_jj)

JNIEXPORT void JNICALL JCOBridge_initCallback(T(JCOBridge, initializeNative) p1, T(JCOBridge, createNew) p2,
    T(JCOBridge, registerJVMGlobal) p3, T(JCOBridge, unregisterJVMGlobal) p4, T(JCOBridge, getJVMGlobal) p5,
    T(JCOBridge, getCLRGlobal) p6, T(JCOBridge, release) p7, T(JCOBridge, registerEventLog) p8,
    T(JCOBridge, addPath) p9, T(JCOBridge, addReference) p10, T(JCOBridge, getType) p11, T(JCOBridge, getEnum) p12,
    T(JCOBridge, newObject__JLjava_lang_String_2_3Ljava_lang_Object_2) p13,
    T(JCOBridge, newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2) p14, T(JCOBridge, releaseObject) p15)
{
    SET(JCOBridge, initializeNative, p1); SET(JCOBridge, createNew, p2); SET(JCOBridge, registerJVMGlobal, p3);
    SET(JCOBridge, unregisterJVMGlobal, p4); SET(JCOBridge, getJVMGlobal, p5); SET(JCOBridge, getCLRGlobal, p6);
    SET(JCOBridge, release, p7); SET(JCOBridge, registerEventLog, p8); SET(JCOBridge, addPath, p9);
    SET(JCOBridge, addReference, p10); SET(JCOBridge, getType, p11); SET(JCOBridge, getEnum, p12);
    SET(JCOBridge, newObject__JLjava_lang_String_2_3Ljava_lang_Object_2, p13);
    SET(JCOBridge, newObject__JLjava_lang_Object_2_3Ljava_lang_Object_2, p14); SET(JCOBridge, releaseObject, p15);
}

/* JCObject (12) */
FWD(JCObject, cloneNative, jobject, S_jj)
FWDZ(JCObject, equalsNative, S_jjo)
FWD(JCObject, hashCodeNative, jint, S_jj)
FWD(JCObject, toStringNative, jstring, S_jj)
FWD(JCObject, invoke, jobject, S_jjzsa)
FWD(JCObject, get, jobject, S_jjzzs)
FWD(JCObject, set, jobject, S_jjzzso)
FWDV(JCObject, registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2, S_jjso)
FWDV(JCObject, registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2, S_jjso)
FWDV(JCObject, unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2, S_jjso)
FWDV(JCObject, unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2, S_jjso)
FWDV(JCObject, release, S_jj)

JNIEXPORT void JNICALL JCObject_initCallback(T(JCObject, cloneNative) p1, T(JCObject, equalsNative) p2,
    T(JCObject, hashCodeNative) p3, T(JCObject, toStringNative) p4, T(JCObject, invoke) p5, T(JCObject, get) p6,
    T(JCObject, set) p7,
    T(JCObject, registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2) p8,
    T(JCObject, registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2) p9,
    T(JCObject, unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2) p10,
    T(JCObject, unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2) p11,
    T(JCObject, release) p12)
{
    SET(JCObject, cloneNative, p1); SET(JCObject, equalsNative, p2); SET(JCObject, hashCodeNative, p3);
    SET(JCObject, toStringNative, p4); SET(JCObject, invoke, p5); SET(JCObject, get, p6); SET(JCObject, set, p7);
    SET(JCObject, registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2, p8);
    SET(JCObject, registerEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2, p9);
    SET(JCObject, unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCVoidEventEmit_2, p10);
    SET(JCObject, unregisterEventListener__JJLjava_lang_String_2Lorg_selronix_jcobridge_IJCEventEmit_2, p11);
    SET(JCObject, release, p12);
}

/* JCType (7) */
FWD(JCType, hashCodeNative, jint, S_jj)
FWD(JCType, toStringNative, jstring, S_jj)
FWD(JCType, newObject, jobject, S_jja)
FWD(JCType, invoke, jobject, S_jjzsa)
FWD(JCType, get, jobject, S_jjzzs)
FWD(JCType, set, jobject, S_jjzzso)
FWDV(JCType, release, S_jj)

JNIEXPORT void JNICALL JCType_initCallback(T(JCType, hashCodeNative) p1, T(JCType, toStringNative) p2,
    T(JCType, newObject) p3, T(JCType, invoke) p4, T(JCType, get) p5, T(JCType, set) p6, T(JCType, release) p7)
{
    SET(JCType, hashCodeNative, p1); SET(JCType, toStringNative, p2); SET(JCType, newObject, p3);
    SET(JCType, invoke, p4); SET(JCType, get, p5); SET(JCType, set, p6); SET(JCType, release, p7);
}

/* JCListener (2) */
FWDV(JCListener, raiseEventNative, S_ss)
FWDV(JCListener, releaseNative, S_s)

JNIEXPORT void JNICALL JCListener_initCallback(T(JCListener, raiseEventNative) p1, T(JCListener, releaseNative) p2)
{
    SET(JCListener, raiseEventNative, p1); SET(JCListener, releaseNative, p2);
}

/* JCControl and JCJControl (14 each, same shapes and order) */
#define CONTROL(C)                                                                                       \
    FWD(C, allocateRemote, jlong, S_js)                                                                  \
    FWDV(C, release, S_jj)                                                                               \
    FWD(C, invoke, jobject, S_jjsa)                                                                      \
    FWD(C, get, jobject, S_jjs)                                                                          \
    FWD(C, set, jobject, S_jjso)                                                                         \
    FWDV(C, executePaint, S_paint)                                                                       \
    FWD(C, getReferenceObject, jobject, S_jj)                                                            \
    FWDZ(C, getIsWPF, S_jj)                                                                              \
    FWD(C, dispatcherinvokeobject, jobject, S_jjsa)                                                      \
    FWD(C, dispatchergetobject, jobject, S_jjs)                                                          \
    FWD(C, dispatchersetobject, jobject, S_jjso)                                                         \
    FWD(C, dispatcherinvoketype, jobject, S_jjsa)                                                        \
    FWD(C, dispatchergettype, jobject, S_jjs)                                                            \
    FWD(C, dispatchersettype, jobject, S_jjso)                                                           \
    JNIEXPORT void JNICALL C##_initCallback(T(C, allocateRemote) p1, T(C, release) p2, T(C, invoke) p3,     \
        T(C, get) p4, T(C, set) p5, T(C, executePaint) p6, T(C, getReferenceObject) p7, T(C, getIsWPF) p8,  \
        T(C, dispatcherinvokeobject) p9, T(C, dispatchergetobject) p10, T(C, dispatchersetobject) p11,      \
        T(C, dispatcherinvoketype) p12, T(C, dispatchergettype) p13, T(C, dispatchersettype) p14)           \
    {                                                                                                    \
        SET(C, allocateRemote, p1); SET(C, release, p2); SET(C, invoke, p3); SET(C, get, p4);            \
        SET(C, set, p5); SET(C, executePaint, p6); SET(C, getReferenceObject, p7); SET(C, getIsWPF, p8); \
        SET(C, dispatcherinvokeobject, p9); SET(C, dispatchergetobject, p10);                            \
        SET(C, dispatchersetobject, p11); SET(C, dispatcherinvoketype, p12);                             \
        SET(C, dispatchergettype, p13); SET(C, dispatchersettype, p14);                                  \
    }
CONTROL(JCControl)
CONTROL(JCJControl)

/* JCObjectIterator (6) */
FWD(JCObjectIterator, hashCodeNative, jint, S_jjj)
FWD(JCObjectIterator, toStringNative, jstring, S_jjj)
FWD(JCObjectIterator, createIterator, jlong, S_jj)
FWDZ(JCObjectIterator, hasNextNative, S_jjj)
FWD(JCObjectIterator, nextNative, jobject, S_jjj)
FWDV(JCObjectIterator, release, S_jjj)

JNIEXPORT void JNICALL JCObjectIterator_initCallback(T(JCObjectIterator, hashCodeNative) p1,
    T(JCObjectIterator, toStringNative) p2, T(JCObjectIterator, createIterator) p3,
    T(JCObjectIterator, hasNextNative) p4, T(JCObjectIterator, nextNative) p5, T(JCObjectIterator, release) p6)
{
    SET(JCObjectIterator, hashCodeNative, p1); SET(JCObjectIterator, toStringNative, p2);
    SET(JCObjectIterator, createIterator, p3); SET(JCObjectIterator, hasNextNative, p4);
    SET(JCObjectIterator, nextNative, p5); SET(JCObjectIterator, release, p6);
}

/* Window handle of an AWT component: only Windows has one (JAWT); elsewhere, or while the
   component has no drawing surface yet, 0 means "skip this paint". */
JNIEXPORT jlong JNICALL Java_org_selronix_jcobridge_JCGraphicContainer_getHWNDNative(JNIEnv *env, jobject component)
{
    jlong hwnd = 0;
#ifdef _WIN32
    JAWT awt;
    awt.version = JAWT_VERSION_1_4;
    if (!JAWT_GetAWT(env, &awt)) return 0;
    JAWT_DrawingSurface *ds = awt.GetDrawingSurface(env, component);
    if (!ds) return 0;
    if ((ds->Lock(ds) & JAWT_LOCK_ERROR) == 0) {
        JAWT_DrawingSurfaceInfo *dsi = ds->GetDrawingSurfaceInfo(ds);
        if (dsi) {
            hwnd = (jlong)(intptr_t)((JAWT_Win32DrawingSurfaceInfo *)dsi->platformInfo)->hwnd;
            ds->FreeDrawingSurfaceInfo(dsi);
        }
        ds->Unlock(ds);
    }
    awt.FreeDrawingSurface(ds);
#else
    (void)env; (void)component;
#endif
    return hwnd;
}
