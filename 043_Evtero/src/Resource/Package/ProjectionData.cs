/*
 * Projection record holding a mode, six bounds from Left to Far, and a Matrix4D transform stored
 * inline after them.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ProjectionData
    {
        public uint Mode;
        public float Left;
        public float Right;
        public float Top;
        public float Bottom;
        public float Near;
        public float Far;
        public Matrix4D Transform;
    }
}
