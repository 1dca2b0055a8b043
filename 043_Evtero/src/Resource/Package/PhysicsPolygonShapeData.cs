/*
 * Polygon shape with a radius, a Count and eight inline vertex slots; the record is the same size
 * whatever Count holds, so storing more than eight vertices would need a change of layout.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsPolygonShapeData
    {
        public float Radius;
        public int Count;
        public Vector2D Vertex0;
        public Vector2D Vertex1;
        public Vector2D Vertex2;
        public Vector2D Vertex3;
        public Vector2D Vertex4;
        public Vector2D Vertex5;
        public Vector2D Vertex6;
        public Vector2D Vertex7;
    }
}
