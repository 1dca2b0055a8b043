/*
 * Abstract device object that keeps, read-only, the depth-stencil description it was created with
 * for derived types.
 */
namespace Evtero.Graphics.States
{
    public abstract class DepthStencilState : GraphicsObject
    {
        public readonly DepthStencilDescription Description;

        protected DepthStencilState(IGraphicsDevice device, DepthStencilDescription description) : base(device)
        {
            Description = description;
        }
    }
}
