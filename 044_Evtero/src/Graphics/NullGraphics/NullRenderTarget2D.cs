/*
 * A render target with no backing surface; its only state is a RenderTarget2DView sized to the
 * target.
 */
namespace Evtero.Graphics.NullGraphics
{
    public class NullRenderTarget2D : RenderTarget2D
    {
        private readonly RenderTarget2DView _target2DView;

        public NullRenderTarget2D(IGraphicsDevice device, SurfaceFormat format,
            SurfaceFormat depthStencilFormat, MipmapArray mipmapArray, bool premultipliedAlpha) :
                base(device, format, depthStencilFormat, mipmapArray.Descriptions, premultipliedAlpha)
        {
            // Width and Height are already set here because the base constructor has run on
            // mipmapArray.Descriptions; View returns this same instance every time.
            _target2DView = new RenderTarget2DView(Width, Height);
        }

        public override RenderTarget2DView View => _target2DView;

        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
        }

        protected override void SetDebugLabelInternal(string label)
        {
        }
    }
}
