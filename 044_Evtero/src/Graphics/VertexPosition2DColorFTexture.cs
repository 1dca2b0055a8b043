using System.Runtime.InteropServices;

namespace Evtero.Graphics
{
    /// <summary>
    /// Vertex of LayoutPosition2DColorFTexture: the colour in floats.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPosition2DColorFTexture
    {
        public Vector2D Position;
        public Vector2D TextureCoordinates;
        public ColorF Color;
    }
}
