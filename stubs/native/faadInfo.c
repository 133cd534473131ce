/* Stand-in for faadInfo.dll (tags, length and decoding of AAC .m4a files): hands on to Debian's faad,
   reading what `faad -i` prints and decoding with `faad -o`. */
#include <stdio.h>
#include "cmd.h"

#define FIELD 256 /* the callers' StringBuilders hold at least 256 chars */

typedef struct {
    char title[FIELD], artist[FIELD], genre[FIELD], track[FIELD];
    int tempo;
    float duration;
} faad_info;

void *CreateFaadInfo(void) { return calloc(1, sizeof(faad_info)); }
void *DestroyFaadInfo(faad_info *f) { free(f); return NULL; }

/* faad prints a tag as "<label>   :   <value>"; copies the value when the line has this label. */
static int tag(const char *line, const char *label, char *dst)
{
    size_t n = strlen(label);
    if (strncmp(line, label, n)) return 0;
    for (line += n; *line == ' '; line++) ;
    if (*line++ != ':') return 0;
    while (*line == ' ') line++;
    snprintf(dst, FIELD, "%.*s", (int)strcspn(line, "\r\n"), line);
    return 1;
}

/* Reads the tags and length of the file; returns its tempo tag (0 when it has none). */
int GetFaadEntryInfo(faad_info *f, const char *filename)
{
    char *p = shell_path(filename), *cmd = malloc(strlen(p) + 40), line[1024], v[FIELD];
    long rate = 0, samples = 0;
    int hi, lo;
    memset(f, 0, sizeof *f);
    sprintf(cmd, "faad -i %s 2>&1 >/dev/null", p);
    FILE *in = popen(cmd, "r");
    while (in && fgets(line, sizeof line, in)) {
        sscanf(line, "Samplerate: %ld", &rate);
        sscanf(line, "Total samples: %ld", &samples);
        tag(line, "Title", f->title);
        tag(line, "Artist", f->artist);
        tag(line, "Genre", f->genre);        /* genre by number (gnre) */
        tag(line, "'\xa9" "gen'", f->genre); /* genre as text */
        if (tag(line, "Track", f->track)) f->track[strcspn(f->track, "/")] = 0;
        if (tag(line, "BPM", v)) /* two bytes, printed "high/low" */
            f->tempo = sscanf(v, "%d/%d", &hi, &lo) == 2 ? hi * 256 + lo : atoi(v);
    }
    if (in) pclose(in);
    if (rate > 0) f->duration = (float)samples / rate;
    free(p);
    free(cmd);
    return f->tempo;
}

/* Decodes the file to "<file without extension>.wav"; returns faad's exit status (0 = done). */
int ConvertFAADToWave(faad_info *f, const char *filename)
{
    char *out = malloc(strlen(filename) + 5), *dot;
    strcpy(out, filename);
    for (dot = out; *dot; dot++) if (*dot == '\\') *dot = '/';
    if ((dot = strrchr(out, '.')) && !strchr(dot, '/')) *dot = 0;
    strcat(out, ".wav");
    char *po = shell_path(out), *pi = shell_path(filename), *cmd = malloc(strlen(po) + strlen(pi) + 40);
    sprintf(cmd, "faad -q -o %s %s >/dev/null 2>&1", po, pi);
    int rc = system(cmd);
    free(out); free(po); free(pi); free(cmd);
    return rc == -1 ? -1 : WEXITSTATUS(rc);
}

/* Each getter fills the caller's buffer and also returns an allocated copy (Mono frees it). */
static char *give(const char *v, char *buf)
{
    if (buf) strcpy(buf, v);
    return strdup(v);
}
char *GetFaadTitle(faad_info *f, char *buf) { return give(f->title, buf); }
char *GetFaadArtist(faad_info *f, char *buf) { return give(f->artist, buf); }
char *GetFaadGenre(faad_info *f, char *buf) { return give(f->genre, buf); }
char *GetFaadTrack(faad_info *f, char *buf) { return give(f->track, buf); }

/* Length in seconds. */
float GetFaadDuration(faad_info *f) { return f->duration; }
