/*
 * Sampler state that passes device and description straight to the base; it holds no fields of its
 * own, so its context hooks do nothing.
 */
namespace Evtero.Graphics.NullGraphics
{
    public class NullSamplerState : States.SamplerState
    {
        public NullSamplerState(IGraphicsDevice device, States.SamplerDescription description)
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
