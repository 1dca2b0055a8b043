/* Stand-in for the Bink video library (libBinkAndroid.so) that 041's video decoder provider
   binds: a host that is not rebuilt. It has no Bink codec: the sound system is accepted, opening
   a video fails with an error that says so (the engine then has no decoder for it), and the calls
   on an open video are never reached. */
#include <stddef.h>

static const char *last_error = "";

int BinkSetSoundSystem2(void *open_func, void *param1, void *param2) { return open_func != NULL; }
void *BinkOpenSLES(void *param1, void *param2) { return NULL; }
const char *BinkGetError(void) { return last_error; }

void *BinkOpenWithOptions(void *key, void *options, unsigned flags)
{
    last_error = "no Bink decoder on this host";
    return NULL;
}

int BinkDoFrame(void *bnk) { return 0; }
void BinkNextFrame(void *bnk) { }
int BinkWait(void *bnk) { return 0; }
void BinkClose(void *bnk) { }
int BinkPause(void *bnk, int pause) { return pause; }
void BinkGoto(void *bnk, unsigned frame, int flags) { }
int BinkStartAsyncThread(int thread_index, void *param) { return 1; }
int BinkRequestStopAsyncThread(int thread_index) { return 1; }
int BinkWaitStopAsyncThread(int thread_index) { return 1; }
int BinkDoFrameAsync(void *bnk, int y_thread_index, int other_thread_index) { return 0; }
int BinkDoFrameAsyncWait(void *bnk, int timeout) { return 1; }
int BinkShouldSkip(void *bnk) { return 0; }
int BinkSetVolume(void *bnk, unsigned track_id, int volume) { return 0; }
