/*
 * Sprite frame holding an offset, a source rectangle, dimensions and a nine-patch rectangle, in
 * fixed sequential order.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Sprite
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SpriteFrameResource
    {
        public Point Offset;
        public Rectangle SourceRectangle;
        public Size Dimension;
        public Rectangle NinePatch;
    }
}
