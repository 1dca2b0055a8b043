/*
 * Particle-layer record of seven 4-byte fields, 28 bytes in all; unlike ParticleLayerData2, its
 * ParticlesFlags is 4 bytes and it stores sprite and image name indices.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ParticleLayerDataLegacy
    {
        public uint EmitterIndex;
        public uint Capacity;
        public int ParticlesFlags;
        public uint SpriteNameIndex;
        public uint ImageNameIndex;
        public int BirthIndex;
        public int DeathIndex;
    }
}
