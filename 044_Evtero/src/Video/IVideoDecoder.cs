/*
 * A disposable decoder that returns a raw frame for a requested frame number.
 */
using System;

namespace Evtero.Video
{
    public interface IVideoDecoder : IDisposable
    {
        VideoFrameRaw DecodeFrame(Int32 frameNumber);
        VideoDescription Description { get; }
    }
}
