using System.Runtime.InteropServices;

namespace Evtero.Graphics
{
    /// <summary>
    /// Per-instance data of LayoutPosition2DTransformColorTexture: Position is
    /// x, y, width, height and TextureCoordinates u, v, du, dv of the quad.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPosition2DTransformColorTexture
    {
        public Vector4D Position;
        public Vector4D TextureCoordinates;
        public Vector2D Origin;
        public Matrix2D Transform;
        public Color Color;
    }
}
