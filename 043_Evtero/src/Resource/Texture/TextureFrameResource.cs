/*
 * Pairs a texture name with a source frame rectangle.
 */
namespace Evtero.Resource.Texture
{
    public struct TextureFrameResource
    {
        public string TextureName;
        public Rectangle SourceFrame;
    }
}
