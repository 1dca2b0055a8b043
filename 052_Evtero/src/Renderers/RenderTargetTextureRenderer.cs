/*
 * Draws Texture into this renderer's render target as one quad stretched to fill Size. Initialize
 * must run first, since it copies Size into the inner texture renderer and builds the orthographic
 * projection from it. Each render binds the target, clears it to transparent, pushes states with
 * blending off and linear clamped sampling, draws, ends the batch and unbinds the target.
 */
using Evtero.Graphics;
using Evtero.Graphics.States;

namespace Evtero.Renderers
{
    public class RenderTargetTextureRenderer : RenderTargetRenderer
    {
        private readonly TextureRenderer _textureRenderer;
        private ProjectionState _projectionState;

        public Texture2D Texture;

        public RenderTargetTextureRenderer(RenderSupport renderSupport)
            : base(renderSupport)
        {
            _textureRenderer = new TextureRenderer();
            // Fill stretches the texture on each axis on its own, to the renderer's full Size.
            _textureRenderer.StretchMode = StretchMode.Fill;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Size is copied here, and the projection below is built from the same value.
            _textureRenderer.Size = Size;
            _projectionState = new ProjectionState(ProjectionDescription.Orthogonal(
                0, 0, Size.Width, Size.Height));
        }

        protected override void DoRender(RenderContext renderContext)
        {
            // Texture is read on every render, so a new texture is picked up without calling
            // Initialize again.
            _textureRenderer.Texture = Texture;

            renderContext.DeviceContext.SetRenderTarget(RenderTarget);
            // The clear runs before drawing with blending disabled, so texture pixels, alpha
            // included, replace the target contents.
            renderContext.DeviceContext.Clear(Color.Transparent);
            renderContext.BatchStateManager.Begin();
            renderContext.BatchStateManager.PushStates(
                RenderSupport.BlendStatesManager.Disabled,
                RenderSupport.SamplerStatesManager.LinearClamp,
                RasterizerContext,
                RenderSupport.DepthStencilStatesManager.Disabled,
                _projectionState, null);
            _textureRenderer.Draw(Vector2D.Zero, Vector2D.Zero, Matrix2D.Identity, Color.White, renderContext.QuadBatch);
            renderContext.BatchStateManager.End();
            // Binding null ends the pass on the device's default target.
            renderContext.DeviceContext.SetRenderTarget(null);
        }
    }
}
