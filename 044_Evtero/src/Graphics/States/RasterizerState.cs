/*
 * Abstract device object that keeps, read-only, the rasterizer description it was created with for
 * derived types.
 */
namespace Evtero.Graphics.States
{
    public abstract class RasterizerState : GraphicsObject
    {
        public readonly RasterizerDescription Description;

        protected RasterizerState(IGraphicsDevice device, RasterizerDescription description) : base(device)
        {
            Description = description;
        }
    }
}
