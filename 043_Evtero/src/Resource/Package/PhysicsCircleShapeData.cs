/*
 * Circle shape record holding a radius and a Vector2D position.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsCircleShapeData
    {
        public float Radius;
        public Vector2D Position;
    }
}
