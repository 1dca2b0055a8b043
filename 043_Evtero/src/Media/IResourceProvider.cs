/*
 * Parses a stream into a bitmap font resource, a sprite resource or a polyline sheet; the stream's
 * format is left to the implementer.
 */
using Evtero.Resource.BitmapFont;
using Evtero.Resource.Sprite;
using System.IO;
using Evtero.Resource.Mesh;
using Evtero.Resource.Texture;
using Evtero.Polyline;

namespace Evtero.Media
{
    public interface IResourceProvider
    {
        BitmapFontResource GetBitmapFontResource(Stream stream);
        SpriteResource GetSpriteResource(Stream stream);
        PolylineSheet GetPolylineSheet(Stream stream);
    }
}
