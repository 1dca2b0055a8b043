/*
 * Draws one 8 x 8 quad through QuadBatch3D with a chosen effect on a 16 x 16 GL platform, then
 * reads one pixel inside the quad and one outside it. The theory checks that a directional light
 * along -z, towards the quad's face, lights it fully, while one along +z leaves it black. The
 * model-view test checks that the unlit effect shows the white vertex colour unchanged.
 */
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Effects;

namespace Graphics.Tests
{
    /// <summary>
    /// The lit 3D program through the multi-light effect: a white quad in the z = 0 plane, facing
    /// +z (no normals: the program takes (0, 0, 1)), lit by a directional light.
    /// </summary>
    public class LightTests
    {
        private sealed class QuadComponent : GameComponent
        {
            public Effect Effect;

            public QuadComponent(Game game) : base(game)
            {
            }

            public override void Draw(RenderContext renderContext)
            {
                renderContext.DeviceContext.Clear(new Color(0, 0, 0, 255));
                // The effect holds for this batch only; PopStates restores the earlier state.
                renderContext.BatchStateManager.PushStates(effect: Effect);
                renderContext.QuadBatch3D.BeginBatch(null, 1);
                // The quad spans 0 to 8 in x and y with texture coordinates 0 to 1, so (4, 4) is
                // inside it and (12, 12) is outside.
                renderContext.QuadBatch3D.AddQuad(new RenderQuad { X1 = 0, Y1 = 0, X2 = 8, Y2 = 8, U2 = 1, V2 = 1 },
                    Matrix4D.Identity, Color.White);
                renderContext.BatchStateManager.PopStates();
            }
        }

        [Theory]
        [InlineData(-1f, 255)]
        [InlineData(1f, 0)]
        public void DirectionalLightLightsWhatFacesIt(float z, int expected)
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            var light = new MultiLight(game.RenderSupport);
            // The eye sits on the +z side, and the ambient is black, so an unlit face reads 0.
            var eye = new Vector3D(0, 0, 10);
            var ambient = ColorF.Black;
            light.SetView(ref eye, ref ambient);
            var model = Matrix4D.Identity;
            light.SetModel(ref model);
            var direction = new Vector3D(0, 0, z);
            light.SetDirection(ref direction);
            game.AddChild(new QuadComponent(game) { Effect = light });

            game.RunOneFrame();

            byte[] pixel = platform.View.ReadPixel(4, 4);
            // Allows one step of rounding; the equal channels show the lit result is a grey.
            Assert.InRange(pixel[0], expected - 1, expected + 1);
            Assert.Equal(pixel[0], pixel[1]);
            Assert.Equal(pixel[0], pixel[2]);
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(12, 12));
        }

        [Fact]
        public void ModelViewEffectDrawsUnlit()
        {
            using var platform = new GlTestPlatform(16, 16);
            using var game = new Game(platform);
            var modelView = new ModelView(game.RenderSupport);
            var model = Matrix4D.Identity;
            var view = Matrix4D.Identity;
            modelView.SetModelView(ref model, ref view);
            game.AddChild(new QuadComponent(game) { Effect = modelView });

            game.RunOneFrame();

            // Full white, with no lighting term applied to the white vertex colour.
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, platform.View.ReadPixel(4, 4));
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(12, 12));
        }
    }
}
