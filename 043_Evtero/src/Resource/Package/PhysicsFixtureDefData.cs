/*
 * Fixture density, friction, restitution, a sensor flag and three collision-filter values, each a
 * 4-byte field, 28 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsFixtureDefData
    {
        public float Density;
        public int Sensor;
        public float Friction;
        public float Restitution;
        public int FilterCategoryBits;
        public int FilterMaskBits;
        public int FilterGroupIndex;
    }
}
