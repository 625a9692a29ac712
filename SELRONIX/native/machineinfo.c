/* Machine information for the licence code (LicenseManager_GetSingleInformation) and the JVM
   "vfprintf" hook that --JNIOutputFile: sends to a file (J2CBridge_openFilename & co.). */
#include <jni.h>
#include <dirent.h>
#include <errno.h>
#include <limits.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#if defined(__x86_64__) || defined(__i386__)
#include <cpuid.h>
#endif

#define VALUE_SIZE 256

/* Indexed by the C# InfoToRequest ids: 1 SerialNumber, 2 DiskSignature, 3 ProcessorId, 5 HostName.
   Filled once and never freed, since the caller keeps the returned pointers. */
static char values[6][VALUE_SIZE];
static pthread_once_t values_once = PTHREAD_ONCE_INIT;

/* Copies into out the content of a file that every user may read (so root and other users get
   the same value), less the first skip bytes and surrounding blanks; returns its length. */
static size_t read_value(const char *path, size_t skip, char *out)
{
    char buf[VALUE_SIZE];
    struct stat st;
    size_t start = skip, end;
    FILE *f;

    out[0] = '\0';
    if (stat(path, &st) != 0 || !(st.st_mode & S_IROTH) || !(f = fopen(path, "rb"))) return 0;
    end = fread(buf, 1, sizeof buf - 1, f);
    fclose(f);
    while (end > start && (unsigned char)buf[end - 1] <= ' ') end--;
    while (start < end && (unsigned char)buf[start] <= ' ') start++;
    if (start >= end) return 0;
    memcpy(out, buf + start, end - start);
    out[end - start] = '\0';
    return end - start;
}

/* Base board serial where any user may read it (DMI files are usually root-only), else the
   systemd/dbus machine id. */
static void serial_number(char *out)
{
    static const char *const paths[] = { "/sys/class/dmi/id/board_serial", "/sys/class/dmi/id/product_uuid",
                                         "/etc/machine-id", "/var/lib/dbus/machine-id" };
    for (size_t i = 0; i < sizeof paths / sizeof *paths; i++)
        if (read_value(paths[i], 0, out)) return;
}

/* Block device (major:minor) holding "/": st_dev, or the /dev source named in mountinfo when
   st_dev is anonymous (btrfs). Returns 0 when there is none. */
static int root_device(char *sysfs_path)
{
    char line[1024], path[PATH_MAX];
    struct stat st;
    FILE *f;
    int found = 0;

    if (stat("/", &st) == 0) {
        snprintf(path, sizeof path, "/sys/dev/block/%u:%u", major(st.st_dev), minor(st.st_dev));
        if (realpath(path, sysfs_path)) return 1;
    }
    if (!(f = fopen("/proc/self/mountinfo", "r"))) return 0;
    while (fgets(line, sizeof line, f)) {
        char mnt[PATH_MAX], src[PATH_MAX], *sep = strstr(line, " - ");
        if (!sep || sscanf(line, "%*s %*s %*s %*s %s", mnt) != 1 || strcmp(mnt, "/") != 0) continue;
        if (sscanf(sep + 3, "%*s %s", src) == 1 && stat(src, &st) == 0 && S_ISBLK(st.st_mode)) {
            snprintf(path, sizeof path, "/sys/dev/block/%u:%u", major(st.st_rdev), minor(st.st_rdev));
            found = realpath(path, sysfs_path) != NULL; /* the last "/" mount wins */
        }
    }
    fclose(f);
    return found;
}

static int not_dot(const struct dirent *d)
{
    return d->d_name[0] != '.';
}

/* Serial of the disk holding "/": a partition is replaced by its disk, a device-mapper/md device
   by its first underlying device. "" when the disk reports none. */
static void disk_signature(char *out)
{
    static const char *const names[] = { "serial", "device/serial", "device/vpd_pg80", "device/wwid" };
    char dev[PATH_MAX], path[PATH_MAX + 512]; /* room for dev + "/slaves/" + a file name */

    if (!root_device(dev)) return;
    for (int depth = 0; depth < 4; depth++) {
        struct dirent **slaves;
        int n;

        snprintf(path, sizeof path, "%s/partition", dev);
        if (access(path, F_OK) == 0) *strrchr(dev, '/') = '\0';
        for (size_t i = 0; i < sizeof names / sizeof *names; i++) {
            snprintf(path, sizeof path, "%s/%s", dev, names[i]);
            if (read_value(path, i == 2 ? 4 : 0, out)) return; /* VPD page 0x80 has a 4-byte header */
        }
        snprintf(path, sizeof path, "%s/slaves", dev);
        if ((n = scandir(path, &slaves, not_dot, alphasort)) < 0) return;
        if (n > 0) snprintf(path, sizeof path, "%s/slaves/%s", dev, slaves[0]->d_name);
        for (int i = 0; i < n; i++) free(slaves[i]);
        free(slaves);
        if (n == 0 || !realpath(path, dev)) return;
    }
}

/* x86: CPUID leaf 1 as EDX then EAX, like Win32_Processor.ProcessorId.
   Arm64: MIDR_EL1, from sysfs or composed from /proc/cpuinfo in the same "0x%016x" form. */
static void processor_id(char *out)
{
#if defined(__x86_64__) || defined(__i386__)
    unsigned int eax, ebx, ecx, edx;
    if (__get_cpuid(1, &eax, &ebx, &ecx, &edx)) snprintf(out, VALUE_SIZE, "%08X%08X", edx, eax);
#elif defined(__aarch64__)
    char line[256];
    unsigned long impl = 0, variant = 0, part = 0, rev = 0;
    FILE *f;

    if (read_value("/sys/devices/system/cpu/cpu0/regs/identification/midr_el1", 0, out)) return;
    if (!(f = fopen("/proc/cpuinfo", "r"))) return;
    while (fgets(line, sizeof line, f) && line[0] != '\n') { /* the first processor only */
        char *colon = strchr(line, ':');
        unsigned long v = colon ? strtoul(colon + 1, NULL, 0) : 0;
        if (!strncmp(line, "CPU implementer", 15)) impl = v;
        else if (!strncmp(line, "CPU variant", 11)) variant = v;
        else if (!strncmp(line, "CPU part", 8)) part = v;
        else if (!strncmp(line, "CPU revision", 12)) rev = v;
    }
    fclose(f);
    if (impl) snprintf(out, VALUE_SIZE, "0x%016lx", impl << 24 | variant << 20 | 0xfUL << 16 | part << 4 | rev);
#else
    (void)out;
#endif
}

static void read_values(void)
{
    serial_number(values[1]);
    disk_signature(values[2]);
    processor_id(values[3]);
    if (gethostname(values[5], VALUE_SIZE) != 0) values[5][0] = '\0';
    values[5][VALUE_SIZE - 1] = '\0';
}

/* platformId, procArch, data and length are not needed on this platform. */
JNIEXPORT const char *JNICALL LicenseManager_GetSingleInformation(int infoToRequest, int platformId, int procArch, void *data, int length)
{
    (void)platformId; (void)procArch; (void)data; (void)length;
    pthread_once(&values_once, read_values);
    switch (infoToRequest) {
    case 1: case 2: case 3: case 5: return values[infoToRequest];
    default: return NULL; /* IpAddress (computed in C#), CheckSignature and unknown ids */
    }
}

/* The JVM's "vfprintf" hook writes to the file opened here, else to the FILE* it was given. */
static FILE *output_file;
static pthread_mutex_t output_lock = PTHREAD_MUTEX_INITIALIZER;

JNIEXPORT int JNICALL J2CBridge_openFilename(const char *fileName)
{
    FILE *f = fileName ? fopen(fileName, "a") : NULL;
    if (!f) return fileName ? errno : EINVAL;
    pthread_mutex_lock(&output_lock);
    if (output_file) fclose(output_file);
    output_file = f;
    pthread_mutex_unlock(&output_lock);
    return 0;
}

JNIEXPORT int JNICALL J2CBridge_closeFilename(void)
{
    int rc = 0;
    pthread_mutex_lock(&output_lock);
    if (output_file && fclose(output_file) != 0) rc = errno;
    output_file = NULL;
    pthread_mutex_unlock(&output_lock);
    return rc;
}

JNIEXPORT jint JNICALL J2CBridge_vfprintf(FILE *fp, const char *format, va_list args)
{
    int rc;
    pthread_mutex_lock(&output_lock);
    if (output_file) {
        rc = vfprintf(output_file, format, args);
        fflush(output_file);
    } else {
        rc = vfprintf(fp, format, args);
    }
    pthread_mutex_unlock(&output_lock);
    return rc;
}
