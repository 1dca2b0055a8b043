/*
 * Checks engine rules that need no pixel readback: how the effect factory picks or composes an
 * effect for a set of interface bits, and whether two effects built from one mask are equal. It
 * also checks the inner vertices of a Thor, the interface bit found for a type, and the viewport
 * arithmetic for letter-box, pan-scan, scissor rectangles and point projection. Only the effect
 * factory tests build a GL platform; the others work on plain values.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Graphics.Effects;

namespace Graphics.Tests
{
    public class RulesTests
    {
        [Fact]
        public void EffectFactoryPicksTheEffectOrTheJointThatCoversTheInterfaces()
        {
            using var platform = new GlTestPlatform(4, 4);
            using var game = new Game(platform);
            var factory = game.RenderSupport.EffectFactory;

            // An empty mask gives no effect.
            Assert.Null(factory.CreateEffect(0));
            Assert.IsType<Hue>(factory.CreateEffect(Hue.InterfaceMask));
            // No single effect covers hue plus mask, so the factory returns Joint.
            Assert.IsType<Joint>(factory.CreateEffect(Hue.InterfaceMask | Mask.InterfaceMask));
            // Multi-mask is no part of Joint, so Joint2 covers it with the hue.
            Assert.IsType<Joint2>(factory.CreateEffect(Hue.InterfaceMask | MultiMask.InterfaceMask));
            // No effect carries out a blur and a hue at once.
            Assert.Null(factory.CreateEffect(Hue.InterfaceMask | Blur.InterfaceMask));

            var hue = factory.CreateEffect(Hue.InterfaceMask);
            // Composing an effect with bits it already implements returns the same instance.
            Assert.Same(hue, factory.ComposeEffect(hue, Hue.InterfaceMask));
            var composed = factory.ComposeEffect(hue, YuvConversion.InterfaceMask);
            Assert.IsType<Joint>(composed);
            // The composed effect reports the union of both masks.
            Assert.Equal(Hue.InterfaceMask | YuvConversion.InterfaceMask, composed.ImplementedInterfacesMask);
        }

        [Fact]
        public void Joint2WithBothYuvPathsAndAnExternalTextureEqualsItsTwin()
        {
            using var platform = new GlTestPlatform(4, 4);
            using var game = new Game(platform);
            var factory = game.RenderSupport.EffectFactory;
            uint mask = YuvConversion.InterfaceMask | Yuv420BiPlanar.InterfaceMask | ExternalTexture.InterfaceMask;

            // Two separately created effects for the same mask must compare equal.
            Assert.True(factory.CreateEffect(mask).Equals(factory.CreateEffect(mask)));
        }

        [Fact]
        public void ThorWithNoHoleHasItsInnerVerticesAtTheRingCentre()
        {
            var thor = new Evtero.Graphics.Primitives.Thor(10f, 10f, 4);

            // The odd indices are the inner vertices, and each must sit at (10, 10).
            for (int i = 1; i < thor.Vertices.Length; i += 2)
                Assert.Equal(new Vector2D(10f, 10f), thor.Vertices[i]);
        }

        [Fact]
        public void ResourceTypesGetTheirInterfaceBit()
        {
            var registrator = EffectRegistrator.DefaultEffectRegistrator;

            Assert.Equal(YuvConversion.InterfaceMask, registrator.GetInterfaceBit(typeof(IYuvConversion)));
            // A type with no registered bit, or null, maps to 0 instead of throwing.
            Assert.Equal(0u, registrator.GetInterfaceBit(typeof(string)));
            Assert.Equal(0u, registrator.GetInterfaceBit(null));
        }

        [Fact]
        public void LetterBoxKeepsTheAspectAndPanScanCropsTheCoordinates()
        {
            var coordinates = new RectangleF(0, 0, 100, 50);
            // 100 x 50 into 400 x 400 with the aspect kept: a width of 400 gives a height of 200,
            // centred with (400 - 200) / 2 = 100 above it. The coordinates stay unchanged.
            ViewPort letterBox = ViewPort.CreateViewPort(400, 400, ref coordinates, AspectMode.LetterBox);
            Assert.Equal(new[] { 0, 100, 400, 200 }, new[] { letterBox.Left, letterBox.Top, letterBox.Width, letterBox.Height });
            Assert.Equal(new RectangleF(0, 0, 100, 50), coordinates);

            // Pan-scan fills the whole 400 x 400 and crops the coordinates to a square: 50 wide
            // out of 100, centred at x 25.
            ViewPort panScan = ViewPort.CreateViewPort(400, 400, ref coordinates, AspectMode.PanScan);
            Assert.Equal(new[] { 0, 0, 400, 400 }, new[] { panScan.Left, panScan.Top, panScan.Width, panScan.Height });
            Assert.Equal(new RectangleF(25, 0, 50, 50), coordinates);
        }

        [Fact]
        public void ScreenRectangleAndProjectionVectorMapBothWays()
        {
            var planes = new RectangleF(0, 0, 100, 50);
            var viewPort = new ViewPort(0, 100, 400, 200);
            var world = new RectangleF(10, 10, 20.1f, 5);
            var scissor = new Rectangle();

            // The scale is 400 / 100 = 4 across and 200 / 50 = 4 down. x 10 to 30.1 maps to 40 to
            // 120.4, and y 10 to 15 maps to 40 to 60, plus the viewport top of 100.
            ViewPort.ScreenRectangle(ref world, ref planes, ref viewPort, ref scissor);
            // Widened to whole pixels: 120.4 ends at 121.
            Assert.Equal(new Rectangle(40, 140, 81, 20), scissor);

            var point = new Vector2D(200, 200);
            // The reverse mapping, with the same vector as input and output: (200, 200) minus the
            // viewport origin (0, 100) is (200, 100), and divided by 4 it gives (50, 25).
            ViewPort.ProjectionVector(ref point, ref planes, ref viewPort, ref point);
            Assert.Equal(new Vector2D(50, 25), point);
        }
    }
}
