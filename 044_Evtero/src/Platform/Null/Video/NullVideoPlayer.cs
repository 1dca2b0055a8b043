/*
 * Video player that does nothing: its methods are empty and it never raises its events. Its
 * read-only properties keep their defaults, while settable ones only store the value.
 * TryUpdateDataSource always refuses and GetFrame returns null, so callers see a player that never
 * has a frame.
 */
using Evtero.Video;
using System;

namespace Evtero.Platform.Null.Video {
    public class NullVideoPlayer : IVideoPlayer {
        public event Action<VideoPlayerError> MediaFailed;
        public event Action MediaEnded;
        public event Action FrameAvailable;

        public bool IsInitialized { get; }

        public VideoFrameFormat FrameFormat { get; }

        public int IncomingBitrate { get; }

        public Size IncomingResolution { get; }

        public Size FrameBounds { get; set; }

        public float Volume { get; set; }

        public long PlaybackPosition { get; set; }

        public long Duration { get; }

        public void Initialize() {

        }

        public void Deinitialize() {

        }

        public bool TryUpdateDataSource(VideoPlayerDataSource playerDataSource) {
            return false;
        }

        public void Play() {

        }

        public void Pause() {

        }

        public void Stop() {

        }

        public VideoPlayerFrame GetFrame() {
            return null;
        }

        public void Dispose() {

        }
    }
}
