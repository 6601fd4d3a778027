/* Stand-in for the Windows DLLs that RENSALIN calls, for Mono on Linux (design.md §3). Built by
 * src/RENSALIN/RENSALIN.csproj to libwinapi.so beside RENSALIN.dll, whose RENSALIN.dll.config
 * maps the DLL names to it. Only the called functions, each doing the real work:
 *   kernel32  GetPrivateProfileString, WritePrivateProfileString, GetPrivateProfileSectionNames
 *             (IniClass), LoadLibrary (Tools.LoadEmbeddedDLL)
 *   iphlpapi  GetAdaptersInfo, SendARP (Networking)
 *   user32    CreateCaret, DestroyCaret, SetCaretPos, ShowCaret, HideCaret (ipControl), GetIconInfo
 *   gdi32     DeleteObject (MsgBox)
 *   MAPI32    MAPISendMail (MapiMail): the mail client, writing into the outbox folder named by
 *             RENSALIN_OUTBOX (default: "outbox" in the current directory)
 * Strings come as Mono marshals CharSet.Ansi: UTF-8 char*. Structures are laid out as the C# code
 * declares them, on 64-bit. */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <dlfcn.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <net/if_arp.h>
#include <netpacket/packet.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef uint32_t DWORD;

/* ---- kernel32: INI files ---------------------------------------------------------------- */

/* A Windows path ("dir\Clicks.ini") as Linux spells it. */
static char *unixpath(const char *p)
{
    char *s = strdup(p), *c;
    for (c = s; *c; c++)
        if (*c == '\\')
            *c = '/';
    return s;
}

/* One line of the file: kind 1 "[name]", 2 "name=value" (a line without '=' is a key with an
 * empty value), 0 blank; a..b is the line with its line end. Blanks around names and values,
 * and the '\r' of CRLF files, are not part of them. */
typedef struct { int kind; const char *n, *ne, *v, *ve; size_t a, b; } line;

static const char *skip(const char *s, const char *e) { while (s < e && isspace((unsigned char)*s)) s++; return s; }
static const char *back(const char *s, const char *e) { while (e > s && isspace((unsigned char)e[-1])) e--; return e; }

static line *parse(const char *file, char **buf, size_t *len, int *cnt)
{
    char *path = unixpath(file);
    FILE *f = fopen(path, "rb");
    size_t a = 0, i, n = 1;
    struct stat st;
    int ok = f && !fstat(fileno(f), &st) && S_ISREG(st.st_mode);
    line *l;
    *buf = malloc(ok ? st.st_size + 1 : 1);
    *len = ok ? fread(*buf, 1, st.st_size, f) : 0;
    if (f)
        fclose(f);
    free(path);
    for (i = 0; i < *len; i++)
        n += (*buf)[i] == '\n';
    l = calloc(n, sizeof *l);
    for (*cnt = 0; a < *len; (*cnt)++) {
        line *r = &l[*cnt];
        const char *s = *buf + a, *nl = memchr(s, '\n', *len - a), *e = nl ? nl : *buf + *len, *m;
        r->a = a;
        r->b = a = e - *buf + (nl != NULL);
        s = skip(s, e);
        e = back(s, e);
        r->v = r->ve = e;
        if (s < e && *s == '[') {
            m = memchr(s, ']', e - s);
            r->kind = 1;
            r->n = skip(s + 1, m ? m : e);
            r->ne = back(r->n, m ? m : e);
        } else if (s < e) {
            m = memchr(s, '=', e - s);
            r->kind = 2;
            r->n = s;
            r->ne = back(s, m ? m : e);
            if (m)
                r->v = skip(m + 1, e);
        }
    }
    return l;
}

/* Names of sections and keys are compared ignoring case, as Windows does. */
static int same(const line *r, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(r->ne - r->n) == n && !strncasecmp(r->n, name, n);
}

/* The first section named app (cnt if none), and in *end the line where it ends. */
static int section(const line *l, int cnt, const char *app, int *end)
{
    int i, j;
    for (i = 0; i < cnt && !(l[i].kind == 1 && same(&l[i], app)); i++);
    for (j = i + 1; j < cnt && l[j].kind != 1; j++);
    *end = j < cnt ? j : cnt;
    return i;
}

/* The first key named key in lines from..end (end if none). */
static int entry(const line *l, int from, int end, const char *key)
{
    for (; from < end && !(l[from].kind == 2 && same(&l[from], key)); from++);
    return from;
}

/* A list of names (kind 1 sections, or kind 2 the keys up to the next section) as Windows returns
 * it: each ended by a null, one more null after the last. A list that does not fit in size is cut
 * in its last name, ended by two nulls, and size - 2 is returned. */
static DWORD names(char *out, DWORD size, const line *l, int from, int to, int kind)
{
    char *p = out;
    DWORD f = size - 1;
    if (size < 2) {
        if (size)
            *out = 0;
        return 0;
    }
    for (; from < to && !(kind == 2 && l[from].kind == 1); from++) {
        size_t n = l[from].ne - l[from].n;
        if (l[from].kind != kind || !n)
            continue;
        if (n + 1 >= f) {
            memcpy(p, l[from].n, f - 1);
            p += f - 1;
            *p++ = 0;
            *p = 0;
            return size - 2;
        }
        memcpy(p, l[from].n, n);
        p += n;
        *p++ = 0;
        f -= n + 1;
    }
    *p = 0;
    return p - out;
}

/* A null app lists the sections, a null key the section's keys. A missing key gives def (null:
 * ""), without its trailing blanks; a value in matching single or double quotes loses them. At
 * most size - 1 characters are copied, then a null; the count copied is returned. */
DWORD GetPrivateProfileString(const char *app, const char *key, const char *def, char *out, DWORD size, const char *file)
{
    char *buf;
    size_t len, n;
    int cnt, end, i, k;
    line *l = parse(file, &buf, &len, &cnt);
    const char *s, *e;
    DWORD r = 0;
    if (!def)
        def = "";
    if (!app)
        r = names(out, size, l, 0, cnt, 1);
    else if (i = section(l, cnt, app, &end), !key)
        r = names(out, size, l, i + 1, end, 2);
    else if (size) {
        k = entry(l, i + 1, end, key);
        s = k < end ? l[k].v : def;
        e = k < end ? l[k].ve : back(def, def + strlen(def));
        if (k < end && e - s >= 2 && (*s == '"' || *s == '\'') && e[-1] == *s)
            s++, e--;
        n = e - s < size ? (size_t)(e - s) : size - 1;
        memcpy(out, s, n);
        out[n] = 0;
        r = n;
    }
    free(l);
    free(buf);
    return r;
}

DWORD GetPrivateProfileSectionNames(char *out, DWORD size, const char *file)
{
    return GetPrivateProfileString(NULL, NULL, NULL, out, size, file);
}

/* Sets key=value in the first section named app, the key keeping its spelling in the file; a new
 * key goes after the section's last line, a new section at the end of the file, which is made if
 * it is missing. A null value deletes the key, a null key the whole section. Lines are written
 * with CRLF, as Windows writes them. */
int WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file)
{
    char *buf, *ins = NULL, *path;
    size_t len, a, b;
    int cnt, end, i, k, p, ok = 1;
    line *l;
    FILE *f;
    if (!app)
        return 0;
    l = parse(file, &buf, &len, &cnt);
    i = section(l, cnt, app, &end);
    k = key ? entry(l, i + 1, end, key) : end;
    a = b = len;
    if (!key && i < cnt)
        a = l[i].a, b = end < cnt ? l[end].a : len, ins = strdup("");
    else if (key && k < end) {
        a = l[k].a, b = l[k].b;
        if (value)
            asprintf(&ins, "%.*s=%s\r\n", (int)(l[k].ne - l[k].n), l[k].n, value);
        else
            ins = strdup("");
    } else if (key && value) {
        for (p = i, k = i + 1; i < cnt && k < end; k++)
            if (l[k].kind)
                p = k;
        a = b = i < cnt ? l[p].b : len;
        asprintf(&ins, "%s%s%s%s%s=%s\r\n", a && buf[a - 1] != '\n' ? "\r\n" : "", i < cnt ? "" : "[",
                 i < cnt ? "" : app, i < cnt ? "" : "]\r\n", key, value);
    }
    if (ins) {
        path = unixpath(file);
        f = fopen(path, "wb");
        ok = f && fwrite(buf, 1, a, f) == a && fputs(ins, f) >= 0 && fwrite(buf + b, 1, len - b, f) == len - b;
        ok = f && !fclose(f) && ok;
        free(path);
        free(ins);
    }
    free(l);
    free(buf);
    return ok;
}

/* ---- kernel32: LoadLibrary ---------------------------------------------------------------- */

#if defined(__aarch64__)
#define CPU "arm64"
#else
#define CPU "x64"
#endif

/* The Linux form of a DLL name ("sqlite3.dll" -> "sqlite3"), looked for as Windows looks for a
 * DLL, the program's folder first (the one this library sits in): there lib<name>.so, or the build
 * that a NuGet package put under runtimes/ (libe_<name>.so, as SQLitePCLRaw ships sqlite3); then
 * lib<name>.so and lib<name>.so.0 on the system's library path. */
void *LoadLibrary(const char *name)
{
    static const char *form[] = { "%s/lib%s.so", "%s/runtimes/linux-" CPU "/native/libe_%s.so",
                                  "%.0slib%s.so", "%.0slib%s.so.0" }; /* %.0s: without the folder */
    char dir[4096] = ".", base[256], path[4500], *c;
    size_t n = strlen(name), i;
    void *h = NULL;
    Dl_info me;
    if (n > 4 && !strcasecmp(name + n - 4, ".dll"))
        n -= 4;
    snprintf(base, sizeof base, "%.*s", (int)n, name);
    if (dladdr((void *)LoadLibrary, &me) && (c = strrchr(me.dli_fname, '/')))
        snprintf(dir, sizeof dir, "%.*s", (int)(c - me.dli_fname), me.dli_fname);
    for (i = 0; i < 4 && !h; i++) {
        snprintf(path, sizeof path, form[i], dir, base);
        h = dlopen(path, RTLD_NOW);
    }
    return h;
}

/* ---- iphlpapi ------------------------------------------------------------------------------ */

typedef struct IP_ADDR_STRING {
    struct IP_ADDR_STRING *Next;
    char IpAddress[16], IpMask[16];
    int32_t Context;
} IP_ADDR_STRING;

typedef struct IP_ADAPTER_INFO {
    struct IP_ADAPTER_INFO *Next;
    int32_t ComboIndex;
    char AdapterName[260], Description[132];
    uint32_t AddressLength;
    uint8_t Address[8];
    int32_t Index;
    uint32_t Type, DhcpEnabled;
    IP_ADDR_STRING *CurrentIpAddress, IpAddressList, GatewayList, DhcpServer;
    int32_t HaveWins;
    IP_ADDR_STRING PrimaryWinsServer, SecondaryWinsServer;
    int32_t LeaseObtained, LeaseExpires; /* time_t in iphlpapi.h; Networking.cs reads Int32 */
} IP_ADAPTER_INFO;

/* The default gateway of interface name, from the kernel's routing table. */
static void gateway(const char *name, char *out)
{
    char ln[512], ifn[64];
    unsigned dst, gw, fl;
    struct in_addr a = { 0 };
    FILE *f = fopen("/proc/net/route", "r");
    while (f && !a.s_addr && fgets(ln, sizeof ln, f))
        if (sscanf(ln, "%63s %x %x %x", ifn, &dst, &gw, &fl) == 4 && !dst && (fl & 2) && !strcmp(ifn, name))
            a.s_addr = gw;
    if (f)
        fclose(f);
    inet_ntop(AF_INET, &a, out, 16);
}

/* The machine's adapters (all but loopback, as on Windows), each with its IPv4 addresses
 * ("0.0.0.0" if it has none) and default gateway. DHCP and WINS are not known here: left off. */
DWORD GetAdaptersInfo(IP_ADAPTER_INFO *out, uint32_t *size)
{
    struct ifaddrs *all, *p, *q;
    IP_ADAPTER_INFO *a = out;
    IP_ADDR_STRING *x, *s;
    uint32_t n = 0, need = 0;
    char wl[300];
    if (!size)
        return 87; /* ERROR_INVALID_PARAMETER */
    if (getifaddrs(&all))
        return 31; /* ERROR_GEN_FAILURE */
    for (p = all; p; p = p->ifa_next)
        if (p->ifa_addr && !(p->ifa_flags & IFF_LOOPBACK))
            need += p->ifa_addr->sa_family == AF_PACKET ? (n++, sizeof *a) : p->ifa_addr->sa_family == AF_INET ? sizeof *x : 0;
    if (!n || !out || *size < need) {
        freeifaddrs(all);
        *size = need;
        return n ? 111 : 232; /* ERROR_BUFFER_OVERFLOW, ERROR_NO_DATA */
    }
    memset(out, 0, need);
    x = (IP_ADDR_STRING *)(out + n);
    for (p = all; p; p = p->ifa_next) {
        struct sockaddr_ll *ll = (struct sockaddr_ll *)p->ifa_addr;
        if (!ll || ll->sll_family != AF_PACKET || p->ifa_flags & IFF_LOOPBACK)
            continue;
        a->Next = --n ? a + 1 : NULL;
        a->ComboIndex = a->Index = ll->sll_ifindex;
        snprintf(a->AdapterName, sizeof a->AdapterName, "%s", p->ifa_name);
        snprintf(a->Description, sizeof a->Description, "%s", p->ifa_name);
        a->AddressLength = ll->sll_halen < 8 ? ll->sll_halen : 8;
        memcpy(a->Address, ll->sll_addr, a->AddressLength);
        snprintf(wl, sizeof wl, "/sys/class/net/%s/wireless", p->ifa_name);
        a->Type = ll->sll_hatype == ARPHRD_PPP ? 23 : ll->sll_hatype != ARPHRD_ETHER ? 1 : access(wl, F_OK) ? 6 : 71;
        for (s = &a->IpAddressList, q = all; q; q = q->ifa_next) {
            size_t l = strcspn(q->ifa_name, ":"); /* "eth0:1" is an address label of eth0 */
            if (!q->ifa_addr || q->ifa_addr->sa_family != AF_INET || strncmp(q->ifa_name, p->ifa_name, l) || p->ifa_name[l])
                continue;
            if (s->IpAddress[0])
                s = s->Next = x++;
            inet_ntop(AF_INET, &((struct sockaddr_in *)q->ifa_addr)->sin_addr, s->IpAddress, 16);
            inet_ntop(AF_INET, &((struct sockaddr_in *)q->ifa_netmask)->sin_addr, s->IpMask, 16);
        }
        if (!s->IpAddress[0])
            strcpy(s->IpAddress, "0.0.0.0"), strcpy(s->IpMask, "0.0.0.0");
        gateway(p->ifa_name, a->GatewayList.IpAddress);
        a++;
    }
    freeifaddrs(all);
    return 0;
}

/* The MAC of dest from the kernel's ARP table, which the ping before it filled; src (which picks
 * the interface on Windows) is not needed for that. */
DWORD SendARP(uint32_t dest, uint32_t src, void *mac, uint32_t *len)
{
    char ln[512], ip[64];
    unsigned t, fl, m[6], i;
    DWORD r = 67; /* ERROR_BAD_NET_NAME: no answer */
    FILE *f;
    if (!mac || !len)
        return 87;
    if (*len < 6)
        return 111;
    if (!(f = fopen("/proc/net/arp", "r")))
        return 31;
    while (r && fgets(ln, sizeof ln, f))
        if (sscanf(ln, "%63s %x %x %x:%x:%x:%x:%x:%x", ip, &t, &fl, m, m + 1, m + 2, m + 3, m + 4, m + 5) == 9
            && (fl & ATF_COM) && inet_addr(ip) == dest) {
            for (i = 0; i < 6; i++)
                ((uint8_t *)mac)[i] = m[i];
            *len = 6;
            r = 0;
        }
    fclose(f);
    return r;
}

/* ---- user32: caret (Mono's WinForms draws its own) ------------------------------------------ */

int CreateCaret(void *hwnd, void *hbm, int cx, int cy) { return 1; }
int DestroyCaret(void) { return 1; }
int SetCaretPos(int x, int y) { return 1; }
int ShowCaret(void *hwnd) { return 1; }
int HideCaret(void *hwnd) { return 1; }

/* ---- user32 GetIconInfo, gdi32 DeleteObject ----------------------------------------------- */

/* libgdiplus, which Mono's System.Drawing runs on. */
int GdipCloneImage(void *image, void **clone);
int GdipGetImageWidth(void *image, uint32_t *w);
int GdipGetImageHeight(void *image, uint32_t *h);
int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, void *scan0, void **bitmap);
int GdipDisposeImage(void *image);

typedef struct { int32_t fIcon; uint32_t xHotspot, yHotspot; void *hbmMask, *hbmColor; } ICONINFO;

/* Under libgdiplus an HICON (Icon.Handle) is the icon's bitmap, and an HBITMAP is a bitmap too
 * (Image.FromHbitmap clones it). As on Windows the caller gets copies of its own: the colour
 * bitmap, and a mask of the same size (blank: the colour bitmap's alpha holds the shape). */
int GetIconInfo(void *icon, ICONINFO *ii)
{
    uint32_t w = 0, h = 0;
    memset(ii, 0, sizeof *ii);
    if (!icon || GdipCloneImage(icon, &ii->hbmColor))
        return 0;
    GdipGetImageWidth(icon, &w);
    GdipGetImageHeight(icon, &h);
    if (GdipCreateBitmapFromScan0(w, h, 0, 0x30101 /* PixelFormat1bppIndexed */, NULL, &ii->hbmMask)) {
        GdipDisposeImage(ii->hbmColor);
        ii->hbmColor = NULL;
        return 0;
    }
    ii->fIcon = 1;
    ii->xHotspot = w / 2;
    ii->yHotspot = h / 2;
    return 1;
}

int DeleteObject(void *obj)
{
    return obj && !GdipDisposeImage(obj);
}

/* ---- MAPI32 ------------------------------------------------------------------------------- */

typedef struct { uint32_t ulReserved, ulRecipClass; char *lpszName, *lpszAddress; uint32_t ulEIDSize; void *lpEntryID; } MapiRecipDesc;
typedef struct { uint32_t ulReserved, flFlags, nPosition; char *lpszPathName, *lpszFileName; void *lpFileType; } MapiFileDesc;
typedef struct {
    uint32_t ulReserved;
    char *lpszSubject, *lpszNoteText, *lpszMessageType, *lpszDateReceived, *lpszConversationID;
    uint32_t flFlags;
    MapiRecipDesc *lpOriginator;
    uint32_t nRecipCount;
    MapiRecipDesc *lpRecips;
    uint32_t nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

/* The file name an attachment goes by: its own, or its path's last part. */
static const char *attname(const MapiFileDesc *d)
{
    const char *n = d->lpszFileName && *d->lpszFileName ? d->lpszFileName : d->lpszPathName, *c;
    for (c = n; *c; c++)
        if (*c == '/' || *c == '\\')
            n = c + 1;
    return n;
}

/* The mail client: instead of a compose window, the message goes into a folder of its own in the
 * outbox, "<yyyyMMdd-HHmmss>-XXXXXX": message.txt (To/Cc/Bcc lines, Subject, an Attachment line
 * per file, a blank line, the body) and a copy of each attached file. */
DWORD MAPISendMail(uintptr_t session, uintptr_t ui, MapiMessage *m, DWORD flags, DWORD reserved)
{
    static const char *cls[] = { "From", "To", "Cc", "Bcc" };
    const char *box = getenv("RENSALIN_OUTBOX");
    char dir[4096], path[4500], stamp[32], b[8192], *src;
    time_t now = time(NULL);
    DWORD i, r = 0;
    size_t n;
    FILE *f, *in;
    for (i = 0; i < m->nRecipCount; i++)
        if (m->lpRecips[i].ulRecipClass > 3)
            return 15; /* MAPI_E_BAD_RECIPTYPE */
    for (i = 0; i < m->nFileCount; i++) {
        src = unixpath(m->lpFiles[i].lpszPathName);
        n = access(src, R_OK);
        free(src);
        if (n)
            return 11; /* MAPI_E_ATTACHMENT_NOT_FOUND */
    }
    if (!box || !*box)
        box = "outbox";
    mkdir(box, 0777);
    strftime(stamp, sizeof stamp, "%Y%m%d-%H%M%S", localtime(&now));
    snprintf(dir, sizeof dir, "%s/%s-XXXXXX", box, stamp);
    if (!mkdtemp(dir))
        return 2; /* MAPI_E_FAILURE */
    snprintf(path, sizeof path, "%s/message.txt", dir);
    if (!(f = fopen(path, "w")))
        return 2;
    for (i = 0; i < m->nRecipCount; i++)
        fprintf(f, "%s: %s\n", cls[m->lpRecips[i].ulRecipClass],
                m->lpRecips[i].lpszAddress ? m->lpRecips[i].lpszAddress : m->lpRecips[i].lpszName ? m->lpRecips[i].lpszName : "");
    fprintf(f, "Subject: %s\n", m->lpszSubject ? m->lpszSubject : "");
    for (i = 0; i < m->nFileCount; i++)
        fprintf(f, "Attachment: %s\n", attname(&m->lpFiles[i]));
    fprintf(f, "\n%s\n", m->lpszNoteText ? m->lpszNoteText : "");
    if (fclose(f))
        r = 2;
    for (i = 0; i < m->nFileCount && !r; i++) {
        snprintf(path, sizeof path, "%s/%s", dir, attname(&m->lpFiles[i]));
        src = unixpath(m->lpFiles[i].lpszPathName);
        in = fopen(src, "rb");
        f = in ? fopen(path, "wb") : NULL;
        r = f ? 0 : 13; /* MAPI_E_ATTACHMENT_WRITE_FAILURE */
        while (!r && (n = fread(b, 1, sizeof b, in)) > 0)
            r = fwrite(b, 1, n, f) == n ? 0 : 13;
        if (f && fclose(f))
            r = 13;
        if (in)
            fclose(in);
        free(src);
    }
    return r;
}
