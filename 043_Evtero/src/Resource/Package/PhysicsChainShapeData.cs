/*
 * Chain shape record holding a Loop flag and an index that locates its point list.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsChainShapeData
    {
        public int Loop;
        public int PointsIndices;
    }
}
