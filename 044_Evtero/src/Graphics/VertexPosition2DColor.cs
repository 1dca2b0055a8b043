/*
 * Sequential layout keeps Position and then Color in declaration order in memory, the order in
 * which the vertex data is laid out.
 */
using System.Runtime.InteropServices;

namespace Evtero.Graphics
{
    /// <summary>
    /// Vertex of LayoutPosition2DColor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPosition2DColor
    {
        public Vector2D Position;
        public Color Color;

        public VertexPosition2DColor(Vector2D position, Color color)
        {
            Position = position;
            Color = color;
        }
    }
}
