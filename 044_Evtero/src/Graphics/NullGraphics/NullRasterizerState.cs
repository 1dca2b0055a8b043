/*
 * Rasterizer state that adds no fields and no behaviour: the constructor forwards its arguments to
 * the base, and both context hooks are empty.
 */
namespace Evtero.Graphics.NullGraphics
{
    public class NullRasterizerState : States.RasterizerState
    {
        public NullRasterizerState(IGraphicsDevice device, States.RasterizerDescription description)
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
