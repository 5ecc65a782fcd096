/*
 * Stand-in for Windows' kernel32 ini-file calls, used only by the tests on Linux.
 *
 * util/Config.cs declares GetPrivateProfileString and WritePrivateProfileString from "kernel32";
 * Mono finds this library, built as libkernel32.so beside the assembly, in its place (CharSet.Auto
 * strings arrive as UTF-8). It keeps a plain ini file at the path it is given, as Windows does:
 * "[section]" lines and "key=value" lines, names matched without regard to ASCII case, blanks
 * around names and values ignored. Calls are serialized, as Windows does, so that a reader on one
 * thread never sees the file half rewritten by another. No other kernel32 call is here.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <pthread.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The whole file as one string, "" when there is none; the caller frees it. */
static char *load(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n = 0;
    char *text;
    if (f) { fseek(f, 0, SEEK_END); n = ftell(f); rewind(f); }
    text = malloc(n + 1);
    if (f) { n = fread(text, 1, n, f); fclose(f); }
    text[n] = 0;
    return text;
}

static int same(const char *s, const char *end, const char *name)
{
    while (end > s && (end[-1] == ' ' || end[-1] == '\t')) end--;
    return strlen(name) == (size_t)(end - s) && strncasecmp(s, name, end - s) == 0;
}

/* Where the key stands in the text of the file. */
struct spot {
    const char *line, *next;       /* the key's line and the line after it; NULL when absent */
    const char *value, *value_end; /* its value, without the blanks around it */
    const char *insert;            /* after the section's last key line; NULL when no such section */
};

static struct spot find(const char *text, const char *section, const char *key)
{
    struct spot s = { 0 };
    int in = 0;
    const char *p = text;
    while (*p) {
        const char *end = p + strcspn(p, "\r\n"), *next = end, *a = p + strspn(p, " \t"), *eq;
        if (*next == '\r') next++;
        if (*next == '\n') next++;
        if (*a == '[') {
            const char *close = memchr(a, ']', end - a);
            in = close && same(a + 1 + strspn(a + 1, " \t"), close, section);
            if (in) s.insert = next;
        } else if (in && (eq = memchr(a, '=', end - a))) {
            if (!s.line && same(a, eq, key)) {
                s.line = p;
                s.next = next;
                s.value = eq + 1 + strspn(eq + 1, " \t");
                s.value_end = end;
                while (s.value_end > s.value && (s.value_end[-1] == ' ' || s.value_end[-1] == '\t')) s.value_end--;
            }
            s.insert = next;
        }
        p = next;
    }
    return s;
}

/* Copies the key's value, or def when the key or the file is absent, into out, cut to size - 1
 * bytes (not inside a UTF-8 character) and ended with a 0; returns the bytes copied. */
long GetPrivateProfileString(const char *section, const char *key, const char *def, char *out, int size, const char *path)
{
    pthread_mutex_lock(&lock);
    char *text = load(path);
    struct spot s = find(text, section, key);
    const char *v = s.line ? s.value : def ? def : "";
    size_t n = s.line ? (size_t)(s.value_end - s.value) : strlen(v);
    if (n > (size_t)size - 1) {
        n = size - 1;
        while (n > 0 && (v[n] & 0xC0) == 0x80) n--;
    }
    memcpy(out, v, n);
    out[n] = 0;
    free(text);
    pthread_mutex_unlock(&lock);
    return (long)n;
}

/* Sets the key's line to key=val (val NULL drops the line), adding the key at the end of its
 * section, or the section at the end of the file, when absent; creates the file. Returns nonzero
 * on success. */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    pthread_mutex_lock(&lock);
    char *text = load(path);
    struct spot s = find(text, section, key);
    const char *at = s.line ? s.line : s.insert ? s.insert : text + strlen(text);
    FILE *f = fopen(path, "wb");
    long ok = 0;
    if (f) {
        fwrite(text, 1, at - text, f);
        if (val) {
            if (at > text && at[-1] != '\n') fputs("\r\n", f);
            if (!s.line && !s.insert) fprintf(f, "[%s]\r\n", section);
            fprintf(f, "%s=%s\r\n", key, val);
        }
        fputs(s.line ? s.next : at, f);
        ok = fclose(f) == 0;
    }
    free(text);
    pthread_mutex_unlock(&lock);
    return ok;
}
