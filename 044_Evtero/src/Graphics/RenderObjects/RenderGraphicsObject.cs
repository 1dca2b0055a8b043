/*
 * Base class for graphics objects that own one RenderObject. Context restoration is forwarded to
 * it, context loss needs no work here, and disposing this object disposes the render object.
 */
namespace Evtero.Graphics.RenderObjects
{
    public class RenderGraphicsObject : GraphicsObject
    {
        public readonly RenderObject RenderObject;

        protected RenderGraphicsObject(IGraphicsDevice device, RenderObject renderObject) : base(device)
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
