/*
 * Renders an Emotion particle system through a GL test platform and reads pixels back to check
 * where the particles land. A private game component steps the system by a fixed 16 ms in Update.
 * In Draw it clears to opaque black and renders the layers at the origin, so any pixel no particle
 * covers reads 0, 0, 0, 255. The test runs two game frames and then samples the 64 by 64 view
 * around the emitter, which sits at its centre.
 */
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Particles.Emotion;
using Evtero.Sprite;
using Graphics.Tests;
using Xunit;

namespace EngineSystems.Tests
{
	public class ParticleRenderTests
	{
		/// <summary>
		/// Steps a particle system and draws it as the particle scene objects do: the emitter moves by
		/// its offset from a reference position (here the origin), and the layers are drawn at the
		/// reference. Each frame counts 16 ms, so the test does not hang on the clock.
		/// </summary>
		private sealed class ParticlesComponent : GameComponent
		{
			public readonly EmotionParticleSystem System;
			public Vector2D Position;

			public ParticlesComponent(Game game, EmotionParticleSystem system, Vector2D position) : base(game)
			{
				System = system;
				Position = position;
			}

			public override void Update(GameTime time)
			{
				Vector2D origin = Vector2D.Zero;
				Matrix2D transform = Matrix2D.Identity;
				System.Update(ref Position, ref origin, ref transform, 16.0f);
			}

			public override void Draw(RenderContext renderContext)
			{
				renderContext.DeviceContext.Clear(new Color(0, 0, 0, 255));
				Vector2D reference = Vector2D.Zero;
				Matrix2D transform = Matrix2D.Identity;
				Color color = Color.White;
				System.Render(ref reference, ref transform, ref color, renderContext.BatchStateManager);
			}
		}

		[Fact]
		public void ResidentParticlesAreDrawnAsColouredQuadsAroundTheEmitter()
		{
			using var platform = new GlTestPlatform(64, 64);
			using var game = new Game(platform);
			// A 4 by 4 white, premultiplied texture with one sprite frame, so the quad colour
			// comes from the keyframes.
			Texture2D texture = game.RenderSupport.TextureManager.GetResource(new TextureDescription
			{
				Size = new Size(4, 4),
				Color = Color.White,
				Premultiplied = true
			});
			var sprite = new SpriteFrameSheet(texture, new[] { SpriteFrame.Create(4, 4) });

			var frames = new KeyFrame2[2];
			frames[0].Size = new Vector2D(16.0f, 16.0f);
			frames[0].Color = new ColorF(1.0f, 0.0f, 0.0f, 1.0f);
			frames[1].StartTimePercent = 1.0f;
			frames[1].Size = new Vector2D(16.0f, 16.0f);
			frames[1].Color = new ColorF(1.0f, 0.0f, 0.0f, 1.0f);
			// At one particle per 0.001 s, a 16 ms step asks for about 16, more than the cap of
			// ten. With a 100 s life, none expire during the test, and both keyframes hold 16-unit
			// red quads.
			var emitter = new EmitterResource
			{
				EmissionRate = 0.001f,
				Duration = -1.0f,
				LifeTime = 100.0f,
				ParticleLimit = 10,
				EmitProbability = 1.0f,
				EndEmitTimePercent = 1.0f
			};
			var layer = new EmotionParticleLayer(emitter, frames, sprite, null, null, ParticlesFlags.Default, 16, -1, -1);
			var system = new EmotionParticleSystem(7)
			{
				RootLayer = ParticleLayerBuilder.BuildLayers(new EmotionParticle(new[] { layer }), 1)
			};
			system.Begin();
			game.AddChild(new ParticlesComponent(game, system, new Vector2D(32.0f, 32.0f)));

			game.RunOneFrame();
			game.RunOneFrame();

			Assert.True(system.RootLayer.ParticlesCount > 0);
			byte[] centre = platform.View.ReadPixel(32, 32);
			Assert.True(centre[0] > 200 && centre[1] < 50 && centre[2] < 50, "red particles at the emitter: " + string.Join(",", centre));
			// (25, 38) is 7 and 6 pixels from the emitter, inside a 16-pixel quad centred on it,
			// so it matches the centre pixel.
			Assert.Equal(centre, platform.View.ReadPixel(25, 38));
			// The 16-pixel quads end 8 pixels from the emitter.
			Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(32, 42));
			// A corner far from the emitter keeps the clear colour.
			Assert.Equal(new byte[] { 0, 0, 0, 255 }, platform.View.ReadPixel(2, 2));
		}
	}
}
