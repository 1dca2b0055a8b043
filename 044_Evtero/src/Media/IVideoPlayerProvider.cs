/*
 * Hands out an IVideoPlayer, taking no arguments at all.
 */
using Evtero.Video;

namespace Evtero.Media
{
    public interface IVideoPlayerProvider
    {
        IVideoPlayer GetVideoPlayer();
    }
}
