/*
 * One mask unit: inverse texture size, position, origin and transform.
 */
namespace Evtero.Graphics
{
    public struct MaskUnitParameters
    {
        public Vector2D TextureInverseDimension;
        public Vector2D Position;
        public Vector2D Origin;
        public Matrix2D Transform;
    }
}
