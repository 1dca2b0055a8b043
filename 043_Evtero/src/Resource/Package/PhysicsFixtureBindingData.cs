/*
 * Four signed indices that tie a fixture definition and a fixture id to a shape given by ShapeType
 * and ShapeIndex.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsFixtureBindingData
    {
        public int FixtureDefIndex;
        public int FixtureIdIndex;
        public int ShapeType;
        public int ShapeIndex;
    }
}
