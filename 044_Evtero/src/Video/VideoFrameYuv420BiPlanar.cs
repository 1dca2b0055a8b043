/*
 * Player frame that carries one UV texture in addition to its frame texture.
 */
using Evtero.Graphics;

namespace Evtero.Video {
    public class VideoFrameYuv420BiPlanar : VideoPlayerFrame {
        public Texture2D UVTexture;
    }
}
