/*
 * Blend state that passes its device and description straight to the base constructor and
 * overrides both context hooks to do nothing.
 */
namespace Evtero.Graphics.NullGraphics
{
    public class NullBlendState : States.BlendState
    {
        public NullBlendState(IGraphicsDevice device, States.BlendDescription description)
            : base(device, description)
        {
        }

        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
        }
    }
}
