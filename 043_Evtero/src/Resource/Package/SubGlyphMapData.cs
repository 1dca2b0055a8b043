/*
 * Pairs a sub-glyph map name index with an index that locates its list of layer indices.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SubGlyphMapData
    {
        public uint NameIndex;
        public uint LayersIndicesIndex;
    }
}
