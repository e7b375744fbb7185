/*
 * Stand-in for the two INI functions of Windows' kernel32 that IniFile calls through
 * [DllImport("Kernel32")]: GetPrivateProfileString and WritePrivateProfileString. Built into
 * libKernel32.so beside each program, where Mono looks for "Kernel32". Strings arrive as UTF-8;
 * '\' in a path is taken as a folder separator.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

/* Whole file as a string, or NULL when it can't be read. */
static char *read_file(const char *path)
{
    char *p = unix_path(path), *data = NULL;
    FILE *f = fopen(p, "rb");
    free(p);
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(n + 1);
    data[fread(data, 1, n, f)] = 0;
    fclose(f);
    return data;
}

/* Compares s[0..n) with name, spaces around s ignored, case ignored. */
static int same_name(const char *s, size_t n, const char *name)
{
    while (n && isspace((unsigned char)*s)) { s++; n--; }
    while (n && isspace((unsigned char)s[n - 1])) n--;
    return strlen(name) == n && strncasecmp(s, name, n) == 0;
}

/* Line kinds: 1 section "[name]", 2 "key=value", 0 other. */
static int parse_line(const char *line, size_t len, const char **name, size_t *name_len,
                      const char **value, size_t *value_len)
{
    const char *end = line + len, *s = line, *eq;
    while (s < end && isspace((unsigned char)*s)) s++;
    if (s < end && *s == '[') {
        const char *close = memchr(s, ']', end - s);
        if (!close)
            return 0;
        *name = s + 1;
        *name_len = close - s - 1;
        return 1;
    }
    eq = memchr(s, '=', end - s);
    if (!eq)
        return 0;
    *name = s;
    *name_len = eq - s;
    s = eq + 1;
    while (s < end && isspace((unsigned char)*s)) s++;
    while (end > s && isspace((unsigned char)end[-1])) end--;
    *value = s;
    *value_len = end - s;
    return 2;
}

/* Finds the key's line in the section. Returns the line's start or NULL; *section_end is set to
   the end of the section's last key line (or of its header), or NULL when there is no section. */
static const char *find_key(const char *data, const char *section, const char *key,
                            const char **value, size_t *value_len, const char **section_end)
{
    const char *line = data, *name;
    size_t name_len;
    int in_section = 0;
    *section_end = NULL;
    while (*line) {
        size_t len = strcspn(line, "\n");
        size_t text_len = (len && line[len - 1] == '\r') ? len - 1 : len;
        int kind = parse_line(line, text_len, &name, &name_len, value, value_len);
        if (kind == 1) {
            in_section = same_name(name, name_len, section);
            if (in_section)
                *section_end = line + text_len;
        } else if (kind == 2 && in_section) {
            if (same_name(name, name_len, key))
                return line;
            *section_end = line + text_len;
        }
        line += len;
        if (*line == '\n')
            line++;
    }
    return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *path)
{
    char *data = read_file(path);
    const char *value = def ? def : "", *section_end;
    size_t value_len = strlen(value);
    if (size <= 0)
        return 0;
    if (data && !find_key(data, section, key, &value, &value_len, &section_end)) {
        value = def ? def : "";
        value_len = strlen(value);
    }
    if (value_len > (size_t)size - 1)
        value_len = size - 1;
    memcpy(buffer, value, value_len);
    buffer[value_len] = 0;
    free(data);
    return (int)value_len;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value,
                               const char *path)
{
    char *data = read_file(path), *p = unix_path(path);
    const char *old_value, *section_end, *line, *rest;
    size_t old_len;
    const char *nl;
    FILE *f;
    if (!data)
        data = strdup("");
    nl = strstr(data, "\r\n") ? "\r\n" : "\n";
    f = fopen(p, "wb");
    free(p);
    if (!f) {
        free(data);
        return 0;
    }
    line = find_key(data, section, key, &old_value, &old_len, &section_end);
    if (line) {
        /* Same line, new value: "key=" as written, then the value, then the line's ending. */
        const char *eq = strchr(line, '=');
        rest = line + strcspn(line, "\r\n");
        fwrite(data, 1, eq + 1 - data, f);
        fputs(value, f);
        fputs(rest, f);
    } else if (section_end) {
        fwrite(data, 1, section_end - data, f);
        fprintf(f, "%s%s=%s", nl, key, value);
        fputs(section_end, f);
    } else {
        size_t n = strlen(data);
        fputs(data, f);
        if (n && data[n - 1] != '\n')
            fputs(nl, f);
        fprintf(f, "[%s]%s%s=%s%s", section, nl, key, value, nl);
    }
    free(data);
    return fclose(f) == 0;
}
