/*
 * Hands out a fresh NullVideoPlayer on every call, so default video playback does nothing.
 */
using Evtero.Graphics;
using Evtero.Platform.Null.Video;
using Evtero.Video;

namespace Evtero.Media {
    public class DefaultVideoPlayerProvider : IVideoPlayerProvider {
        public virtual IVideoPlayer GetVideoPlayer() => new NullVideoPlayer();
    }
}
