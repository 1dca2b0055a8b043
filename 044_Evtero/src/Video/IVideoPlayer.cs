/*
 * A disposable video player with a lifecycle that pairs Initialize with Deinitialize and is
 * reported by IsInitialized. It takes a data source, offers Play, Pause and Stop and returns
 * frames through GetFrame. Events report failures, the end of media and newly available frames.
 */
using System;

namespace Evtero.Video
{
    public interface IVideoPlayer : IDisposable
    {
        event Action<VideoPlayerError> MediaFailed;

        event Action MediaEnded;

        event Action FrameAvailable;

        Boolean IsInitialized { get; }

        VideoFrameFormat FrameFormat { get; }

        Int32 IncomingBitrate { get; }

        Size IncomingResolution { get; }

        Size FrameBounds { get; set; }

        Single Volume { get; set; }

        Int64 PlaybackPosition { get; set; }

        Int64 Duration { get; }

        void Initialize();

        void Deinitialize();

        /// <summary>
        /// The Boolean result reports whether the new data source was accepted.
        /// </summary>
        Boolean TryUpdateDataSource(VideoPlayerDataSource playerDataSource);

        void Play();

        void Pause();

        void Stop();

        VideoPlayerFrame GetFrame();
    }
}
