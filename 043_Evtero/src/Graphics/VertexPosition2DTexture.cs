using System.Runtime.InteropServices;

namespace Evtero.Graphics
{
    /// <summary>
    /// Vertex of LayoutPosition2DTexture.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPosition2DTexture
    {
        public Vector2D Position;
        public Vector2D TextureCoordinates;

        public VertexPosition2DTexture(Vector2D position, Vector2D textureCoordinates)
        {
            Position = position;
            TextureCoordinates = textureCoordinates;
        }
    }
}
