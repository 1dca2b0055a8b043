/*
 * Links a body definition, a body id and a fixture list to a world and a node, all as signed
 * 4-byte indices.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsBodyBindingData
    {
        public int WorldIndex;
        public int BodyDefIndex;
        public int BodyIdIndex;
        public int BodyFixturesIndices;
        public int BodyNodeIndex;
    }
}
