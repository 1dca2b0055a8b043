/*
 * Occlusion shader parameters: a 2D center and an edge value.
 */
namespace Evtero.Graphics
{
    public struct OcclusionParameters
    {
        public Vector2D Center;
        public float Edge;
    }
}
