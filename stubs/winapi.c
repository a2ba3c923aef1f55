/*
 * Stand-in for the Windows libraries that Air Fits calls (Netapi32, mpr, uxtheme, dwmapi), built
 * as libNetapi32.so, libmpr.so, libuxtheme.so and libdwmapi.so so that Mono finds them beside
 * AirFits.exe. It does their work on this machine the way MONO_IOMAP=all sees a network path: the
 * device \\host is the folder /host, each of its subfolders is a disk share, and the server name
 * is the host. Mapped drives are kept in ~/.mpr-drives, a line "Z:<tab>\\host\share" each: the
 * connect dialog stand-in maps the requested share to the first free letter from Z: down to D:,
 * and WNetGetConnectionW reads them back. The window theme calls do nothing.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef uint16_t wchar;

enum { OK = 0, NOT_FOUND = 2, BAD_NETPATH = 53, BAD_NET_NAME = 67, MORE_DATA = 234, NOT_CONNECTED = 2250 };

typedef struct { uint32_t platform; wchar *name; uint32_t major, minor, type; wchar *comment; } server_info_101;
typedef struct { wchar *name; uint32_t type; wchar *remark; } share_info_1;
typedef struct { uint32_t scope, type, display_type, usage; wchar *local_name, *remote_name, *comment, *provider; } net_resource;
typedef struct { uint32_t size; void *owner; net_resource *resource; uint32_t flags, device_number; } connect_dialog;

/* UTF-16 to UTF-8 and back, for the Basic Multilingual Plane. */
static void narrow(const wchar *in, char *out, size_t room) {
    size_t n = 0;
    for (; in && *in && n + 4 < room; in++) {
        unsigned c = *in;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | (c >> 6 & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

static size_t widen(const char *in, wchar *out) {
    size_t n = 0;
    for (const unsigned char *s = (const unsigned char *)in; *s; n++) {
        unsigned c = *s++;
        if (c >= 0xE0) { c = (c & 0x0F) << 12 | (s[0] & 0x3F) << 6 | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0) { c = (c & 0x1F) << 6 | (s[0] & 0x3F); s++; }
        if (out) out[n] = (wchar)c;
    }
    if (out) out[n] = 0;
    return n + 1;
}

/* "\\host\share" (either slash) as the folder "/host/share". */
static void folder_of(const wchar *unc, char *out, size_t room) {
    char text[1024];
    narrow(unc, text, sizeof text);
    const char *s = text;
    while (*s == '\\' || *s == '/') s++;
    snprintf(out, room, "/%s", s);
    for (char *p = out; *p; p++) if (*p == '\\') *p = '/';
}

static int is_folder(const char *path) { struct stat st; return stat(path, &st) == 0 && S_ISDIR(st.st_mode); }

static wchar *put(char **free_space, const char *text) {
    wchar *at = (wchar *)*free_space;
    *free_space += widen(text, at) * sizeof(wchar);
    return at;
}

int NetServerGetInfo(const wchar *server, int level, void **buffer) {
    char folder[1024];
    *buffer = NULL;
    folder_of(server, folder, sizeof folder);
    if (level != 101 || !is_folder(folder)) return BAD_NETPATH;
    server_info_101 *info = calloc(1, sizeof *info + 2 * (strlen(folder) + 1) * sizeof(wchar) + 8);
    char *space = (char *)(info + 1);
    info->platform = 500;
    info->name = put(&space, folder + 1);
    info->comment = put(&space, "");
    *buffer = info;
    return OK;
}

int NetShareEnum(const wchar *server, int level, void **buffer, uint32_t preferred, int *read, int *total, uint32_t *resume) {
    char folder[1024], path[2048];
    (void)preferred;
    *buffer = NULL; *read = *total = 0;
    folder_of(server, folder, sizeof folder);
    DIR *dir = level == 1 ? opendir(folder) : NULL;
    if (!dir) return BAD_NETPATH;
    size_t count = 0, text = 0;
    for (struct dirent *e; (e = readdir(dir));) {
        snprintf(path, sizeof path, "%s/%s", folder, e->d_name);
        if (e->d_name[0] != '.' && is_folder(path)) { count++; text += widen(e->d_name, NULL) + 1; }
    }
    rewinddir(dir);
    share_info_1 *shares = calloc(1, count * sizeof *shares + text * sizeof(wchar) + 8);
    char *space = (char *)(shares + count);
    int n = 0;
    for (struct dirent *e; (e = readdir(dir)) && (size_t)n < count;) {
        snprintf(path, sizeof path, "%s/%s", folder, e->d_name);
        if (e->d_name[0] == '.' || !is_folder(path)) continue;
        shares[n].name = put(&space, e->d_name);
        shares[n].type = 0;
        shares[n++].remark = put(&space, "");
    }
    closedir(dir);
    *buffer = shares; *read = *total = n; *resume = 0;
    return OK;
}

int NetApiBufferFree(void *buffer) { free(buffer); return OK; }

static void drives_file(char *out, size_t room) { snprintf(out, room, "%s/.mpr-drives", getenv("HOME") ? getenv("HOME") : "/tmp"); }

/* The share mapped to "X:", or 0 when there is none. */
static int mapped(char letter, char *unc, size_t room) {
    char file[1024], line[1100];
    drives_file(file, sizeof file);
    FILE *f = fopen(file, "r");
    int found = 0;
    while (f && !found && fgets(line, sizeof line, f))
        if ((line[0] & ~0x20) == (letter & ~0x20) && line[1] == ':' && line[2] == '\t') {
            line[strcspn(line, "\n")] = 0;
            snprintf(unc, room, "%s", line + 3);
            found = 1;
        }
    if (f) fclose(f);
    return found;
}

int WNetGetConnectionW(const wchar *local, wchar *remote, int *length) {
    char name[16], unc[1024];
    narrow(local, name, sizeof name);
    if (!name[0] || name[1] != ':' || !mapped(name[0], unc, sizeof unc)) return NOT_CONNECTED;
    int need = (int)widen(unc, NULL);
    if (*length < need) { *length = need; return MORE_DATA; }
    widen(unc, remote);
    return OK;
}

int WNetConnectionDialog1W(connect_dialog *dialog) {
    char folder[1024], host[1024], unc[1024], file[1024];
    folder_of(dialog->resource->remote_name, folder, sizeof folder);
    snprintf(host, sizeof host, "%s", folder);
    if (strchr(host + 1, '/')) *strchr(host + 1, '/') = 0;
    if (!is_folder(host)) return BAD_NETPATH;
    if (!is_folder(folder)) return BAD_NET_NAME;
    char letter = 'Z';
    while (letter >= 'D' && mapped(letter, unc, sizeof unc)) letter--;
    if (letter < 'D') return 85; /* ERROR_ALREADY_ASSIGNED */
    narrow(dialog->resource->remote_name, unc, sizeof unc);
    drives_file(file, sizeof file);
    FILE *f = fopen(file, "a");
    if (!f) return NOT_FOUND;
    fprintf(f, "%c:\t%s\n", letter, unc);
    fclose(f);
    dialog->device_number = (uint32_t)(letter - 'A' + 1);
    return OK;
}

int SetWindowTheme(void *window, const wchar *app_name, const wchar *id_list) { (void)window; (void)app_name; (void)id_list; return 0; }

int DwmSetWindowAttribute(void *window, int attribute, const void *value, int size) { (void)window; (void)attribute; (void)value; (void)size; return 0; }
