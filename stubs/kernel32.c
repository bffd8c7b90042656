/* Stand-in for Windows' kernel32 on other systems, built as libkernel32.so beside
   002_makecode's makecode.exe. It holds only GetPrivateProfileString, the one call of
   kernel32 that a job makes (OperateIniFile.ReadIniData). */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Copies the value of key under [section] of the INI file at path into retVal, or def when
   there is none, at most size-1 characters and a terminating zero. Returns the number of
   characters copied. Names match without regard to case; a backslash in path is a separator. */
long long GetPrivateProfileString(const char *section, const char *key, const char *def,
                                  char *retVal, int size, const char *filePath)
{
    char path[4096], line[4096], *p, *eq;
    const char *value = def ? def : "";
    int in_section = 0;
    size_t n;
    FILE *f;

    snprintf(path, sizeof path, "%s", filePath);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        p = trim(line);
        if (*p == '[') {
            eq = strchr(p, ']');
            if (eq) {
                *eq = '\0';
                in_section = strcasecmp(trim(p + 1), section) == 0;
            }
        } else if (in_section && (eq = strchr(p, '=')) != NULL) {
            *eq = '\0';
            if (strcasecmp(trim(p), key) == 0) {
                value = trim(eq + 1);
                break;
            }
        }
    }
    n = strlen(value);
    if (n > (size_t)size - 1)
        n = (size_t)size - 1;
    memcpy(retVal, value, n);
    retVal[n] = '\0';
    if (f)
        fclose(f);
    return (long long)n;
}
