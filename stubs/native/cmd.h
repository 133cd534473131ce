/* Shared by the native stand-ins: a file path given the Windows way, quoted for /bin/sh. */
#include <stdlib.h>
#include <string.h>

/* Returns a malloc'ed 'path' with each '\' made '/' and each ' escaped for the shell. */
static char *shell_path(const char *p)
{
    char *q = malloc(4 * strlen(p) + 3), *o = q;
    *o++ = '\'';
    for (; *p; p++) {
        if (*p == '\'') { memcpy(o, "'\\''", 4); o += 4; }
        else *o++ = *p == '\\' ? '/' : *p;
    }
    strcpy(o, "'");
    return q;
}
