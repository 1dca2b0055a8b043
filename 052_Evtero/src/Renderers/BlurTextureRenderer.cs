/*
 * Copies Texture into the renderer's own RenderTarget, optionally blurred by a separable blur
 * effect. When both radii are nonzero it makes two passes: a vertical blur of Texture into a
 * private temporary target, then a horizontal blur of that target into RenderTarget. With one
 * radius it makes a single pass in that direction, and with none it draws without an effect.
 * Initialize must run before rendering, since it creates the temporary target and the projection
 * sized to Size, and Deinitialize disposes the temporary target. BlurWidth and BlurHeight turn a
 * fractional blur size into an integer radius plus a multiplier.
 */
using System;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;

namespace Evtero.Renderers
{
    public class BlurTextureRenderer : RenderTargetRenderer
    {
        private readonly TextureRenderer _textureRenderer;
        private readonly Blur _blur;
        private ProjectionState _projectionState;
        private RenderTarget2D _tempRenderTarget;
        private float _blurWidth;
        private float _blurHeight;

        public Texture2D Texture;
        public int VerticalRadius;
        public float VerticalMultiplier;
        public int HorizontalRadius;
        public float HorizontalMultiplier;
        public TextureFunction Function;

        public BlurTextureRenderer(RenderSupport renderSupport) : base(renderSupport)
        {
            _blur = new Blur(renderSupport);
            // Its Size is set in Initialize; UniformToFill makes the texture cover the whole
            // target.
            _textureRenderer = new TextureRenderer
            {
                StretchMode = StretchMode.UniformToFill
            };
            Function = TextureFunction.Modulate;
            VerticalRadius = 0;
            VerticalMultiplier = 1F;
            HorizontalRadius = 0;
            HorizontalMultiplier = 1F;
            Color = Color.White;
            AlphaMultiplier = 1F;
        }

        /// <summary>
        /// Color and AlphaMultiplier live on the blur effect, so they only affect the output when a
        /// blur pass runs.
        /// </summary>
        public Color Color
        {
            get => _blur.Color;
            set => _blur.Color = value;
        }

        public float AlphaMultiplier
        {
            get => _blur.AlphaMultiplier;
            set => _blur.AlphaMultiplier = value;
        }

        public float BlurWidth
        {
            get => _blurWidth;
            set
            {
                _blurWidth = value;
                // The radius is capped at MaxBlurRadius and the multiplier makes up the rest: a
                // width of twice MaxBlurRadius gives radius MaxBlurRadius and multiplier 2.
                if (value > _blur.MaxBlurRadius)
                {
                    HorizontalRadius = _blur.MaxBlurRadius;
                    HorizontalMultiplier = value / _blur.MaxBlurRadius;
                }
                else
                {
                    // Below the cap the radius is rounded up and the multiplier shrinks to match:
                    // 2.5 gives radius 3 and multiplier 2.5 / 3, about 0.833.
                    HorizontalRadius = (int)Math.Ceiling(value);
                    HorizontalMultiplier = value / HorizontalRadius;
                }
            }
        }

        public float BlurHeight
        {
            get => _blurHeight;
            set
            {
                // Same split as BlurWidth, applied to the vertical radius.
                _blurHeight = value;
                if (value > _blur.MaxBlurRadius)
                {
                    VerticalRadius = _blur.MaxBlurRadius;
                    VerticalMultiplier = value / _blur.MaxBlurRadius;
                }
                else
                {
                    VerticalRadius = (int)Math.Ceiling(value);
                    VerticalMultiplier = value / VerticalRadius;
                }
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            _textureRenderer.Size = Size;
            // The projection spans 0 to Size on both axes, so the quad drawn at the origin fills
            // the target.
            _projectionState =
                new ProjectionState(ProjectionDescription.Orthogonal(0F, 0F, Size.Width, Size.Height));
            _tempRenderTarget =
                RenderSupport.GraphicsDevice.CreateRenderTarget<RenderTarget2D>(DepthStencilFormat, Size.Width, Size.Height,
                    Premultiplied);
        }

        public override void Deinitialize()
        {
            base.Deinitialize();
            _tempRenderTarget?.Dispose();
        }

        protected override void DoRender(RenderContext renderContext)
        {
            _textureRenderer.Texture = Texture;

            Effect fx = null;
            // In the two-pass case the vertical pass always modulates, while the chosen Function
            // applies only to the final horizontal pass.
            if (VerticalRadius != 0 && HorizontalRadius != 0)
            {
                renderContext.DeviceContext.SetRenderTarget(_tempRenderTarget);
                // Cleared to transparent so nothing from an earlier frame remains where the draw
                // does not write.
                renderContext.DeviceContext.Clear(Color.Transparent);
                _blur.Mode = BlurMode.Vertical;
                _blur.Radius = VerticalRadius;
                _blur.RadiusMultiplier = VerticalMultiplier;
                _blur.Function = TextureFunction.Modulate;
                renderContext.BatchStateManager.Begin();
                renderContext.BatchStateManager.PushStates(
                    RenderSupport.BlendStatesManager.Disabled,
                    RenderSupport.SamplerStatesManager.LinearClamp,
                    RasterizerContext,
                    RenderSupport.DepthStencilStatesManager.Disabled,
                    _projectionState,
                    _blur);
                _textureRenderer.Draw(
                    Vector2D.Zero,
                    Vector2D.Zero,
                    Matrix2D.Identity,
                    Color.White,
                    renderContext.QuadBatch);
                renderContext.BatchStateManager.End();

                // The second pass reads the vertical result from the temporary target.
                _textureRenderer.Texture = _tempRenderTarget;
                _blur.Mode = BlurMode.Horizontal;
                _blur.Radius = HorizontalRadius;
                _blur.RadiusMultiplier = HorizontalMultiplier;

                fx = _blur;
            }
            else if (HorizontalRadius != 0)
            {
                _blur.Mode = BlurMode.Horizontal;
                _blur.Radius = HorizontalRadius;
                _blur.RadiusMultiplier = HorizontalMultiplier;

                fx = _blur;
            }
            else if (VerticalRadius != 0)
            {
                _blur.Mode = BlurMode.Vertical;
                _blur.Radius = VerticalRadius;
                _blur.RadiusMultiplier = VerticalMultiplier;

                fx = _blur;
            }

            // Set after the passes are chosen, so it covers the single-pass cases and the final
            // two-pass draw; with no radius fx stays null and this has no effect on output.
            _blur.Function = Function;

            renderContext.DeviceContext.SetRenderTarget(RenderTarget);
            renderContext.DeviceContext.Clear(Color.Transparent);
            renderContext.BatchStateManager.Begin();
            // Blending is disabled, so the drawn texels replace the target contents rather than
            // mix with them.
            renderContext.BatchStateManager.PushStates(
                RenderSupport.BlendStatesManager.Disabled,
                RenderSupport.SamplerStatesManager.LinearClamp,
                RasterizerContext,
                RenderSupport.DepthStencilStatesManager.Disabled,
                _projectionState,
                fx);
            _textureRenderer.Draw(
                Vector2D.Zero,
                Vector2D.Zero,
                Matrix2D.Identity,
                Color.White,
                renderContext.QuadBatch);

            renderContext.BatchStateManager.End();
            // Restores the default render target for later drawing.
            renderContext.DeviceContext.SetRenderTarget(null);
        }
    }
}
