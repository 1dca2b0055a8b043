/*
 * Mask placement for shaders: texture coordinates and their scale, position, origin and a 2D
 * matrix.
 */
namespace Evtero.Graphics
{
    public struct MaskParameters
    {
        public Vector2D MaskTexCoord;
        public Vector2D MaskTexCoordScale;
        public Vector2D MaskPosition;
        public Vector2D MaskOrigin;
        public Matrix2D MaskMatrix;
    }
}
