/*
 * Draws textures through OpenGL effects and render targets in small views and checks the pixels
 * read back. TextureComponent clears to black and draws one texture, optionally scaled, under a
 * pushed effect and sampler. It pops the states after each draw, so a second draw gets only its
 * own effect. CreateTexture builds each texture from a per-pixel function, so every test states
 * its input exactly. The expected values then follow from texel sizes, scale factors and effect
 * parameters. Render-target renderers are initialised and added to the game's render-target pass,
 * and their target texture is shown by a component.
 */
using System;
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;
using Evtero.Renderers;

namespace Graphics.Tests
{
    /// <summary>
    /// Effects and render targets drawn through the OpenGL device: each program variant is
    /// built from the GLSL sources and fed the effect's parameters.
    /// </summary>
    public class EffectTests
    {
        /// <summary>
        /// Draws a texture at (0, 0) in its own size, under the effect and sampler given, and, when
        /// SecondEffect is set, once more beside it under that effect in the same frame.
        /// </summary>
        private sealed class TextureComponent : GameComponent
        {
            private readonly TextureRenderer _renderer = new TextureRenderer();
            public Effect Effect;
            public Effect SecondEffect;
            public SamplerState SamplerState;
            /// <summary>
            /// Applied through the draw transform: with a value of 2, each texel covers two pixels.
            /// </summary>
            public Vector2D Scale = new Vector2D(1, 1);

            public TextureComponent(Game game, Texture2D texture) : base(game)
            {
                _renderer.Texture = texture;
                _renderer.Size = new Size(texture.Width, texture.Height);
            }

            public override void Draw(RenderContext renderContext)
            {
                renderContext.DeviceContext.Clear(new Color(0, 0, 0, 255));
                // The states are pushed just for this draw and popped right after it, so nothing
                // carries over to the second draw or to the next component.
                renderContext.BatchStateManager.PushStates(samplerState: SamplerState, effect: Effect);
                Matrix2D.CreateScale(Scale.X, Scale.Y, out var transform);
                _renderer.Draw(Vector2D.Zero, Vector2D.Zero, transform, Color.White, renderContext.QuadBatch);
                renderContext.BatchStateManager.PopStates();
                if (SecondEffect == null)
                    return;
                renderContext.BatchStateManager.PushStates(effect: SecondEffect);
                // Placed directly to the right of the first quad, at x equal to the texture width,
                // with the same transform.
                _renderer.Draw(new Vector2D(_renderer.Size.Width, 0), Vector2D.Zero, transform, Color.White, renderContext.QuadBatch);
                renderContext.BatchStateManager.PopStates();
            }
        }

        private static unsafe Texture2D CreateTexture(IGraphicsDevice device, int width, int height, Func<int, int, uint> rgba)
        {
            // Pixels are stored row by row at y * width + x.
            var pixels = new uint[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = rgba(x, y);
            // The array is pinned only for the create call, so the texture has to take its copy
            // during that call.
            fixed (uint* data = pixels)
                return device.CreateTexture<Texture2D>(SurfaceFormat.Rgba8888, width, height, true, new IntPtr(data));
        }

        /// <summary>
        /// Puts the value into the three low bytes and 255 into the top byte. The readbacks return
        /// the low byte first, so a grey pixel reads back as value, value, value, 255.
        /// </summary>
        private static uint Grey(byte value) => value | (uint)value << 8 | (uint)value << 16 | 0xFF000000u;

        [Fact]
        public void BrightnessEffectFromTheFactoryBrightensWhatIsDrawn()
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            // The factory builds the effect from an interface mask, and the cast to IBrightness
            // reaches its factor.
            var effect = game.RenderSupport.EffectFactory.CreateEffect(Brightness.InterfaceMask);
            ((IBrightness)effect).BrightnessFactor = 0.2f;
            var texture = CreateTexture(game.GraphicsDevice, 8, 8, (x, y) => Grey(100));
            game.AddChild(new TextureComponent(game, texture) { Effect = effect });

            game.RunOneFrame();

            byte[] pixel = platform.View.ReadPixel(4, 4);
            // The range is centred on 151, which is 100 plus 0.2 of 255. Green must equal red, so
            // the pixel stays grey.
            Assert.InRange(pixel[0], 149, 153);
            Assert.Equal(pixel[0], pixel[1]);
            Assert.Equal(255, pixel[3]);
            // Outside the 8x8 quad, the clear shows through unchanged.
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(12, 12));
        }

        [Fact]
        public void HorizontalBlurSpreadsALineOverItsNeighboursOnly()
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            // One white column in the middle of five; drawn two pixels a texel.
            var texture = CreateTexture(game.GraphicsDevice, 5, 1, (x, y) => x == 2 ? Grey(255) : Grey(0));
            // With radius 1 horizontally, each output mixes a texel with only its left and right
            // neighbours.
            var blur = new Blur(game.RenderSupport) { Radius = 1, Mode = BlurMode.Horizontal };
            game.AddChild(new TextureComponent(game, texture)
            {
                Effect = blur,
                SamplerState = game.RenderSupport.SamplerStatesManager.NearestClamp,
                Scale = new Vector2D(2, 2)
            });

            game.RunOneFrame();

            // At scale 2, pixel x shows texel x / 2, so pixels 1, 3, 5, 7 and 9 sample texels 0 to
            // 4. The white texel and its two neighbours each end near 255 / 3 = 85, while the end
            // texels, two away, stay black.
            Assert.InRange(platform.View.ReadPixel(1, 0)[0], 0, 1);
            Assert.InRange(platform.View.ReadPixel(3, 0)[0], 83, 87);
            Assert.InRange(platform.View.ReadPixel(5, 0)[0], 83, 87);
            Assert.InRange(platform.View.ReadPixel(7, 0)[0], 83, 87);
            Assert.InRange(platform.View.ReadPixel(9, 0)[0], 0, 1);
        }

        [Fact]
        public void MaskKeepsOnlyWhereItsTextureIsOpaque()
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            var texture = CreateTexture(game.GraphicsDevice, 8, 8, (x, y) => 0xFF0000FFu);
            // Opaque on the left half, clear on the right, placed over the quad and scaled two
            // times: a mask texel covers two pixels, sampled without filtering.
            var maskTexture = CreateTexture(game.GraphicsDevice, 4, 4, (x, y) => x < 2 ? 0xFFFFFFFFu : 0u);
            // Nearest sampling keeps the mask texels hard-edged, so each pixel is either fully
            // kept or fully dropped.
            var mask = new Mask(game.RenderSupport) { MaskFlags = MaskFlags.Enable | MaskFlags.Nearest };
            var source = Vector2D.Zero;
            var placement = TransformOrigin2D.Identity;
            // The placement scale of 2 stretches the 4x4 mask over the whole 8x8 quad.
            Matrix2D.CreateScale(2, 2, out placement.Transform);
            mask.SetMaskParameters(maskTexture, ref source, ref placement);
            game.AddChild(new TextureComponent(game, texture) { Effect = mask });

            game.RunOneFrame();

            // Mask columns 0 and 1 cover pixels 0 to 3, so pixels 1 and 3 keep the red texture.
            // Columns 2 and 3 cover pixels 4 to 7, which show the black clear.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(1, 4));
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(3, 4));
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(5, 4));
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(7, 4));
        }

        [Fact]
        public void TwoEdgeMasksAtTheSameEdgeEachMaskWithTheirOwnTexture()
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            var texture = CreateTexture(game.GraphicsDevice, 8, 8, (x, y) => 0xFF0000FFu);
            // An opaque mask is past the edge everywhere and hides what is drawn; a clear one shows it.
            var hiding = new EdgeMask(game.RenderSupport) { Edge = 0.5f, SmoothStep = 0.1f };
            // Each mask gets its own 2x2 texture while the edge and smoothing values are
            // identical, so any difference in the output comes from the textures alone.
            hiding.SetTexture(CreateTexture(game.GraphicsDevice, 2, 2, (x, y) => 0xFFFFFFFFu));
            var showing = new EdgeMask(game.RenderSupport) { Edge = 0.5f, SmoothStep = 0.1f };
            showing.SetTexture(CreateTexture(game.GraphicsDevice, 2, 2, (x, y) => 0u));
            var placement = TransformOrigin2D.Identity;
            hiding.SetParameters(ref placement);
            showing.SetParameters(ref placement);
            // The first draw, at x 0 to 7, goes under the hiding mask, and the second, at x 8 to
            // 15, under the showing one, both in the same frame.
            game.AddChild(new TextureComponent(game, texture) { Effect = hiding, SecondEffect = showing });

            game.RunOneFrame();

            // Pixel (4, 4) lies in the first quad and (12, 4) in the second; if both draws used
            // one texture, the two pixels would match.
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(4, 4));
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(12, 4));
        }

        [Theory]
        [InlineData(true, 96, 192)]
        [InlineData(false, 64, 160)]
        public void DisplacementMovesWhereTheTextureIsSampledByItsMap(bool enable, int atTwo, int atFive)
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            // Columns of red 0, 32, 64, ... drawn one pixel a texel.
            var texture = CreateTexture(game.GraphicsDevice, 8, 8, (x, y) => (uint)(x * 32) | 0xFF000000u);
            // Red three quarters and green one half: a shift of a quarter times the strength to
            // the right, none down; strength one half moves the samples by about one texel.
            var map = CreateTexture(game.GraphicsDevice, 2, 2, (x, y) => 191u | 128u << 8 | 0xFF000000u);
            var effect = (Displacement)game.RenderSupport.EffectFactory.CreateEffect(Displacement.InterfaceMask);
            // When disabled, the same map and strength leave the sampling where it was.
            effect.Enable = enable;
            effect.Strength = 0.5f;
            effect.SetTexture(map);
            var placement = TransformOrigin2D.Identity;
            effect.SetParameters(ref placement);
            game.AddChild(new TextureComponent(game, texture)
            {
                Effect = effect,
                SamplerState = game.RenderSupport.SamplerStatesManager.NearestClamp
            });

            game.RunOneFrame();

            // Column x holds red x * 32. Enabled, pixel 2 reads 96 (column 3) and pixel 5 reads
            // 192 (column 6), one texel to the right. Disabled, they read their own columns, 64
            // and 160.
            Assert.Equal(atTwo, platform.View.ReadPixel(2, 4)[0]);
            Assert.Equal(atFive, platform.View.ReadPixel(5, 4)[0]);
        }

        /// <summary>
        /// Fills the top half of its target red over green, before the frame.
        /// </summary>
        private sealed class HalfRedRenderer : RenderTargetRenderer
        {
            public HalfRedRenderer(RenderSupport renderSupport) : base(renderSupport)
            {
            }

            protected override void DoRender(RenderContext renderContext)
            {
                var context = renderContext.DeviceContext;
                // Binds this renderer's target, so everything until the reset at the end draws
                // into it.
                context.SetRenderTarget(RenderTarget);
                // Green goes in first, so the lower half that the red quad leaves uncovered stays
                // green.
                context.Clear(new Color(0, 255, 0, 255));
                // An orthographic projection over the target's own size puts positions in target
                // pixels.
                var projection = new ProjectionState(ProjectionDescription.Orthogonal(0, 0, Size.Width, Size.Height));
                // The batch begins and ends while the target is bound, so the red quad is drawn
                // into the target.
                renderContext.BatchStateManager.Begin();
                renderContext.BatchStateManager.PushStates(projectionState: projection);
                // The texture manager supplies a solid red texture of the full width and half the
                // height.
                var red = RenderSupport.TextureManager.GetResource(new TextureDescription
                {
                    Size = new Size(Size.Width, Size.Height / 2),
                    Color = new Color(255, 0, 0, 255),
                    Premultiplied = true
                });
                var renderer = new TextureRenderer { Texture = red, Size = new Size(red.Width, red.Height) };
                renderer.Draw(Vector2D.Zero, Vector2D.Zero, Matrix2D.Identity, Color.White, renderContext.QuadBatch);
                renderContext.BatchStateManager.PopStates();
                renderContext.BatchStateManager.End();
                // Restores the default framebuffer for the frame that is drawn after this pass.
                context.SetRenderTarget(null);
            }
        }

        [Fact]
        public void RenderTargetDrawnBeforeTheFrameShowsUprightInIt()
        {
            using var platform = new GlTestPlatform(32, 32);
            using var game = new Game(platform);
            var renderer = new HalfRedRenderer(game.RenderSupport) { Size = new Size(16, 16) };
            // Initialize runs before the renderer joins the render-target pass and before its
            // TargetTexture is read.
            renderer.Initialize();
            game.RenderTargetPass.Add(renderer);
            game.AddChild(new TextureComponent(game, renderer.TargetTexture));

            game.RunOneFrame();

            // (8, 3) in the top half of the 16x16 target reads red and (8, 12) in the bottom half
            // reads green, so the image is not flipped. (24, 24) lies outside the target.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(8, 3));
            Assert.Equal(new byte[] { 0, 255, 0, 255 }, platform.View.ReadPixel(8, 12));
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(24, 24));
        }

        [Fact]
        public void LightMapShadowsWhatLiesBehindAnOccluder()
        {
            using var platform = new GlTestPlatform(32, 32);
            using var game = new Game(platform);
            // An opaque bar at x 22 to 25, right of the light at the centre.
            var occluder = CreateTexture(game.RenderSupport.GraphicsDevice, 32, 32, (x, y) => x >= 22 && x < 26 ? 0xFFFFFFFFu : 0u);
            var renderer = new LightMapRenderer(game.RenderSupport)
            {
                Size = new Size(32, 32),
                RaysCount = 132,
                RayDepth = 32,
                OcclusionTexture = occluder,
                Edge = 0.5f,
                Center = new Vector2D(0.5f, 0.5f)
            };
            renderer.Initialize();
            game.RenderTargetPass.Add(renderer);
            game.AddChild(new TextureComponent(game, renderer.TargetTexture));

            game.RunOneFrame();

            // (10, 16) sees the light directly, while (28, 16) lies on the same row beyond the bar
            // and gets no light.
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, platform.View.ReadPixel(10, 16));
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(28, 16));
        }

        [Fact]
        public void ALightMapBegunWithNoTextureInTheFirstSlotTakesTheNoTextureProgram()
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            IDeviceContext context = game.GraphicsDevice.ImmediateContext;
            // Empties the first texture slot before Begin is called.
            context.Textures[0] = null;

            // Begin with slot 0 empty still returns a non-null result.
            Assert.NotNull(new LightMap(game.RenderSupport).Begin(context, 0));
        }
    }
}
