/*
 * Plain data on a decoded stream: format, frame size, count, rate, alpha and buffer size.
 */
namespace Evtero.Video {
    public class VideoDescription {
        public VideoFrameFormat FrameFormat;
        public uint FrameWidth, FrameHeight;
        public uint TotalFrames;
        public float FrameRate;

        public bool Alpha, PremultAlpha;

        public Size FrameBufferSize;
    }
}
