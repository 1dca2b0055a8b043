/*
 * Sprite sheet record holding a name index, a texture name index and an index that locates its
 * frame list.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SpriteSheetData
    {
        public uint NameIndex;
        public uint TextureNameIndex;
        public uint FramesIndicesIndex;
    }
}
