/*
 * Base frame carrying the decoder frame number, which callers compare for caching.
 */
namespace Evtero.Video {
    public abstract class VideoFrame : AbstractVideoFrame {
        public int FrameNumber;
    }
}
