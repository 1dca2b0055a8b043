/*
 * Runs end-to-end frames: each test builds a GlTestPlatform, adds one component to a Game, runs
 * one frame and reads pixels back from the test view. The first test draws a single-colour texture
 * through TextureRenderer and the quad batch. The second builds a raw RenderObject whose vertex
 * colour is stored as half floats and renders it through the batch state manager.
 */
using System;
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.RenderObjects;
using Evtero.Graphics.VertexLayout;
using Evtero.Renderers;

namespace Graphics.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Clears the frame and draws a texture of the manager's at a position.
        /// </summary>
        private sealed class QuadComponent : GameComponent
        {
            private readonly TextureRenderer _renderer = new TextureRenderer();
            /// <summary>
            /// The blue clear colour lets pixels outside the quad be told apart from the red
            /// texture.
            /// </summary>
            public Color ClearColor = new Color(0, 0, 255, 255);
            public Vector2D Position = new Vector2D(10, 10);

            public QuadComponent(Game game, Color color, Size size) : base(game)
            {
                // The texture is described only by its size and one colour; with an opaque colour,
                // premultiplying leaves the texels unchanged.
                _renderer.Texture = RenderSupport.TextureManager.GetResource(new TextureDescription
                {
                    Size = size,
                    Color = color,
                    Premultiplied = true
                });
                // Drawn at the texture's own size, so the quad covers Position to Position + size.
                _renderer.Size = size;
            }

            public override void Draw(RenderContext renderContext)
            {
                renderContext.DeviceContext.Clear(ClearColor);
                // There is no origin offset, the transform is the identity and the tint is white,
                // so the 20 x 20 quad at (10, 10) covers x and y 10 to 29.
                _renderer.Draw(Position, Vector2D.Zero, Matrix2D.Identity, Color.White, renderContext.QuadBatch);
            }
        }

        [Fact]
        public void GameFrameDrawsTexturedQuadThroughOpenGl()
        {
            using var platform = new GlTestPlatform(64, 64);
            using var game = new Game(platform);
            var quad = new QuadComponent(game, new Color(255, 0, 0, 255), new Size(20, 20));
            game.AddChild(quad);

            game.RunOneFrame();

            // (20, 20) is inside the quad and (10, 29) is on its first column and last row; (9,
            // 20) is just left of it and (40, 40) is past its far corner, so both show the clear
            // colour.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(20, 20));
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(10, 29));
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, platform.View.ReadPixel(9, 20));
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, platform.View.ReadPixel(40, 40));
        }

        /// <summary>
        /// Draws a triangle over the frame whose vertex colour is four half floats.
        /// </summary>
        private sealed class HalfColorComponent : GameComponent
        {
            /// <summary>
            /// Created on the first Draw and reused on later frames.
            /// </summary>
            private RenderObject _triangle;

            public HalfColorComponent(Game game) : base(game)
            {
            }

            public override unsafe void Draw(RenderContext renderContext)
            {
                if (_triangle == null)
                {
                    // x, y as floats, then red 1.0, green 0, blue 0, alpha 1.0 as half floats.
                    var layout = new LayoutDescription(CommonDefines.Coloring, new[] { new SlotDescription(16, new[] {
                        new VertexElement(0, VertexFormat.Vector2D, VertexUsage.Position),
                        new VertexElement(8, VertexFormat.HalfVector4, VertexUsage.Color) }) });
                    // Each vertex is 16 bytes, four floats wide: two position floats, then eight
                    // bytes that hold the four halves. Three vertices therefore need 12 floats.
                    var vertices = new float[12];
                    var halves = new ushort[] { 0x3C00, 0, 0, 0x3C00 };
                    float[] corners = { -10, -10, 100, -10, -10, 100 };
                    for (int i = 0; i < 3; i++)
                    {
                        vertices[i * 4] = corners[i * 2];
                        vertices[i * 4 + 1] = corners[i * 2 + 1];
                        // BlockCopy offsets are in bytes: vertex i starts at byte i * 16 and its
                        // colour at i * 16 + 8. For example, vertex 2's halves go to bytes 40 to
                        // 47, which are floats 10 and 11.
                        Buffer.BlockCopy(halves, 0, vertices, i * 16 + 8, 8);
                    }
                    var indices = new ushort[] { 0, 1, 2 };
                    // The arrays are pinned only for the duration of the RenderObject constructor
                    // call.
                    fixed (float* v = vertices)
                    fixed (ushort* n = indices)
                        _triangle = new RenderObject(Game.GraphicsDevice, PrimitiveType.TriangleList, IndexSize.UnsignedShort, layout,
                            3, 3, new IntPtr(n), new IntPtr(v), BufferUsage.Static, BufferUsage.Static);
                }
                renderContext.DeviceContext.Clear(new Color(0, 0, 0, 255));
                // The draw sits between PushStates and PopStates, so the state it sets is undone
                // for the rest of the frame.
                renderContext.BatchStateManager.PushStates();
                renderContext.BatchStateManager.UseRenderObjectBuffer().Render(null, _triangle, 0, 3);
                renderContext.BatchStateManager.PopStates();
            }
        }

        [Fact]
        public void AVertexColourOfHalfFloatsIsDrawnAsThoseHalfFloats()
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            game.AddChild(new HalfColorComponent(game));

            game.RunOneFrame();

            // (4, 4) lies inside the triangle; red and alpha at 255 show the halves were read as
            // their float value.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(4, 4));
        }
    }
}
