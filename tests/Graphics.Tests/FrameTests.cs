using Evtero;
using Evtero.Components;
using Evtero.Graphics;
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
            public Color ClearColor = new Color(0, 0, 255, 255);
            public Vector2D Position = new Vector2D(10, 10);

            public QuadComponent(Game game, Color color, Size size) : base(game)
            {
                _renderer.Texture = RenderSupport.TextureManager.GetResource(new TextureDescription
                {
                    Size = size,
                    Color = color,
                    Premultiplied = true
                });
                _renderer.Size = size;
            }

            public override void Draw(RenderContext renderContext)
            {
                renderContext.DeviceContext.Clear(ClearColor);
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

            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(20, 20));
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, platform.View.ReadPixel(10, 29));
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, platform.View.ReadPixel(9, 20));
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, platform.View.ReadPixel(40, 40));
        }
    }
}
