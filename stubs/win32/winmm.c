/*
 * Stand-in for winmm.dll under Mono (libwinmm.so): mciSendString for the waveaudio
 * commands that RecordCore sends (open new type WAVEAudio alias A, record, pause,
 * resume, save A "path", close). There is no sound device: the recording is silence,
 * 11025 Hz 8-bit mono PCM, as long as the time spent recording (pauses left out).
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define MCIERR_UNRECOGNIZED_COMMAND 261
#define MCIERR_INVALID_DEVICE_NAME 263
#define MCIERR_MISSING_STRING_ARGUMENT 269
#define MCIERR_FILE_NOT_SAVED 286
#define MCIERR_DUPLICATE_ALIAS 289
#define MCIERR_OUT_OF_MEMORY 264

#define SAMPLE_RATE 11025
#define MAX_DEVICES 16
#define MAX_WORDS 16

enum { STOPPED, RECORDING, PAUSED };

struct device {
    int used;
    char alias[128];
    int state;
    double recorded;  /* seconds recorded before the current run */
    double started;   /* start of the current run */
};

static struct device devices[MAX_DEVICES];

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* Splits the command into words at runs of white space; "double quotes" keep spaces. */
static int split(char *s, char **words)
{
    int n = 0;
    while (*s && n < MAX_WORDS) {
        while (isspace((unsigned char)*s)) s++;
        if (!*s) break;
        if (*s == '"') {
            words[n++] = ++s;
            while (*s && *s != '"') s++;
        } else {
            words[n++] = s;
            while (*s && !isspace((unsigned char)*s)) s++;
        }
        if (*s) *s++ = '\0';
    }
    return n;
}

static struct device *find(const char *alias)
{
    for (int i = 0; i < MAX_DEVICES; i++)
        if (devices[i].used && strcasecmp(devices[i].alias, alias) == 0)
            return &devices[i];
    return NULL;
}

static double length(struct device *d)
{
    return d->recorded + (d->state == RECORDING ? now() - d->started : 0);
}

static void put32(unsigned char *p, unsigned v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }
static void put16(unsigned char *p, unsigned v) { p[0] = v; p[1] = v >> 8; }

static int save(struct device *d, char *path)
{
    unsigned samples = (unsigned)(length(d) * SAMPLE_RATE);
    unsigned char header[44], silence[4096];
    for (char *c = path; *c; c++)
        if (*c == '\\') *c = '/';
    FILE *f = fopen(path, "wb");
    if (!f) return MCIERR_FILE_NOT_SAVED;
    memcpy(header, "RIFF", 4); put32(header + 4, 36 + samples);
    memcpy(header + 8, "WAVEfmt ", 8); put32(header + 16, 16);
    put16(header + 20, 1); put16(header + 22, 1);             /* PCM, mono */
    put32(header + 24, SAMPLE_RATE); put32(header + 28, SAMPLE_RATE);
    put16(header + 32, 1); put16(header + 34, 8);             /* block align, bits */
    memcpy(header + 36, "data", 4); put32(header + 40, samples);
    memset(silence, 0x80, sizeof silence);
    int ok = fwrite(header, 1, sizeof header, f) == sizeof header;
    for (unsigned left = samples; ok && left > 0;) {
        unsigned n = left < sizeof silence ? left : sizeof silence;
        ok = fwrite(silence, 1, n, f) == n;
        left -= n;
    }
    if (fclose(f) != 0) ok = 0;
    return ok ? 0 : MCIERR_FILE_NOT_SAVED;
}

int mciSendString(const char *command, char *returnString, int returnLength, int callback)
{
    char buffer[1024];
    char *words[MAX_WORDS];
    (void)returnString; (void)returnLength; (void)callback;
    if (!command) return MCIERR_UNRECOGNIZED_COMMAND;
    snprintf(buffer, sizeof buffer, "%s", command);
    int n = split(buffer, words);
    if (n < 2) return MCIERR_UNRECOGNIZED_COMMAND;

    if (strcasecmp(words[0], "open") == 0) {
        const char *alias = NULL;
        for (int i = 1; i + 1 < n; i++)
            if (strcasecmp(words[i], "alias") == 0) alias = words[i + 1];
        if (!alias) return MCIERR_MISSING_STRING_ARGUMENT;
        if (find(alias)) return MCIERR_DUPLICATE_ALIAS;
        for (int i = 0; i < MAX_DEVICES; i++) {
            if (!devices[i].used) {
                memset(&devices[i], 0, sizeof devices[i]);
                devices[i].used = 1;
                snprintf(devices[i].alias, sizeof devices[i].alias, "%s", alias);
                return 0;
            }
        }
        return MCIERR_OUT_OF_MEMORY;
    }

    struct device *d = find(words[1]);
    if (!d) return MCIERR_INVALID_DEVICE_NAME;
    if (strcasecmp(words[0], "record") == 0 || strcasecmp(words[0], "resume") == 0) {
        if (d->state != RECORDING) {
            d->state = RECORDING;
            d->started = now();
        }
    } else if (strcasecmp(words[0], "pause") == 0) {
        if (d->state == RECORDING) {
            d->recorded = length(d);
            d->state = PAUSED;
        }
    } else if (strcasecmp(words[0], "save") == 0) {
        if (n < 3) return MCIERR_MISSING_STRING_ARGUMENT;
        return save(d, words[2]);
    } else if (strcasecmp(words[0], "close") == 0) {
        d->used = 0;
    } else {
        return MCIERR_UNRECOGNIZED_COMMAND;
    }
    return 0;
}
