/*
 * Stand-in for the Windows API on Linux.
 *
 * ZalvoTo.Libreria calls kernel32, user32, gdi32 and wininet through DllImport; under Mono,
 * ZalvoTo.Libreria.dll.config maps those libraries to this one (libwin32.so), built by the
 * library's project when it does not build on Windows. It holds exactly the functions the
 * library names. The INI profile functions do the real work on the file; the window calls have
 * nothing to do on X11 and answer as Windows does when nothing changed.
 * Mono passes strings as UTF-8 char* and a StringBuilder as a char buffer, but to the INI profile
 * functions (CharSet.Unicode) as UTF-16 wchar_t*, which they turn into UTF-8 for their work.
 */
#include <ifaddrs.h>
#include <iconv.h>
#include <net/if.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* ------------------------------------------------------------------ kernel32: INI files */

/* A file's text as UTF-8; unicode is set when the file is UTF-16LE with its BOM. */
typedef struct
{
    char *text;
    size_t len;
    int unicode;
} ini_file;

static char *convert(const char *to, const char *from, const char *in, size_t len, size_t *outlen)
{
    iconv_t cd = iconv_open(to, from);
    if (cd == (iconv_t)-1) return NULL;
    size_t size = len * 2 + 4;
    char *out = malloc(size);
    char *src = (char *)in, *dst = out;
    size_t left = len, room = size;
    size_t r = iconv(cd, &src, &left, &dst, &room);
    iconv_close(cd);
    if (r == (size_t)-1) { free(out); return NULL; }
    *outlen = size - room;
    return out;
}

/* Reads the file; a missing file reads as empty text. Returns 0 when it can't be decoded. */
static int ini_load(const char *path, ini_file *f)
{
    f->text = NULL; f->len = 0; f->unicode = 0;
    FILE *fp = fopen(path, "rb");
    if (fp == NULL) { f->text = calloc(1, 1); return 1; }
    fseek(fp, 0, SEEK_END);
    long size = ftell(fp);
    fseek(fp, 0, SEEK_SET);
    unsigned char *raw = malloc(size + 1);
    size_t n = fread(raw, 1, size, fp);
    fclose(fp);
    if (n >= 2 && raw[0] == 0xFF && raw[1] == 0xFE)
    {
        f->unicode = 1;
        f->text = convert("UTF-8", "UTF-16LE", (char *)raw + 2, n - 2, &f->len);
        free(raw);
        if (f->text == NULL) return 0;
        f->text = realloc(f->text, f->len + 1);
    }
    else
    {
        f->text = (char *)raw;
        f->len = n;
    }
    f->text[f->len] = '\0';
    return 1;
}

static int ini_save(const char *path, const ini_file *f)
{
    FILE *fp = fopen(path, "wb");
    if (fp == NULL) return 0;
    int ok = 1;
    if (f->unicode)
    {
        size_t n;
        char *wide = convert("UTF-16LE", "UTF-8", f->text, f->len, &n);
        ok = wide != NULL && fwrite("\xFF\xFE", 1, 2, fp) == 2 && fwrite(wide, 1, n, fp) == n;
        free(wide);
    }
    else
        ok = fwrite(f->text, 1, f->len, fp) == f->len;
    return fclose(fp) == 0 && ok;
}

static void trim(const char **s, const char **e)
{
    while (*s < *e && (**s == ' ' || **s == '\t')) (*s)++;
    while (*e > *s && ((*e)[-1] == ' ' || (*e)[-1] == '\t' || (*e)[-1] == '\r')) (*e)--;
}

/* A UTF-16 string of the caller's as UTF-8, to be freed; NULL stays NULL. */
static char *narrow(const uint16_t *wide)
{
    if (wide == NULL) return NULL;
    size_t n = 0, len;
    while (wide[n]) n++;
    char *text = convert("UTF-8", "UTF-16LE", (const char *)wide, n * 2, &len);
    if (text == NULL) return calloc(1, 1);
    text[len] = '\0';
    return text;
}

static int same(const char *s, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - s) == n && strncasecmp(s, name, n) == 0;
}

/* Where a key stands in the text: its whole line, and its value trimmed. The section's end is
 * set when the section exists (the end of its last non-blank line), else it stays NULL. */
typedef struct
{
    const char *line, *line_end;
    const char *value, *value_end;
    const char *section_end;
} ini_place;

static void ini_find(const char *text, const char *section, const char *key, ini_place *p)
{
    memset(p, 0, sizeof(*p));
    int inside = 0;
    for (const char *line = text; *line; )
    {
        const char *next = strchr(line, '\n');
        const char *end = next ? next : line + strlen(line);
        const char *s = line, *e = end;
        trim(&s, &e);
        if (s < e && *s == '[')
        {
            const char *close = memchr(s, ']', e - s);
            const char *ns = s + 1, *ne = close ? close : e;
            trim(&ns, &ne);
            inside = same(ns, ne, section);
            if (inside) p->section_end = end;
        }
        else if (inside && s < e)
        {
            p->section_end = end;
            const char *eq = memchr(s, '=', e - s);
            const char *ke = eq;
            if (*s != ';' && eq != NULL)
            {
                const char *ks = s;
                trim(&ks, &ke);
                if (same(ks, ke, key))
                {
                    p->line = line; p->line_end = end;
                    p->value = eq + 1; p->value_end = e;
                    trim(&p->value, &p->value_end);
                    return;
                }
            }
        }
        line = next ? next + 1 : end;
    }
}

static int profile_get(const char *section, const char *key, const char *def, uint16_t *buffer, int size, const char *path)
{
    if (buffer == NULL || size <= 0) return 0;
    ini_file f;
    ini_place p;
    const char *s = def ? def : "", *e = s + strlen(s);
    if (section != NULL && key != NULL && ini_load(path, &f))
    {
        ini_find(f.text, section, key, &p);
        if (p.line != NULL)
        {
            s = p.value; e = p.value_end;
            if (e - s >= 2 && *s == '"' && e[-1] == '"') { s++; e--; }
        }
    }
    else
        f.text = NULL;
    size_t n = 0;
    uint16_t *wide = (uint16_t *)convert("UTF-16LE", "UTF-8", s, e - s, &n);
    n = wide != NULL ? n / 2 : 0;
    if (n > (size_t)size - 1)
    {
        n = size - 1;
        if (n > 0 && (wide[n - 1] & 0xFC00) == 0xD800) n--;    /* no cut inside a surrogate pair */
    }
    if (n > 0) memcpy(buffer, wide, n * 2);
    buffer[n] = 0;
    free(wide);
    free(f.text);
    return (int)n;
}

static int profile_write(const char *section, const char *key, const char *value, const char *path)
{
    if (section == NULL || key == NULL || value == NULL) return 0;
    ini_file f;
    if (!ini_load(path, &f)) return 0;
    ini_place p;
    ini_find(f.text, section, key, &p);

    /* The text is rebuilt as: head, insert, tail. */
    size_t cut, resume;
    char *insert;
    size_t need = strlen(section) + strlen(key) + strlen(value) + 16;
    insert = malloc(need);
    if (p.line != NULL)
    {
        cut = p.line - f.text;
        resume = p.line_end - f.text;
        snprintf(insert, need, "%s=%s%s", key, value, (p.line_end > p.line && p.line_end[-1] == '\r') ? "\r" : "");
    }
    else if (p.section_end != NULL)
    {
        cut = resume = p.section_end - f.text;
        snprintf(insert, need, "\n%s=%s%s", key, value, (p.section_end[-1] == '\r') ? "\r" : "");
    }
    else
    {
        cut = resume = f.len;
        const char *sep = (f.len == 0 || f.text[f.len - 1] == '\n') ? "" : "\r\n";
        snprintf(insert, need, "%s[%s]\r\n%s=%s\r\n", sep, section, key, value);
    }
    size_t ilen = strlen(insert);
    ini_file out = { malloc(f.len + ilen + 1), 0, f.unicode };
    memcpy(out.text, f.text, cut);
    memcpy(out.text + cut, insert, ilen);
    memcpy(out.text + cut + ilen, f.text + resume, f.len - resume);
    out.len = f.len - (resume - cut) + ilen;
    out.text[out.len] = '\0';
    int ok = ini_save(path, &out);
    free(insert); free(out.text); free(f.text);
    return ok;
}

int GetPrivateProfileString(const uint16_t *section, const uint16_t *key, const uint16_t *def, uint16_t *buffer, int size, const uint16_t *path)
{
    char *s = narrow(section), *k = narrow(key), *d = narrow(def), *p = narrow(path);
    int n = profile_get(s, k, d, buffer, size, p ? p : "");
    free(s); free(k); free(d); free(p);
    return n;
}

int WritePrivateProfileString(const uint16_t *section, const uint16_t *key, const uint16_t *value, const uint16_t *path)
{
    char *s = narrow(section), *k = narrow(key), *v = narrow(value), *p = narrow(path);
    int ok = profile_write(s, k, v, p ? p : "");
    free(s); free(k); free(v); free(p);
    return ok;
}

/* ------------------------------------------------------------------ kernel32: the rest */

#define ES_CONTINUOUS 0x80000000u

static __thread uint32_t thread_state = ES_CONTINUOUS;

uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t previous = thread_state;
    if (flags & ES_CONTINUOUS) thread_state = flags;
    return previous;
}

/* No module's resources here: the dialogs keep their English captions. */
void *GetModuleHandle(const char *name)
{
    return NULL;
}

/* ------------------------------------------------------------------ user32 */

int LoadString(void *instance, uint32_t id, char *buffer, int size)
{
    if (buffer != NULL && size > 0) buffer[0] = '\0';
    return 0;
}

intptr_t SendMessage(void *window, int msg, intptr_t wp, intptr_t lp)
{
    return 0;
}

void *GetSystemMenu(void *window, int revert)
{
    return revert ? NULL : window;
}

int RemoveMenu(void *menu, int position, int flags)
{
    return 0;
}

intptr_t ShowWindow(void *window, int command)
{
    return 1;
}

int SetForegroundWindow(void *window)
{
    return 1;
}

/* Registered hot keys, as (window, id) pairs. */
typedef struct hotkey
{
    void *window;
    int id;
    struct hotkey *next;
} hotkey;

static hotkey *hotkeys = NULL;
static pthread_mutex_t hotkeys_lock = PTHREAD_MUTEX_INITIALIZER;

static hotkey **hotkey_find(void *window, int id)
{
    hotkey **h = &hotkeys;
    while (*h != NULL && !((*h)->window == window && (*h)->id == id)) h = &(*h)->next;
    return h;
}

int RegisterHotKey(void *window, int id, int modifiers, int key)
{
    pthread_mutex_lock(&hotkeys_lock);
    hotkey **h = hotkey_find(window, id);
    int ok = *h == NULL;
    if (ok)
    {
        *h = calloc(1, sizeof(hotkey));
        (*h)->window = window;
        (*h)->id = id;
    }
    pthread_mutex_unlock(&hotkeys_lock);
    return ok;
}

int UnregisterHotKey(void *window, int id)
{
    pthread_mutex_lock(&hotkeys_lock);
    hotkey **h = hotkey_find(window, id);
    hotkey *found = *h;
    if (found != NULL)
    {
        *h = found->next;
        free(found);
    }
    pthread_mutex_unlock(&hotkeys_lock);
    return found != NULL;
}

/* ------------------------------------------------------------------ gdi32 */

static intptr_t font_handles = 0;

/* The fonts themselves are read by GDI+ (libgdiplus); here only the count in the data. */
void *AddFontMemResourceEx(const unsigned char *data, uint32_t size, void *reserved, uint32_t *count)
{
    uint32_t fonts = 0;
    if (data != NULL && size >= 12)
    {
        if (memcmp(data, "ttcf", 4) == 0)
            fonts = (uint32_t)data[8] << 24 | (uint32_t)data[9] << 16 | (uint32_t)data[10] << 8 | data[11];
        else if (memcmp(data, "\0\1\0\0", 4) == 0 || memcmp(data, "OTTO", 4) == 0 || memcmp(data, "true", 4) == 0)
            fonts = 1;
    }
    if (count != NULL) *count = fonts;
    return fonts > 0 ? (void *)__sync_add_and_fetch(&font_handles, 1) : NULL;
}

/* ------------------------------------------------------------------ wininet */

#define INTERNET_CONNECTION_LAN 0x02
#define INTERNET_CONNECTION_OFFLINE 0x20

int InternetGetConnectedState(int *flags, int reserved)
{
    int connected = 0;
    struct ifaddrs *list, *i;
    if (getifaddrs(&list) == 0)
    {
        for (i = list; i != NULL; i = i->ifa_next)
            if ((i->ifa_flags & IFF_UP) && !(i->ifa_flags & IFF_LOOPBACK)) connected = 1;
        freeifaddrs(list);
    }
    if (flags != NULL) *flags = connected ? INTERNET_CONNECTION_LAN : INTERNET_CONNECTION_OFFLINE;
    return connected;
}
