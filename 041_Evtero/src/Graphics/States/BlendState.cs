namespace Evtero.Graphics.States
{
    /// <summary>
    /// Base for a device-specific blend state; the description is fixed at construction.
    /// </summary>
    public abstract class BlendState : GraphicsObject
    {
        public readonly BlendDescription Description;

        protected BlendState(IGraphicsDevice device, BlendDescription description) : base(device)
        {
            Description = description;
        }
    }
}
