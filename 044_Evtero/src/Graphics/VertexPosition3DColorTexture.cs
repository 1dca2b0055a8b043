/*
 * Sequential layout keeps Position, TextureCoordinates and Color in this order in memory.
 */
using System.Runtime.InteropServices;

namespace Evtero.Graphics
{
    /// <summary>
    /// Vertex of LayoutPosition3DColorTexture.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPosition3DColorTexture
    {
        public Vector3D Position;
        public Vector2D TextureCoordinates;
        public Color Color;
    }
}
