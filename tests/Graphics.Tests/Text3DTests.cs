/*
 * Tests that draw text with a one-glyph white block font through TextLine3DRenderer on a 32x16 GL
 * test platform, run one frame, and read back pixels to find where the glyphs landed. The
 * component clears the view to opaque black on every draw, so any pixel that no glyph covers reads
 * 0,0,0,255. Each test sets the glyph map, the text and, where needed, the size and stretch mode
 * before adding the component. The first test then changes only the transform between frames.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Graphics.Tests
{
    /// <summary>
    /// The 3D text line renderer lays its glyphs out as the 2D one does and draws them through
    /// the 3D quad batch with the transform given.
    /// </summary>
    public class Text3DTests
    {
        /// <summary>
        /// Draws the renderer each frame with whatever Transform holds at that moment, so a test
        /// can move the text between frames by assigning the field.
        /// </summary>
        private sealed class TextComponent : GameComponent
        {
            public readonly TextLine3DRenderer Renderer = new TextLine3DRenderer();
            public Matrix4D Transform = Matrix4D.Identity;

            public TextComponent(Game game) : base(game)
            {
            }

            public override void Draw(RenderContext renderContext)
            {
                // The clear has to come before the text is drawn. It also wipes the previous
                // frame, so after the transform moves the text, its old spot reads black again.
                renderContext.DeviceContext.Clear(new Color(0, 0, 0, 255));
                Renderer.Draw(Transform, Color.White, renderContext.QuadBatch3D);
            }
        }

        /// <summary>
        /// Builds a font with one glyph, character code 65, stored at glyph index 0. When subGlyphs
        /// is null, AbstractGlyphMap.EmptySubGlyphs is used instead.
        /// </summary>
        private static unsafe BitmapGlyphMap WhiteBlockFont(IGraphicsDevice device, SubGlyph[,] subGlyphs = null)
        {
            // One glyph, 'A': a 4x4 white block on an 8x8 texture, 4 pixels wide and high.
            var pixels = new uint[8 * 8];
            // Only the top-left 4x4 pixels of the 8x8 texture are set to white; the rest of the
            // array stays zero.
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++)
                    pixels[y * 8 + x] = 0xFFFFFFFFu;
            Texture2D texture;
            // fixed pins the array, so the pointer handed to CreateTexture stays valid for the
            // whole call.
            fixed (uint* data = pixels)
                texture = device.CreateTexture<Texture2D>(SurfaceFormat.Rgba8888, 8, 8, true, new IntPtr(data));
            var glyph = new Glyph(65, new Rectangle(0, 0, 4, 4), Point.Zero, new Size(4, 4), 1f / 8, 1f / 8);
            return new BitmapGlyphMap(texture, new Dictionary<int, int> { { 65, 0 } }, new[] { glyph },
                subGlyphs ?? AbstractGlyphMap.EmptySubGlyphs, new Dictionary<uint, int>(), 4, 4);
        }

        [Fact]
        public void GlyphsAreDrawnSideBySideThroughTheTransform()
        {
            using var platform = new GlTestPlatform(32, 16);
            using var game = new Game(platform);
            var component = new TextComponent(game);
            component.Renderer.GlyphMap = WhiteBlockFont(game.GraphicsDevice);
            component.Renderer.Text = "AA";
            game.AddChild(component);

            game.RunOneFrame();

            // "AA" lays out two 4-pixel glyphs side by side, covering x 0..3 and 4..7 at y 0..3.
            // So x=1 and x=6 are inside glyphs, x=10 lies past the second glyph, and y=6 lies
            // below both.
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, platform.View.ReadPixel(1, 1));
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, platform.View.ReadPixel(6, 1));
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(10, 1));
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(1, 6));

            // Moved 16 pixels right by the transform.
            component.Transform = Matrix4D.Identity;
            // With the 16-pixel shift the glyphs cover x 16..19 and 20..23. That puts 17 and 22
            // inside them and leaves x=1 black.
            component.Transform.M41 = 16;
            game.RunOneFrame();

            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(1, 1));
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, platform.View.ReadPixel(17, 1));
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, platform.View.ReadPixel(22, 1));
        }

        [Fact]
        public void AStretchedLineScalesItsSubLayersWithItsGlyphs()
        {
            using var platform = new GlTestPlatform(32, 16);
            using var game = new Game(platform);
            var component = new TextComponent(game);
            // A shadow layer of the same block, 4 pixels right of the glyph; the line is
            // stretched from 4x4 to 8x8.
            var shadow = new SubGlyph(new Rectangle(0, 0, 4, 4), new Point(4, 0), 1f / 8, 1f / 8);
            // A 1x1 sub-glyph table holding the shadow layer alone.
            component.Renderer.GlyphMap = WhiteBlockFont(game.GraphicsDevice, new SubGlyph[,] { { shadow } });
            component.Renderer.Text = "A";
            component.Renderer.Size = new Size(8, 8);
            component.Renderer.StretchMode = StretchMode.Fill;
            game.AddChild(component);

            game.RunOneFrame();

            // Filling an 8x8 size doubles the 4x4 line. The glyph then covers 0..7, and the
            // shadow's 4-pixel offset becomes 8, so it covers 8..15. That puts (6,6) in the glyph,
            // (12,6) in the shadow, and (20,6) past both.
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, platform.View.ReadPixel(6, 6));
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, platform.View.ReadPixel(12, 6));
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(20, 6));
        }
    }
}
