/*
 * Bundles a texture with the frames cut from it and holds one reference on the texture for the
 * sheet's lifetime, taken at construction and released on dispose.
 */
using Evtero.Graphics;
using Evtero.Utils;

namespace Evtero.Sprite
{
    public class SpriteFrameSheet : DisposableResource
    {
        public readonly SpriteFrame[] FrameArray;
        public readonly Texture2D Texture;

        public readonly int FrameCount;
        public readonly double InverseFrameCount;

        public static SpriteFrameSheet Create(Texture2D texture)
        {
            // A single frame spanning the whole texture.
            var frameArray = new SpriteFrame[] { SpriteFrame.Create(texture.Width, texture.Height) };
            return new SpriteFrameSheet(texture, frameArray);
        }

        public SpriteFrameSheet(Texture2D texture, SpriteFrame[] frameArray)
        {
            Texture = texture;
            Texture.AddReference();

            FrameArray = frameArray;
            FrameCount = frameArray.Length;
            // An empty frame array leaves InverseFrameCount at zero instead of dividing by zero.
            if (frameArray.Length > 0)
            {
                InverseFrameCount = 1D / FrameCount;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Texture.Release();
            }

            base.Dispose(disposing);
        }
    }
}
