/*
 * Depth-stencil state whose constructor forwards device and description to the base class and
 * whose context-lost and context-ready overrides have empty bodies.
 */
namespace Evtero.Graphics.NullGraphics
{
    public class NullStencilState : States.DepthStencilState
    {
        public NullStencilState(IGraphicsDevice device, States.DepthStencilDescription description)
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
