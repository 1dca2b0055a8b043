/*
 * Wraps one RenderObject as a graphics resource on that render object's own device. It forwards
 * context restoration to it and disposes it when disposed.
 */
namespace Evtero.Graphics.RenderObjects
{
    public class RenderResource : GraphicsResource
    {
        public readonly RenderObject RenderObject;

        public RenderResource(RenderObject renderObject) : base(renderObject.GraphicsDevice)
        {
            RenderObject = renderObject;
        }

        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
            RenderObject.ContextReady();
        }

        protected override void Dispose(bool disposing)
        {
            RenderObject.Dispose();
        }
    }
}
