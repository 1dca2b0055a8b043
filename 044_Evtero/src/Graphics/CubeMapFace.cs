/*
 * Cube texture faces in +X, -X, +Y, -Y, +Z, -Z order, indices 0 to 5.
 */
namespace Evtero.Graphics
{
    public enum CubeMapFace
    {
        PositiveX = 0,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ,
    }
}
