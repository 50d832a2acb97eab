/*
 * Stand-in for the Windows print spooler (winspool.drv), the port monitor "DalroTo
 * PrintToStorage", network shares (netapi32), group policy (userenv), smart card readers
 * (WinScard), global memory (kernel32, ole32) and account logon (advapi32), as the project
 * calls them through DllImport under Mono. Strings marshalled as LPTStr are UTF-8 here,
 * LPWStr ones UTF-16.
 *
 * The spooler's data is the file win32.ini of the stand-ins' data folder (DALROTO_STUB_DATA,
 * default stubs/data): sections [printer], [port], [share], [reader] and [refresh] of key=value lines.
 * Every call reads the file; calls that change something write it back.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PRINTER_NAME 1801
#define ERROR_PRINTER_ALREADY_EXISTS 1802
#define ERROR_LOGON_FAILURE 1326
#define NERR_DuplicateShare 2118
#define NERR_NetNameNotFound 2310
#define SCARD_E_NO_READERS_AVAILABLE 0x8010002E

#define MAX_ITEMS 64
#define MAX_FIELDS 16
#define MAX_PATH 260
#define MONITOR_PREFIX ",XcvMonitor "

/* ---- the data file ---- */

typedef struct {
    char section[16];
    int count;
    char keys[MAX_FIELDS][32];
    char *values[MAX_FIELDS];
} item_t;

typedef struct {
    int count;
    item_t items[MAX_ITEMS];
} data_t;

static const char *data_file(void)
{
    static char path[1024];
    const char *folder = getenv("DALROTO_STUB_DATA");
    snprintf(path, sizeof path, "%s/win32.ini", folder && *folder ? folder : "stubs/data");
    return path;
}

static const char *get(const item_t *item, const char *key)
{
    for (int i = 0; i < item->count; i++)
        if (strcmp(item->keys[i], key) == 0) return item->values[i];
    return "";
}

static void set(item_t *item, const char *key, const char *value)
{
    for (int i = 0; i < item->count; i++)
        if (strcmp(item->keys[i], key) == 0) {
            free(item->values[i]);
            item->values[i] = strdup(value ? value : "");
            return;
        }
    if (item->count < MAX_FIELDS) {
        snprintf(item->keys[item->count], sizeof item->keys[0], "%s", key);
        item->values[item->count++] = strdup(value ? value : "");
    }
}

static void release(data_t *data)
{
    for (int i = 0; i < data->count; i++)
        for (int f = 0; f < data->items[i].count; f++) free(data->items[i].values[f]);
    free(data);
}

static data_t *load(void)
{
    data_t *data = calloc(1, sizeof *data);
    FILE *file = fopen(data_file(), "r");
    char line[2048];
    if (!file) return data;
    while (fgets(line, sizeof line, file)) {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '[' && data->count < MAX_ITEMS) {
            item_t *item = &data->items[data->count++];
            snprintf(item->section, sizeof item->section, "%.*s", (int)strcspn(line + 1, "]"), line + 1);
        } else if (line[0] && line[0] != '#' && data->count > 0 && strchr(line, '=')) {
            char *eq = strchr(line, '=');
            *eq = 0;
            set(&data->items[data->count - 1], line, eq + 1);
        }
    }
    fclose(file);
    return data;
}

static void save(const data_t *data)
{
    FILE *file = fopen(data_file(), "w");
    if (!file) return;
    for (int i = 0; i < data->count; i++) {
        fprintf(file, "%s[%s]\n", i ? "\n" : "", data->items[i].section);
        for (int f = 0; f < data->items[i].count; f++)
            fprintf(file, "%s=%s\n", data->items[i].keys[f], data->items[i].values[f]);
    }
    fclose(file);
}

static item_t *find(data_t *data, const char *section, const char *key, const char *value)
{
    for (int i = 0; i < data->count; i++)
        if (strcmp(data->items[i].section, section) == 0 && strcasecmp(get(&data->items[i], key), value) == 0)
            return &data->items[i];
    return NULL;
}

static item_t *add(data_t *data, const char *section)
{
    if (data->count >= MAX_ITEMS) return NULL;
    item_t *item = &data->items[data->count++];
    memset(item, 0, sizeof *item);
    snprintf(item->section, sizeof item->section, "%s", section);
    return item;
}

/* UTF-16 (LPWStr) to UTF-8, enough for the names and paths of this data. */
static char *from_utf16(const uint16_t *text)
{
    size_t length = 0;
    while (text && text[length]) length++;
    char *out = malloc(length * 3 + 1), *p = out;
    for (size_t i = 0; i < length; i++) {
        uint16_t c = text[i];
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | (c >> 6)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xE0 | (c >> 12)); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return out;
}

/* ---- printer structures as the C# declarations marshal them ---- */

typedef struct {
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    uint32_t Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2;

typedef struct {
    char *pPortName, *pMonitorName, *pDescription;
    int32_t fPortType, Reserved;
} PORT_INFO_2;

typedef struct {
    int32_t dwVersion, dwType;
    char szPortName[MAX_PATH], szDirectory[MAX_PATH];
    int32_t dwMode;
    char szUser[MAX_PATH], szPwd[MAX_PATH];
} FMP_PORT_CONFIG_3;

typedef struct {
    char name[512];
    int monitor;
} handle_t;

/* Copies a string into the tail of a result buffer; returns where it went. */
static char *put_string(char **tail, const char *text)
{
    size_t length = strlen(text) + 1;
    *tail -= length;
    memcpy(*tail, text, length);
    return *tail;
}

static size_t printer_size(const item_t *p)
{
    return sizeof(PRINTER_INFO_2) + strlen(get(p, "server")) + strlen(get(p, "name")) + strlen(get(p, "share"))
        + strlen(get(p, "port")) + strlen(get(p, "driver")) + strlen(get(p, "comment")) + strlen(get(p, "location"))
        + strlen(get(p, "printprocessor")) + 8;
}

static void fill_printer(PRINTER_INFO_2 *info, char **tail, const item_t *p)
{
    memset(info, 0, sizeof *info);
    info->pServerName = *get(p, "server") ? put_string(tail, get(p, "server")) : NULL;
    info->pPrinterName = put_string(tail, get(p, "name"));
    info->pShareName = put_string(tail, get(p, "share"));
    info->pPortName = put_string(tail, get(p, "port"));
    info->pDriverName = put_string(tail, get(p, "driver"));
    info->pComment = put_string(tail, get(p, "comment"));
    info->pLocation = put_string(tail, get(p, "location"));
    info->pPrintProcessor = put_string(tail, get(p, "printprocessor"));
    info->Attributes = *get(p, "share") ? 0x8 : 0; /* PRINTER_ATTRIBUTE_SHARED */
}

/* ---- winspool.drv ---- */

int EnumPrinters(uint32_t flags, const char *name, uint32_t level, unsigned char *buffer, uint32_t size,
                 uint32_t *needed, uint32_t *returned)
{
    (void)flags; (void)name;
    if (level != 2) { errno = ERROR_INVALID_PARAMETER; return 0; }
    data_t *data = load();
    size_t total = 0;
    uint32_t count = 0;
    for (int i = 0; i < data->count; i++)
        if (strcmp(data->items[i].section, "printer") == 0) { total += printer_size(&data->items[i]); count++; }
    *needed = (uint32_t)total;
    if (size < total || !buffer) {
        *returned = 0;
        release(data);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    PRINTER_INFO_2 *info = (PRINTER_INFO_2 *)buffer;
    char *tail = (char *)buffer + size;
    for (int i = 0; i < data->count; i++)
        if (strcmp(data->items[i].section, "printer") == 0) fill_printer(info++, &tail, &data->items[i]);
    *returned = count;
    release(data);
    return 1;
}

int EnumPorts(const char *name, int32_t level, unsigned char *buffer, int32_t size, int32_t *needed, int32_t *returned)
{
    (void)name;
    if (level != 2) { errno = ERROR_INVALID_PARAMETER; return 0; }
    data_t *data = load();
    size_t total = 0;
    int32_t count = 0;
    for (int i = 0; i < data->count; i++)
        if (strcmp(data->items[i].section, "port") == 0) {
            item_t *p = &data->items[i];
            total += sizeof(PORT_INFO_2) + strlen(get(p, "name")) + strlen(get(p, "monitor")) + strlen(get(p, "description")) + 3;
            count++;
        }
    *needed = (int32_t)total;
    if ((size_t)size < total || !buffer) {
        *returned = 0;
        release(data);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    PORT_INFO_2 *info = (PORT_INFO_2 *)buffer;
    char *tail = (char *)buffer + size;
    for (int i = 0; i < data->count; i++)
        if (strcmp(data->items[i].section, "port") == 0) {
            item_t *p = &data->items[i];
            info->pPortName = put_string(&tail, get(p, "name"));
            info->pMonitorName = put_string(&tail, get(p, "monitor"));
            info->pDescription = put_string(&tail, get(p, "description"));
            info->fPortType = 1; /* PORT_TYPE_WRITE */
            info->Reserved = 0;
            info++;
        }
    *returned = count;
    release(data);
    return 1;
}

/* Opens a printer by name ("\\server\name" or "name") or a port monitor (",XcvMonitor name"). */
int OpenPrinter(const char *name, handle_t **handle, void *defaults)
{
    (void)defaults;
    *handle = NULL;
    if (!name) { errno = ERROR_INVALID_PRINTER_NAME; return 0; }
    const char *monitor = strstr(name, MONITOR_PREFIX);
    data_t *data = load();
    const char *wanted = monitor ? monitor + strlen(MONITOR_PREFIX) : name;
    if (!monitor && strncmp(name, "\\\\", 2) == 0 && strrchr(name, '\\') > name + 1) wanted = strrchr(name, '\\') + 1;
    int found = monitor ? find(data, "port", "monitor", wanted) != NULL : find(data, "printer", "name", wanted) != NULL;
    release(data);
    if (!found) { errno = ERROR_INVALID_PRINTER_NAME; return 0; }
    *handle = calloc(1, sizeof(handle_t));
    snprintf((*handle)->name, sizeof (*handle)->name, "%s", wanted);
    (*handle)->monitor = monitor != NULL;
    return 1;
}

int ClosePrinter(handle_t *handle)
{
    if (!handle) { errno = ERROR_INVALID_HANDLE; return 0; }
    free(handle);
    return 1;
}

int GetPrinter(handle_t *handle, uint32_t level, unsigned char *buffer, uint32_t size, uint32_t *needed)
{
    if (!handle || handle->monitor || level != 2) { errno = ERROR_INVALID_HANDLE; return 0; }
    data_t *data = load();
    item_t *printer = find(data, "printer", "name", handle->name);
    if (!printer) { release(data); errno = ERROR_INVALID_PRINTER_NAME; return 0; }
    *needed = (uint32_t)printer_size(printer);
    if (size < *needed || !buffer) { release(data); errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    char *tail = (char *)buffer + size;
    fill_printer((PRINTER_INFO_2 *)buffer, &tail, printer);
    release(data);
    return 1;
}

handle_t *AddPrinter(const char *server, uint32_t level, const PRINTER_INFO_2 *info)
{
    (void)server;
    if (level != 2 || !info || !info->pPrinterName || !*info->pPrinterName) { errno = ERROR_INVALID_PARAMETER; return NULL; }
    data_t *data = load();
    if (find(data, "printer", "name", info->pPrinterName)) { release(data); errno = ERROR_PRINTER_ALREADY_EXISTS; return NULL; }
    if (!find(data, "port", "name", info->pPortName ? info->pPortName : "")) { release(data); errno = ERROR_FILE_NOT_FOUND; return NULL; }
    item_t *printer = add(data, "printer");
    set(printer, "name", info->pPrinterName);
    set(printer, "port", info->pPortName);
    set(printer, "driver", info->pDriverName);
    set(printer, "printprocessor", info->pPrintProcessor);
    save(data);
    handle_t *handle = calloc(1, sizeof(handle_t));
    snprintf(handle->name, sizeof handle->name, "%s", info->pPrinterName);
    release(data);
    return handle;
}

/* The spooler's own connect dialog: answers with the first shared printer of the data. */
handle_t *ConnectToPrinterDlg(void *window, uint32_t flags)
{
    (void)window; (void)flags;
    data_t *data = load();
    handle_t *handle = NULL;
    for (int i = 0; i < data->count && !handle; i++)
        if (strcmp(data->items[i].section, "printer") == 0 && *get(&data->items[i], "share")) {
            handle = calloc(1, sizeof(handle_t));
            snprintf(handle->name, sizeof handle->name, "%s", get(&data->items[i], "name"));
        }
    release(data);
    return handle;
}

/* The port monitor's SetPortConfig stores an FMP_PORT_CONFIG_3; GetPortConfig returns it. */
static int xcv(handle_t *handle, const char *command, unsigned char *input, int32_t input_size,
               unsigned char *output, int32_t output_size, int32_t *needed, int32_t *status)
{
    *needed = 0;
    if (!handle || !handle->monitor) { errno = ERROR_INVALID_HANDLE; return 0; }
    data_t *data = load();
    int result = 1;
    *status = 0;
    if (strcmp(command, "SetPortConfig") == 0 && input_size >= (int32_t)sizeof(FMP_PORT_CONFIG_3)) {
        FMP_PORT_CONFIG_3 *config = (FMP_PORT_CONFIG_3 *)input;
        item_t *port = find(data, "port", "name", config->szPortName);
        if (!port) *status = ERROR_FILE_NOT_FOUND;
        else {
            char mode[16];
            snprintf(mode, sizeof mode, "%d", config->dwMode);
            set(port, "user", config->szUser);
            set(port, "password", config->szPwd);
            set(port, "directory", config->szDirectory);
            set(port, "mode", mode);
            save(data);
        }
    } else if (strcmp(command, "GetPortConfig") == 0 && input) {
        item_t *port = find(data, "port", "name", (const char *)input);
        *needed = sizeof(FMP_PORT_CONFIG_3);
        if (!port) *status = ERROR_FILE_NOT_FOUND;
        else if (output_size < (int32_t)sizeof(FMP_PORT_CONFIG_3)) *status = ERROR_INSUFFICIENT_BUFFER;
        else {
            FMP_PORT_CONFIG_3 *config = (FMP_PORT_CONFIG_3 *)output;
            memset(config, 0, sizeof *config);
            config->dwVersion = 3;
            config->dwType = 1;
            config->dwMode = atoi(get(port, "mode"));
            snprintf(config->szPortName, MAX_PATH, "%s", get(port, "name"));
            snprintf(config->szDirectory, MAX_PATH, "%s", get(port, "directory"));
            snprintf(config->szUser, MAX_PATH, "%s", get(port, "user"));
            snprintf(config->szPwd, MAX_PATH, "%s", get(port, "password"));
        }
    } else {
        *status = ERROR_INVALID_PARAMETER;
    }
    release(data);
    return result;
}

int XcvData(handle_t *handle, const char *command, unsigned char *input, int32_t input_size,
            unsigned char *output, int32_t output_size, int32_t *needed, int32_t *status)
{
    return xcv(handle, command, input, input_size, output, output_size, needed, status);
}

int XcvDataW(handle_t *handle, const uint16_t *command, unsigned char *input, int32_t input_size,
             unsigned char *output, int32_t output_size, int32_t *needed, int32_t *status)
{
    char *name = from_utf16(command);
    int result = xcv(handle, name, input, input_size, output, output_size, needed, status);
    free(name);
    return result;
}

/* ---- netapi32 ---- */

typedef struct {
    uint16_t *netname;
    uint32_t type;
    uint16_t *remark;
    int32_t permissions, max_uses, current_uses;
    uint16_t *path;
    void *passwd;
    int32_t reserved;
    void *security_descriptor;
} SHARE_INFO_502;

int NetShareAdd(const uint16_t *server, int32_t level, const SHARE_INFO_502 *info, void *parm_err)
{
    (void)server; (void)parm_err;
    if (level != 502 || !info) return ERROR_INVALID_PARAMETER;
    char *name = from_utf16(info->netname), *path = from_utf16(info->path), *remark = from_utf16(info->remark);
    data_t *data = load();
    int result = 0;
    if (find(data, "share", "name", name)) result = NERR_DuplicateShare;
    else {
        item_t *share = add(data, "share");
        set(share, "name", name);
        set(share, "path", path);
        set(share, "remark", remark);
        save(data);
    }
    release(data);
    free(name); free(path); free(remark);
    return result;
}

int NetShareDel(const uint16_t *server, const uint16_t *netname, int32_t reserved)
{
    (void)server; (void)reserved;
    char *name = from_utf16(netname);
    data_t *data = load();
    item_t *share = find(data, "share", "name", name);
    int result = NERR_NetNameNotFound;
    if (share) {
        int index = (int)(share - data->items);
        for (int f = 0; f < share->count; f++) free(share->values[f]);
        memmove(share, share + 1, (size_t)(data->count - index - 1) * sizeof(item_t));
        data->count--;
        save(data);
        result = 0;
    }
    release(data);
    free(name);
    return result;
}

/* ---- userenv ---- */

/* Each refresh is counted in win32.ini: a [refresh] item for the machine and one for the user. */
int RefreshPolicyEx(int machine, int options)
{
    const char *target = machine ? "machine" : "user";
    char count[16];
    data_t *data = load();
    item_t *refresh = find(data, "refresh", "target", target);
    (void)options;
    if (!refresh && (refresh = add(data, "refresh")) != NULL) set(refresh, "target", target);
    if (refresh) {
        snprintf(count, sizeof count, "%d", atoi(get(refresh, "count")) + 1);
        set(refresh, "count", count);
        save(data);
    }
    release(data);
    return refresh != NULL;
}

/* ---- WinScard: the readers of the data ---- */

uint32_t SCardEstablishContext(uint32_t scope, void *reserved1, void *reserved2, intptr_t *context)
{
    (void)scope; (void)reserved1; (void)reserved2;
    *context = 1;
    return 0;
}

uint32_t SCardReleaseContext(intptr_t context)
{
    (void)context;
    return 0;
}

uint32_t SCardListReaders(intptr_t context, const char *groups, char *readers, uint32_t *length)
{
    (void)context; (void)groups;
    data_t *data = load();
    uint32_t total = 1;
    for (int i = 0; i < data->count; i++)
        if (strcmp(data->items[i].section, "reader") == 0) total += (uint32_t)strlen(get(&data->items[i], "name")) + 1;
    if (total == 1) { release(data); *length = 0; return SCARD_E_NO_READERS_AVAILABLE; }
    if (readers) {
        if (*length < total) { release(data); *length = total; return 0x80100008; /* SCARD_E_INSUFFICIENT_BUFFER */ }
        char *p = readers;
        for (int i = 0; i < data->count; i++)
            if (strcmp(data->items[i].section, "reader") == 0) p = stpcpy(p, get(&data->items[i], "name")) + 1;
        *p = 0;
    }
    *length = total;
    release(data);
    return 0;
}

/* ---- kernel32, ole32: global memory is plain memory of the process here ---- */

void *GlobalLock(void *memory) { return memory; }

int GlobalUnlock(void *memory) { (void)memory; return 1; }

/* STGMEDIUM as Mono marshals System.Runtime.InteropServices.ComTypes.STGMEDIUM: Mono declares
   pUnkForRelease first, then tymed and the handle (seen with Marshal.OffsetOf here). */
typedef struct {
    void *pUnkForRelease;
    uint32_t tymed;
    void *hGlobal;
} STGMEDIUM;

void ReleaseStgMedium(STGMEDIUM *medium)
{
    if (medium && medium->hGlobal) {
        free(medium->hGlobal);
        medium->hGlobal = NULL;
    }
}

void RtlZeroMemory(void *destination, size_t length) { memset(destination, 0, length); }

/* The texts of the Win32 errors these stand-ins give. */
int FormatMessage(uint32_t flags, const void *source, uint32_t id, uint32_t language, char *buffer, uint32_t size, void *arguments)
{
    static const struct { uint32_t id; const char *text; } messages[] = {
        { 0, "The operation completed successfully." },
        { ERROR_FILE_NOT_FOUND, "The system cannot find the file specified." },
        { ERROR_INVALID_HANDLE, "The handle is invalid." },
        { ERROR_INVALID_PARAMETER, "The parameter is incorrect." },
        { ERROR_INSUFFICIENT_BUFFER, "The data area passed to a system call is too small." },
        { ERROR_LOGON_FAILURE, "The user name or password is incorrect." },
        { ERROR_INVALID_PRINTER_NAME, "The printer name is invalid." },
        { ERROR_PRINTER_ALREADY_EXISTS, "The printer already exists." },
    };
    (void)flags; (void)source; (void)language; (void)arguments;
    for (size_t i = 0; i < sizeof messages / sizeof messages[0]; i++)
        if (messages[i].id == id) return snprintf(buffer, size, "%s", messages[i].text);
    return 0;
}

/* ---- advapi32: no account can log on here ---- */

int LogonUser(const uint16_t *user, const uint16_t *domain, const uint16_t *password, int type, int provider, void **token)
{
    (void)user; (void)domain; (void)password; (void)type; (void)provider;
    *token = NULL;
    errno = ERROR_LOGON_FAILURE;
    return 0;
}

int CloseHandle(void *handle) { (void)handle; return 1; }
