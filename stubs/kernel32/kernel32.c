/*
 * Stand-in for the two functions of Windows' kernel32 that IniFile calls through DllImport,
 * GetPrivateProfileString and WritePrivateProfileString, over a real .ini file of [section]
 * and key=value lines. Built into libkernel32.so, where Mono looks for "kernel32".
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define LINE_LENGTH 4096

static char *trim(char *text)
{
    while (isspace((unsigned char)*text))
        text++;
    char *end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

/* The section's name when the line is a [section] line, else NULL; the line is changed. */
static char *section_name(char *line)
{
    char *text = trim(line);
    char *close = strchr(text, ']');
    if (*text != '[' || close == NULL)
        return NULL;
    *close = '\0';
    return trim(text + 1);
}

/* Whether the line is key=value for this key; the value is returned through value. */
static int is_key(const char *line, const char *key, char **value)
{
    char copy[LINE_LENGTH];
    snprintf(copy, sizeof copy, "%s", line);
    char *equals = strchr(copy, '=');
    if (equals == NULL)
        return 0;
    *equals = '\0';
    if (strcasecmp(trim(copy), key) != 0)
        return 0;
    if (value != NULL)
        *value = trim((char *)line + (equals - copy) + 1);
    return 1;
}

static void copy_out(char *out, int size, const char *text)
{
    if (size <= 0)
        return;
    snprintf(out, (size_t)size, "%s", text);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *out, int size,
                            const char *path)
{
    char line[LINE_LENGTH], copy[LINE_LENGTH];
    int in_section = 0;
    FILE *file = fopen(path, "r");
    copy_out(out, size, def != NULL ? def : "");
    if (file == NULL)
        return (int)strlen(out);
    while (fgets(line, sizeof line, file) != NULL) {
        char *value, *name;
        line[strcspn(line, "\r\n")] = '\0';
        if ((name = section_name(strcpy(copy, line))) != NULL)
            in_section = strcasecmp(name, section) == 0;
        else if (in_section && is_key(line, key, &value)) {
            copy_out(out, size, value);
            break;
        }
    }
    fclose(file);
    return (int)strlen(out);
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char **lines = NULL, line[LINE_LENGTH];
    int count = 0, section_end = -1, key_line = -1, in_section = 0;
    FILE *file = fopen(path, "r");
    while (file != NULL && fgets(line, sizeof line, file) != NULL) {
        char *name;
        line[strcspn(line, "\r\n")] = '\0';
        lines = realloc(lines, sizeof *lines * (count + 1));
        lines[count] = strdup(line);
        if ((name = section_name(line)) != NULL)
            in_section = strcasecmp(name, section) == 0;
        else if (in_section && key_line < 0 && is_key(lines[count], key, NULL))
            key_line = count;
        if (in_section && (name != NULL || *trim(line) != '\0'))
            section_end = count + 1;
        count++;
    }
    if (file != NULL)
        fclose(file);
    if ((file = fopen(path, "w")) == NULL)
        return 0;
    for (int index = 0; index <= count; index++) {
        if (index == section_end && key_line < 0)
            fprintf(file, "%s=%s\n", key, value != NULL ? value : "");
        if (index == count)
            break;
        if (index == key_line)
            fprintf(file, "%s=%s\n", key, value != NULL ? value : "");
        else
            fprintf(file, "%s\n", lines[index]);
        free(lines[index]);
    }
    if (section_end < 0)
        fprintf(file, "[%s]\n%s=%s\n", section, key, value != NULL ? value : "");
    free(lines);
    fclose(file);
    return 1;
}
