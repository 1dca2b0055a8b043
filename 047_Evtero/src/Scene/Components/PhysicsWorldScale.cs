/*
 * Per-axis scale and angle sign mapping physics values to scene values; the defaults leave them
 * unchanged.
 */
namespace Evtero.Scene.Components
{
    public class PhysicsWorldScale
    {
        public Vector2D Scale = Vector2D.One;
        public int AngleSign = 1;
    }
}
