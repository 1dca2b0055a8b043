/*
 * Decodes frames without a caller-given frame number, unlike IVideoDecoder, and also sets volume
 * and pause.
 */
using System;

namespace Evtero.Video
{
    public interface IAudioSyncedVideoDecoder : IDisposable
    {
        VideoFrameRaw DecodeFrame();
        VideoDescription Description { get; }

        void SetVolume(Single volume);

        void SetPause(Boolean pause);
    }
}
