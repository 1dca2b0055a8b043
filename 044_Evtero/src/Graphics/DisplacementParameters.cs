/*
 * Groups two-dimensional vectors and a matrix into one plain value type with public fields.
 */
namespace Evtero.Graphics {
    public struct DisplacementParameters
    {
        public Vector2D TextureInverseDimension;
        public Vector2D Position;
        public Vector2D Origin;
        public Matrix2D Transform;
    }
}
