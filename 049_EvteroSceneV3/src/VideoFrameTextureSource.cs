/*
 * Forwards each non-null frame's texture to TextureReady subscribers. A null frame raises nothing.
 */
using System;
using Evtero.Graphics;
using Evtero.Video;

namespace Evtero.Scene.V3
{
    public class VideoFrameTextureSource : ITextureSource
    {
        public event Action<Texture2D> TextureReady;

        public void SetFrame(AbstractVideoFrame frame)
        {
            if (frame == null)
                return;
            TextureReady?.Invoke(frame.FrameTexture);
        }
    }
}
