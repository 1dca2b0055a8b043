/*
 * Fixed-layout particle-layer record; with Pack = 4 its eight fields take 32 bytes, and the long
 * ParticlesFlags sits at offset 8.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ParticleLayerData2
    {
        public uint EmitterIndex;
        public uint Capacity;
        public long ParticlesFlags;
        public int BirthIndex;
        public int DeathIndex;
        public int KeyFramesIndicesIndex;
        public uint IndicesArrayIndex;
    }
}
