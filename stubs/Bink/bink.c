/* Stand-in for the Bink video library (libBinkAndroid.so) that 041's video decoder provider
   binds: a host that is not rebuilt. It has no Bink codec: a video opens as a blank one of the
   file's size, length and frame rate, read from its header through the engine's own I/O
   callbacks (the header's fields at their places in the file: a reading), and every frame is
   black (transparent where the file has an alpha plane). Frames advance at the file's rate; the
   sound system is accepted and there is no sound. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* The engine's structures (044's Video/Bink), field for field. */
typedef struct BINKIO BINKIO;
typedef uint64_t (*BINKIOREADHEADER)(BINKIO *io, int64_t offset, void *dest, uint64_t size);
typedef void (*BINKIOCLOSE)(BINKIO *io);
typedef int (*BINKIOOPEN)(BINKIO *io, void *key, uint32_t flags);
struct BINKIO {
    BINKIOREADHEADER ReadHeader;
    void *ReadFrame, *GetBufferSize, *SetInfo, *Idle;
    BINKIOCLOSE Close;
    void *BGControl, *bink, *callbacks[9], *align_ptrs[3];
    uint64_t BytesRead, BufSize, BufHighUsed, CurBufSize, CurBufUsed;
    uint32_t ReadError, DoingARead, Working, TotalTime, ForegroundTime, IdleTime, ThreadTime, Suspended, align[2];
    void *iodata;
};
typedef struct { uint64_t FileOffset; int64_t IOBufferSize; int32_t ForceRate, ForceRateDiv, Simulate; uint32_t TotTracks; void *TrackNums; BINKIOOPEN UserOpen; } BINK_OPEN_OPTIONS;
typedef struct { void *Buffer; int32_t Allocate; uint32_t BufferPitch; } BINKPLANE;
typedef struct { BINKPLANE YPlane, cRPlane, cBPlane, APlane, HPlane; } BINKFRAMEPLANESET;
typedef struct {
    int32_t TotalFrames;
    uint32_t YABufferWidth, YABufferHeight, cRcBBufferWidth, cRcBBufferHeight, FrameNum;
    BINKFRAMEPLANESET Frame1, Frame2, Frame3;
} BINKFRAMEBUFFERS;
typedef struct {
    uint32_t Width, Height, Frames, FrameNum, LastFrameNum, FrameRate, FrameRateDiv, ReadError, OpenFlags, BinkType,
        Size, FrameSize, SndSize, FrameChangePercent;
    int32_t NumTracks, NumRects;
    uint32_t soundon, videoon, needoi;
    int32_t closing, rects[4];
    float Matrix[16];
    uint64_t FileOffset, Highest1SecRate;
    BINKFRAMEBUFFERS *FrameBuffers;
} BINK;

/* An open video: the engine's view of it first, then the stand-in's own state. */
typedef struct {
    BINK bink;
    BINKFRAMEBUFFERS buffers;
    BINKIO io;
    double start, paused_at;
    int paused;
} VIDEO;

enum { HEADER_SIZE = 44, ALPHA_FLAG = 0x100000 };

static const char *last_error = "";

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static uint32_t field(const unsigned char *header, int offset)
{
    return header[offset] | header[offset + 1] << 8 | header[offset + 2] << 16 | (uint32_t)header[offset + 3] << 24;
}

static BINKPLANE plane(uint32_t width, uint32_t height, int value)
{
    BINKPLANE p = { malloc((size_t)width * height), 1, width };
    memset(p.Buffer, value, (size_t)width * height);
    return p;
}

int BinkSetSoundSystem2(void *open_func, void *param1, void *param2) { return open_func != NULL; }
void *BinkOpenSLES(void *param1, void *param2) { return NULL; }
const char *BinkGetError(void) { return last_error; }

void *BinkOpenWithOptions(void *key, BINK_OPEN_OPTIONS *options, unsigned flags)
{
    unsigned char header[HEADER_SIZE];
    VIDEO *video = calloc(1, sizeof(VIDEO));
    if (options == NULL || options->UserOpen == NULL || !options->UserOpen(&video->io, key, flags)) {
        last_error = "the video's file could not be opened";
        free(video);
        return NULL;
    }
    if (video->io.ReadHeader(&video->io, 0, header, HEADER_SIZE) < HEADER_SIZE
        || (memcmp(header, "BIK", 3) != 0 && memcmp(header, "KB2", 3) != 0)
        || field(header, 8) == 0 || field(header, 20) == 0 || field(header, 24) == 0) {
        last_error = "not a Bink video";
        free(video);
        return NULL;
    }
    BINK *bink = &video->bink;
    bink->Frames = field(header, 8);
    bink->Width = field(header, 20);
    bink->Height = field(header, 24);
    bink->FrameRate = field(header, 28);
    bink->FrameRateDiv = field(header, 32);
    bink->FrameNum = 1;
    bink->OpenFlags = flags;
    bink->videoon = 1;
    bink->FrameBuffers = &video->buffers;

    BINKFRAMEBUFFERS *buffers = &video->buffers;
    buffers->TotalFrames = 1;
    buffers->YABufferWidth = bink->Width;
    buffers->YABufferHeight = bink->Height;
    buffers->cRcBBufferWidth = (bink->Width + 1) / 2;
    buffers->cRcBBufferHeight = (bink->Height + 1) / 2;
    buffers->Frame1.YPlane = plane(bink->Width, bink->Height, 0);
    buffers->Frame1.cRPlane = plane(buffers->cRcBBufferWidth, buffers->cRcBBufferHeight, 128);
    buffers->Frame1.cBPlane = plane(buffers->cRcBBufferWidth, buffers->cRcBBufferHeight, 128);
    if (field(header, 36) & ALPHA_FLAG)
        buffers->Frame1.APlane = plane(bink->Width, bink->Height, 0);
    video->start = now();
    return video;
}

/* Every frame is the same blank one: decoding only records which frame was asked for. */
int BinkDoFrame(void *bnk) { ((BINK *)bnk)->LastFrameNum = ((BINK *)bnk)->FrameNum; return 0; }

void BinkNextFrame(void *bnk)
{
    BINK *bink = bnk;
    if (bink->FrameNum < bink->Frames)
        bink->FrameNum++;
}

/* Nonzero while the next frame is not yet due at the video's frame rate (frame n is shown n - 1 frames
   after the start), and while the video is paused. */
int BinkWait(void *bnk)
{
    VIDEO *video = bnk;
    if (video->paused)
        return 1;
    if (video->bink.FrameRate == 0 || video->bink.FrameRateDiv == 0)
        return 0;
    double due = video->start + (double)video->bink.FrameNum * video->bink.FrameRateDiv / video->bink.FrameRate;
    return now() < due;
}

void BinkClose(void *bnk)
{
    VIDEO *video = bnk;
    if (video == NULL)
        return;
    free(video->buffers.Frame1.YPlane.Buffer);
    free(video->buffers.Frame1.cRPlane.Buffer);
    free(video->buffers.Frame1.cBPlane.Buffer);
    free(video->buffers.Frame1.APlane.Buffer);
    if (video->io.Close != NULL)
        video->io.Close(&video->io);
    free(video);
}

int BinkPause(void *bnk, int pause)
{
    VIDEO *video = bnk;
    if (pause && !video->paused)
        video->paused_at = now();
    else if (!pause && video->paused)
        video->start += now() - video->paused_at;
    video->paused = pause != 0;
    return video->paused;
}

void BinkGoto(void *bnk, unsigned frame, int flags)
{
    VIDEO *video = bnk;
    if (frame < 1 || frame > video->bink.Frames)
        return;
    video->bink.FrameNum = frame;
    video->start = now() - (double)(frame - 1) * video->bink.FrameRateDiv / (video->bink.FrameRate ? video->bink.FrameRate : 1);
}

int BinkStartAsyncThread(int thread_index, void *param) { return 1; }
int BinkRequestStopAsyncThread(int thread_index) { return 1; }
int BinkWaitStopAsyncThread(int thread_index) { return 1; }
int BinkDoFrameAsync(void *bnk, int y_thread_index, int other_thread_index) { return BinkDoFrame(bnk) == 0; }
int BinkDoFrameAsyncWait(void *bnk, int timeout) { return 1; }
int BinkShouldSkip(void *bnk) { return 0; }
int BinkSetVolume(void *bnk, unsigned track_id, int volume) { return 1; }
