/*
 * Abstract device object that keeps, read-only, the sampler description it was created with for
 * derived types.
 */
namespace Evtero.Graphics.States
{
    public abstract class SamplerState : GraphicsObject
    {
        public readonly SamplerDescription Description;

        protected SamplerState(IGraphicsDevice device, SamplerDescription description) : base(device)
        {
            Description = description;
        }
    }
}
