/*
 * Adds the per-plane buffer sizes and the UV scale used for YUV textures.
 */
using System.Numerics;

namespace Evtero.Video {
    public class VideoDescriptionYuv : VideoDescription {
        public Size UBufferSize, VBufferSize, ABufferSize;

        public Vector2D UvTexCoordScale;
    }
}
