/*
 * Texture size, color and a premultiplied flag, bundled as one value.
 */
namespace Evtero.Graphics
{
    public struct TextureDescription
    {
        public Size Size;

        public Color Color;

        public bool Premultiplied;
    }
}
