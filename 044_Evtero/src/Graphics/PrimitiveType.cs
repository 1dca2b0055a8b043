/*
 * Primitive topologies for drawing; Undefined, value 4, comes after the four real ones.
 */
namespace Evtero.Graphics
{
    public enum PrimitiveType
    {
        TriangleList = 0,
        TriangleStrip = 1,
        LineList = 2,
        LineStrip = 3,
        Undefined = 4,
    }
}
