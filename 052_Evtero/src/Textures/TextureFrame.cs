/*
 * Pairs a texture with a source rectangle and holds a reference on the texture from construction
 * until it is disposed, when the reference is released.
 */
using Evtero.Graphics;
using static Evtero.Utils.DisposableExtension;

namespace Evtero.Textures
{
    public class TextureFrame : DisposableResource
    {
        public readonly Texture2D Texture;
        public readonly Rectangle SourceRectangle;

        public TextureFrame(Texture2D texture, Rectangle sourceRectangle)
        {
            Texture = texture;
            Texture.AddReference();

            SourceRectangle = sourceRectangle;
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
