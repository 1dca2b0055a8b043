/*
 * Texture option record holding a name index, a uint Flags field and an index that locates its
 * data list.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TextureOptionData
    {
        public uint NameIndex;
        public uint Flags;
        public uint DataIndicesIndex;
    }
}
