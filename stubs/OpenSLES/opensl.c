/* Stand-in for the OpenSL ES wrapper (libOpenSLAndroid.so) that 041's audio device binds: the
   stand-in device's audio output, which has no speaker. A player plays the buffer it is given in
   real time (its length at the player's format), paused and stopped as told; the pulling device
   sees the buffer finish when that time has passed. */
#include <stdlib.h>
#include <time.h>

enum { OK = 0, PARAMETER_INVALID = 2 };
enum { STOPPED = 1, PAUSED = 2, PLAYING = 3 };
enum { BUFFER_FINISH = 4, BUFFER_OK = 5 };

typedef struct {
    double bytes_per_second;
    int state;
    int has_buffer;
    double remaining; /* seconds of the buffer left while not playing */
    double ends;      /* when the buffer ends while playing */
} player;

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void hold(player *p)
{
    if (p->state == PLAYING && p->has_buffer) {
        p->remaining = p->ends - now();
        if (p->remaining < 0)
            p->remaining = 0;
    }
}

int CreateEngine(void **engine) { *engine = malloc(1); return *engine ? OK : PARAMETER_INVALID; }
void EngineDone(void *engine) { free(engine); }

int CreatePlayer(void *engine, player **out, int channels, int bits_per_sample, int sample_rate_millihertz)
{
    player *p = calloc(1, sizeof(player));
    if (!p || channels <= 0 || bits_per_sample <= 0 || sample_rate_millihertz <= 0) {
        free(p);
        *out = NULL;
        return PARAMETER_INVALID;
    }
    p->bytes_per_second = channels * (bits_per_sample / 8.0) * (sample_rate_millihertz / 1000.0);
    p->state = STOPPED;
    *out = p;
    return OK;
}

void PlayerDone(player *p) { free(p); }

int Play(player *p)
{
    if (p->state != PLAYING && p->has_buffer)
        p->ends = now() + p->remaining;
    p->state = PLAYING;
    return OK;
}

int Pause(player *p) { hold(p); p->state = PAUSED; return OK; }
int Stop(player *p) { p->state = STOPPED; p->has_buffer = 0; return OK; }
int GetPlayerState(player *p, int *state) { *state = p->state; return OK; }

int GetBufferState(player *p, int *state)
{
    int left = p->has_buffer && (p->state == PLAYING ? now() < p->ends : p->remaining > 0);
    *state = left ? BUFFER_OK : BUFFER_FINISH;
    return OK;
}

int SetVolume(player *p, short level) { return OK; }
int SetStereoPosition(player *p, short position) { return OK; }

int SetBuffer(player *p, void *buffer, int size)
{
    p->has_buffer = 1;
    p->remaining = size / p->bytes_per_second;
    p->ends = now() + p->remaining;
    return OK;
}

int RegisterCallback(player *p, void *callback, void *instance) { return OK; }
int ClearQueue(player *p) { p->has_buffer = 0; p->remaining = 0; return OK; }
int RegisterFinishBufferCallback(player *p) { return OK; }
