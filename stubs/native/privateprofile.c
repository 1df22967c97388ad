/*
 * Stand-in for the Windows kernel32 private-profile (INI file) API, for running under Mono on
 * Linux. It implements the three W functions common.IniFile calls, on UTF-16 strings, with the
 * Windows behaviour IniFile relies on: a null key lists the section's keys, a null section lists
 * the sections (each null-terminated, the list ended by a second null), a null value deletes a key,
 * a null key deletes a section, names compare case-insensitively and the file is created on the
 * first write. A UTF-16 file (with BOM) stays UTF-16, any other file is read and written as UTF-8.
 * common.dll.config maps "kernel32.dll" to this library.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

/* key == NULL: a line without '=' kept as it is, in value */
typedef struct { wchar16 *key; wchar16 *value; } entry;
typedef struct { wchar16 *name; entry *entries; int count; } section;
typedef struct { section *sections; int count; int utf16; } inifile;

static size_t wlen(const wchar16 *s) { size_t n = 0; while (s[n]) n++; return n; }

static wchar16 *wdup(const wchar16 *s, size_t n)
{
    wchar16 *d = malloc((n + 1) * sizeof(wchar16));
    memcpy(d, s, n * sizeof(wchar16));
    d[n] = 0;
    return d;
}

static int is_space(wchar16 c) { return c == ' ' || c == '\t' || c == '\r' || c == '\n'; }

/* copy of s[0..n) without surrounding blanks */
static wchar16 *wtrim(const wchar16 *s, size_t n)
{
    while (n > 0 && is_space(*s)) { s++; n--; }
    while (n > 0 && is_space(s[n - 1])) n--;
    return wdup(s, n);
}

static wchar16 fold(wchar16 c) { return (c >= 'A' && c <= 'Z') ? (wchar16)(c + 32) : c; }

static int wieq(const wchar16 *a, const wchar16 *b)
{
    while (*a && fold(*a) == fold(*b)) { a++; b++; }
    return fold(*a) == fold(*b);
}

static char *to_utf8(const wchar16 *s, size_t n, size_t *outLen)
{
    char *out = malloc(n * 3 + 1);
    size_t o = 0;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | (c >> 6)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | (c >> 12)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | (c >> 18)); out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    if (outLen) *outLen = o;
    return out;
}

static wchar16 *from_utf8(const unsigned char *s, size_t n, size_t *outLen)
{
    wchar16 *out = malloc((n + 1) * sizeof(wchar16));
    size_t o = 0;
    for (size_t i = 0; i < n;) {
        uint32_t c = s[i];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c = extra == 3 ? c & 0x07 : extra == 2 ? c & 0x0F : extra == 1 ? c & 0x1F : c;
        i++;
        for (int k = 0; k < extra && i < n; k++, i++) c = (c << 6) | (s[i] & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            out[o++] = (wchar16)(0xD800 + (c >> 10));
            out[o++] = (wchar16)(0xDC00 + (c & 0x3FF));
        } else {
            out[o++] = (wchar16)c;
        }
    }
    out[o] = 0;
    *outLen = o;
    return out;
}

static void add_entry(section *sec, wchar16 *key, wchar16 *value)
{
    sec->entries = realloc(sec->entries, (sec->count + 1) * sizeof(entry));
    sec->entries[sec->count].key = key;
    sec->entries[sec->count].value = value;
    sec->count++;
}

static section *add_section(inifile *ini, wchar16 *name)
{
    ini->sections = realloc(ini->sections, (ini->count + 1) * sizeof(section));
    section *sec = &ini->sections[ini->count++];
    sec->name = name;
    sec->entries = NULL;
    sec->count = 0;
    return sec;
}

static void load(const wchar16 *fileName, inifile *ini)
{
    memset(ini, 0, sizeof(*ini));
    char *path = to_utf8(fileName, wlen(fileName), NULL);
    FILE *f = fopen(path, "rb");
    free(path);
    if (!f) return;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *bytes = malloc(size + 2);
    size_t got = fread(bytes, 1, size, f);
    fclose(f);

    wchar16 *text;
    size_t n;
    if (got >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE) {
        ini->utf16 = 1;
        n = (got - 2) / 2;
        text = malloc((n + 1) * sizeof(wchar16));
        for (size_t i = 0; i < n; i++) text[i] = (wchar16)(bytes[2 + 2 * i] | (bytes[3 + 2 * i] << 8));
        text[n] = 0;
    } else {
        size_t skip = (got >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF) ? 3 : 0;
        text = from_utf8(bytes + skip, got - skip, &n);
    }
    free(bytes);

    section *current = NULL;
    size_t start = 0;
    for (size_t i = 0; i <= n; i++) {
        if (i < n && text[i] != '\n') continue;
        wchar16 *line = wtrim(text + start, i - start);
        start = i + 1;
        size_t len = wlen(line);
        wchar16 *close = NULL;
        for (size_t k = 0; k < len; k++) if (line[k] == ']') { close = line + k; }
        if (len > 0 && line[0] == '[' && close) {
            current = add_section(ini, wtrim(line + 1, close - line - 1));
        } else if (len > 0 && current && line[0] != ';') {
            size_t eq = 0;
            while (eq < len && line[eq] != '=') eq++;
            if (eq < len) add_entry(current, wtrim(line, eq), wtrim(line + eq + 1, len - eq - 1));
            else add_entry(current, NULL, wdup(line, len));
        }
        free(line);
    }
    free(text);
}

static void release(inifile *ini)
{
    for (int s = 0; s < ini->count; s++) {
        for (int e = 0; e < ini->sections[s].count; e++) {
            free(ini->sections[s].entries[e].key);
            free(ini->sections[s].entries[e].value);
        }
        free(ini->sections[s].entries);
        free(ini->sections[s].name);
    }
    free(ini->sections);
}

static void append(wchar16 **buf, size_t *len, size_t *cap, const wchar16 *s, size_t n)
{
    if (*len + n + 1 > *cap) {
        *cap = (*len + n + 1) * 2;
        *buf = realloc(*buf, *cap * sizeof(wchar16));
    }
    memcpy(*buf + *len, s, n * sizeof(wchar16));
    *len += n;
}

static int save(const wchar16 *fileName, inifile *ini)
{
    static const wchar16 open[] = { '[' }, close[] = { ']', '\r', '\n' }, eq[] = { '=' }, eol[] = { '\r', '\n' };
    wchar16 *text = NULL;
    size_t len = 0, cap = 0;
    for (int s = 0; s < ini->count; s++) {
        section *sec = &ini->sections[s];
        append(&text, &len, &cap, open, 1);
        append(&text, &len, &cap, sec->name, wlen(sec->name));
        append(&text, &len, &cap, close, 3);
        for (int e = 0; e < sec->count; e++) {
            if (sec->entries[e].key) {
                append(&text, &len, &cap, sec->entries[e].key, wlen(sec->entries[e].key));
                append(&text, &len, &cap, eq, 1);
            }
            append(&text, &len, &cap, sec->entries[e].value, wlen(sec->entries[e].value));
            append(&text, &len, &cap, eol, 2);
        }
    }
    char *path = to_utf8(fileName, wlen(fileName), NULL);
    FILE *f = fopen(path, "wb");
    free(path);
    if (!f) { free(text); return 0; }
    if (ini->utf16) {
        fputc(0xFF, f);
        fputc(0xFE, f);
        for (size_t i = 0; i < len; i++) { fputc(text[i] & 0xFF, f); fputc(text[i] >> 8, f); }
    } else if (len > 0) {
        size_t n;
        char *utf8 = to_utf8(text, len, &n);
        fwrite(utf8, 1, n, f);
        free(utf8);
    }
    fclose(f);
    free(text);
    return 1;
}

static section *find_section(inifile *ini, const wchar16 *name)
{
    for (int s = 0; s < ini->count; s++) if (wieq(ini->sections[s].name, name)) return &ini->sections[s];
    return NULL;
}

static int find_key(section *sec, const wchar16 *key)
{
    for (int e = 0; sec && e < sec->count; e++) {
        if (sec->entries[e].key && wieq(sec->entries[e].key, key)) return e;
    }
    return -1;
}

/* copies one string, truncated to the buffer; returns the characters copied */
static int copy_string(wchar16 *buf, uint32_t size, const wchar16 *s, size_t n)
{
    if (n >= size) n = size - 1;
    memcpy(buf, s, n * sizeof(wchar16));
    buf[n] = 0;
    return (int)n;
}

/* appends one string of a double-null ended list; returns 0 once the buffer is full */
static int copy_list_item(wchar16 *buf, uint32_t size, size_t *pos, const wchar16 *a)
{
    size_t na = wlen(a), need = na + 1;
    if (*pos + need + 1 > size) {
        buf[size - 2] = 0;
        buf[size - 1] = 0;
        *pos = size - 2;
        return 0;
    }
    memcpy(buf + *pos, a, na * sizeof(wchar16));
    *pos += need;
    buf[*pos - 1] = 0;
    buf[*pos] = 0;
    return 1;
}

int GetPrivateProfileStringW(const wchar16 *appName, const wchar16 *keyName, const wchar16 *defaultValue,
                             wchar16 *buf, uint32_t size, const wchar16 *fileName)
{
    if (!buf || size < 2) return 0;
    inifile ini;
    load(fileName, &ini);
    size_t pos = 0;
    int result;
    buf[0] = buf[1] = 0;
    if (!appName) {
        for (int s = 0; s < ini.count && copy_list_item(buf, size, &pos, ini.sections[s].name); s++) {}
        result = (int)pos;
    } else if (!keyName) {
        section *sec = find_section(&ini, appName);
        for (int e = 0; sec && e < sec->count; e++) {
            if (sec->entries[e].key && !copy_list_item(buf, size, &pos, sec->entries[e].key)) break;
        }
        result = (int)pos;
    } else {
        section *sec = find_section(&ini, appName);
        int e = find_key(sec, keyName);
        const wchar16 *value = e >= 0 ? sec->entries[e].value : defaultValue;
        static const wchar16 empty[] = { 0 };
        size_t n = value ? wlen(value) : 0;
        if (e >= 0 && n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0]) {
            value++;
            n -= 2;
        }
        result = copy_string(buf, size, value ? value : empty, n);
    }
    release(&ini);
    return result;
}

int GetPrivateProfileSectionNamesW(wchar16 *buf, uint32_t size, const wchar16 *fileName)
{
    return GetPrivateProfileStringW(NULL, NULL, NULL, buf, size, fileName);
}

int WritePrivateProfileStringW(const wchar16 *appName, const wchar16 *keyName, const wchar16 *value,
                               const wchar16 *fileName)
{
    if (!appName || !fileName) return 0;
    inifile ini;
    load(fileName, &ini);
    section *sec = find_section(&ini, appName);
    int changed = 1;
    if (!keyName) {
        if (sec) {
            int index = (int)(sec - ini.sections);
            section removed = *sec;
            memmove(sec, sec + 1, (ini.count - index - 1) * sizeof(section));
            ini.count--;
            for (int e = 0; e < removed.count; e++) { free(removed.entries[e].key); free(removed.entries[e].value); }
            free(removed.entries);
            free(removed.name);
        } else {
            changed = 0;
        }
    } else {
        int e = find_key(sec, keyName);
        if (!value) {
            if (e >= 0) {
                free(sec->entries[e].key);
                free(sec->entries[e].value);
                memmove(&sec->entries[e], &sec->entries[e + 1], (sec->count - e - 1) * sizeof(entry));
                sec->count--;
            } else {
                changed = 0;
            }
        } else if (e >= 0) {
            free(sec->entries[e].value);
            sec->entries[e].value = wdup(value, wlen(value));
        } else {
            if (!sec) sec = add_section(&ini, wdup(appName, wlen(appName)));
            add_entry(sec, wdup(keyName, wlen(keyName)), wdup(value, wlen(value)));
        }
    }
    int ok = changed ? save(fileName, &ini) : 1;
    release(&ini);
    return ok;
}
