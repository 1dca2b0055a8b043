/*
 * Pairs a polyline name index with an index that locates its list of line indices.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PolylineData
    {
        public uint NameIndex;
        public uint LinesIndicesIndex;
    }
}
