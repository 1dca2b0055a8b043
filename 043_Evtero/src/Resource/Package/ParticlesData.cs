/*
 * Eight-byte record that pairs a name index with an index locating a list of layer indices.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ParticlesData
    {
        public uint NameIndex;
        public uint LayersIndicesIndex;
    }
}
