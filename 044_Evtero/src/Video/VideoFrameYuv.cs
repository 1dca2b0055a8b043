/*
 * Uploaded YUV frame: adds U, V and optional alpha textures, plus UV scale.
 */
using Evtero.Graphics;
using System.Numerics;

namespace Evtero.Video {
    public class VideoFrameYuv : VideoFrame {
        public Texture2D UTexture, VTexture, ATexture;

        public Vector2D UvCoordinateScale;
    }
}
