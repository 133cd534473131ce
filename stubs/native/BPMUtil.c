/* Stand-in for BPMUtil.dll (tempo of a sound file): sox decodes the file to raw 32-bit float mono at
   44100 Hz and Debian's bpm-tools `bpm` measures the tempo. */
#include <stdio.h>
#include "cmd.h"

static int handle;

void *CreateBPMUtil(void) { return &handle; }
void *DestroyBPMUtil(void *bpm) { return NULL; }

/* Tempo in beats per minute, 0 when sox cannot read the file (bpm alone would answer for no input). */
float GetBPMValue(void *bpm, const char *filename)
{
    char *p = shell_path(filename), *cmd = malloc(2 * strlen(p) + 100);
    float tempo = 0;
    sprintf(cmd, "soxi %s >/dev/null 2>&1 && sox %s -t raw -r 44100 -e float -c 1 - 2>/dev/null | bpm", p, p);
    FILE *f = popen(cmd, "r");
    if (f) {
        if (fscanf(f, "%f", &tempo) != 1) tempo = 0;
        pclose(f);
    }
    free(p);
    free(cmd);
    return tempo;
}
