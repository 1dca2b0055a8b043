/*
 * Sequential layout fixes the memory order as Position, TextureCoordinates, Color, and element
 * offsets describing this vertex must follow that order; the constructor sets all three fields.
 */
using System.Runtime.InteropServices;

namespace Evtero.Graphics
{
    /// <summary>
    /// Vertex of LayoutPosition2DColorTexture.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPosition2DColorTexture
    {
        public Vector2D Position;
        public Vector2D TextureCoordinates;
        public Color Color;

        public VertexPosition2DColorTexture(Vector2D position, Vector2D textureCoordinates, Color color)
        {
            Position = position;
            TextureCoordinates = textureCoordinates;
            Color = color;
        }
    }
}
