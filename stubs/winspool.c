/*
 * Stand-in for the Windows print spooler (winspool.drv) and SetupAPI (setupapi.dll), built as
 * libwinspool.drv.so and libsetupapi.so so that Mono's DllImport finds both on Linux. It exports
 * the A entry points that Win32 calls. Its state is plain files under <windir>/spool-standin:
 *   printers/<printer name>  its text is the printer's driver name;
 *   drivers/<driver name>    its text is the OEM INF file name the driver came from, or empty;
 *   services/spooler         "Running" or "Stopped": the spooler's calls fail while it is stopped.
 * Errors go out through errno, where Mono's SetLastError reads them.
 */
#include <dirent.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_UNKNOWN_PRINTER_DRIVER 1797
#define RPC_S_SERVER_UNAVAILABLE 1722
#define ERROR_INVALID_PRINTER_NAME 1801
#define ERROR_PRINTER_DRIVER_IN_USE 3001

typedef unsigned int DWORD;

typedef struct {
    DWORD cVersion;
    char *pName, *pEnvironment, *pDriverPath, *pDataFile, *pConfigFile;
} DRIVER_INFO_2A;

typedef struct {
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    DWORD Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2A;

typedef struct {
    char name[256];
    char text[256];
} entry;

static void state_path(char *path, size_t size, const char *folder, const char *name)
{
    snprintf(path, size, "%s/%s/%s", getenv("windir"), folder, name);
}

static int spooler_stopped(void)
{
    char path[4096], status[16] = "";
    FILE *file;

    state_path(path, sizeof path, "spool-standin/services", "spooler");
    if (NULL != (file = fopen(path, "r"))) {
        if (NULL == fgets(status, sizeof status, file))
            status[0] = '\0';
        fclose(file);
    }
    if (0 == strncmp(status, "Running", 7))
        return 0;
    errno = RPC_S_SERVER_UNAVAILABLE;
    return 1;
}

static int compare_entries(const void *a, const void *b)
{
    return strcmp(((const entry *)a)->name, ((const entry *)b)->name);
}

/* Each file of <windir>/spool-standin/<folder> as its name and its text, sorted by name. */
static int read_entries(const char *folder, entry **entries)
{
    char dir_path[4096], file_path[8192];
    int count = 0;
    struct dirent *item;
    DIR *dir;

    state_path(dir_path, sizeof dir_path, "spool-standin", folder);
    *entries = NULL;
    if (NULL == (dir = opendir(dir_path)))
        return 0;
    while (NULL != (item = readdir(dir))) {
        FILE *file;
        entry *current;
        if ('.' == item->d_name[0])
            continue;
        *entries = realloc(*entries, (count + 1) * sizeof(entry));
        current = &(*entries)[count++];
        snprintf(current->name, sizeof current->name, "%s", item->d_name);
        current->text[0] = '\0';
        snprintf(file_path, sizeof file_path, "%s/%s", dir_path, item->d_name);
        if (NULL != (file = fopen(file_path, "r"))) {
            if (NULL == fgets(current->text, sizeof current->text, file))
                current->text[0] = '\0';
            current->text[strcspn(current->text, "\r\n")] = '\0';
            fclose(file);
        }
    }
    closedir(dir);
    qsort(*entries, count, sizeof(entry), compare_entries);
    return count;
}

static char *put_string(char **tail, const char *text)
{
    char *start = *tail;
    strcpy(start, text);
    *tail += strlen(text) + 1;
    return start;
}

static const char *environment_name(void)
{
    return 8 == sizeof(void *) ? "Windows x64" : "Windows NT x86";
}

/* Both listings fail with ERROR_INSUFFICIENT_BUFFER, and the size needed, when the buffer is short. */
int EnumPrinterDriversA(const char *server, const char *environment, DWORD level,
                        unsigned char *buffer, DWORD size, DWORD *needed, DWORD *returned)
{
    DRIVER_INFO_2A *info = (DRIVER_INFO_2A *)buffer;
    entry *drivers;
    int count, i;
    size_t total;
    char *tail;

    *needed = *returned = 0;
    if (spooler_stopped())
        return 0;
    count = read_entries("drivers", &drivers);
    total = count * sizeof(DRIVER_INFO_2A);
    tail = (char *)buffer + total;
    for (i = 0; i < count; ++i)
        total += strlen(drivers[i].name) + strlen(environment_name()) + 2;
    *needed = (DWORD)total;
    if (total > size) {
        free(drivers);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    for (i = 0; i < count; ++i) {
        memset(&info[i], 0, sizeof info[i]);
        info[i].cVersion = 3;
        info[i].pName = put_string(&tail, drivers[i].name);
        info[i].pEnvironment = put_string(&tail, environment_name());
    }
    *returned = count;
    free(drivers);
    return 1;
}

int EnumPrintersA(DWORD flags, const char *name, DWORD level,
                  unsigned char *buffer, DWORD size, DWORD *needed, DWORD *returned)
{
    PRINTER_INFO_2A *info = (PRINTER_INFO_2A *)buffer;
    entry *printers;
    int count, i;
    size_t total;
    char *tail;

    *needed = *returned = 0;
    if (spooler_stopped())
        return 0;
    count = read_entries("printers", &printers);
    total = count * sizeof(PRINTER_INFO_2A);
    tail = (char *)buffer + total;
    for (i = 0; i < count; ++i)
        total += strlen(printers[i].name) + strlen(printers[i].text) + 2;
    *needed = (DWORD)total;
    if (total > size) {
        free(printers);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    for (i = 0; i < count; ++i) {
        memset(&info[i], 0, sizeof info[i]);
        info[i].pPrinterName = put_string(&tail, printers[i].name);
        info[i].pDriverName = put_string(&tail, printers[i].text);
    }
    *returned = count;
    free(printers);
    return 1;
}

int DeletePrinterDriverA(const char *server, const char *environment, const char *driver_name)
{
    char path[4096];
    entry *printers;
    int count, in_use = 0, i;

    if (spooler_stopped())
        return 0;
    count = read_entries("printers", &printers);
    for (i = 0; i < count; ++i)
        in_use |= 0 == strcmp(printers[i].text, driver_name);
    free(printers);
    state_path(path, sizeof path, "spool-standin/drivers", driver_name);
    if (0 != access(path, F_OK)) {
        errno = ERROR_UNKNOWN_PRINTER_DRIVER;
        return 0;
    }
    if (in_use) {
        errno = ERROR_PRINTER_DRIVER_IN_USE;
        return 0;
    }
    unlink(path);
    return 1;
}

/* The handle is the printer's name. */
int OpenPrinterA(const char *printer_name, void **printer, void *defaults)
{
    char path[4096];

    if (spooler_stopped())
        return 0;
    state_path(path, sizeof path, "spool-standin/printers", printer_name);
    if (0 != access(path, F_OK)) {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    *printer = strdup(printer_name);
    return 1;
}

int DeletePrinter(void *printer)
{
    char path[4096];

    state_path(path, sizeof path, "spool-standin/printers", (const char *)printer);
    if (0 != unlink(path)) {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    return 1;
}

int ClosePrinter(void *printer)
{
    free(printer);
    return 1;
}

int SetupUninstallOEMInfA(const char *inf_file_name, DWORD flags, void *reserved)
{
    char path[4096];
    entry *drivers;
    int count = read_entries("drivers", &drivers), in_use = 0, i;

    for (i = 0; i < count; ++i)
        in_use |= 0 == strcasecmp(drivers[i].text, inf_file_name);
    free(drivers);
    if (in_use) {
        errno = ERROR_PRINTER_DRIVER_IN_USE;
        return 0;
    }
    state_path(path, sizeof path, "inf", inf_file_name);
    if (0 != unlink(path)) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    return 1;
}
