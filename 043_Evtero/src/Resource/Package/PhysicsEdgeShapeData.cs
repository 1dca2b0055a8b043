/*
 * Edge shape record whose field order, Vertex1, Vertex2, Vertex0, Vertex3, is also its byte order,
 * so putting the fields in numeric order would change the format.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsEdgeShapeData
    {
        public Vector2D Vertex1;
        public Vector2D Vertex2;
        public Vector2D Vertex0;
        public Vector2D Vertex3;
        public int HasVertex0;
        public int HasVertex3;
    }
}
