/*
 * Exercises EmotionParticleSystem's emission, ageing, particle limit and updater selection without
 * rendering. A helper builds a one-layer system from an EmitterResource and keyframes and calls
 * Begin. Run then feeds it fixed frames of a sixtieth of a second, with the emitter held at (100,
 * 100). The tests inspect ParticlesCount, the raw ParticlesData buffer, or which updater was
 * chosen. Expected counts follow from elapsed time over EmissionRate: for example, 30 frames of
 * about 16.7 ms at 0.01 s per particle give about 50.
 */
using System.Linq;
using Evtero;
using Evtero.Particles.Emotion;
using Xunit;

namespace EngineSystems.Tests
{
	public class ParticleTests
	{
		// The scene objects hand the particle system the frame time in milliseconds.
		private const float Frame = 1000.0f / 60.0f;

		/// <summary>
		/// Over a particle's life its size shrinks from 8 to 2 and its colour fades from opaque
		/// white to transparent orange.
		/// </summary>
		private static KeyFrame2[] KeyFrames()
		{
			var frames = new KeyFrame2[2];
			frames[0].StartTimePercent = 0.0f;
			frames[0].Size = new Vector2D(8.0f, 8.0f);
			frames[0].Color = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
			frames[1].StartTimePercent = 1.0f;
			frames[1].Size = new Vector2D(2.0f, 2.0f);
			frames[1].Color = new ColorF(1.0f, 0.5f, 0.0f, 0.0f);
			return frames;
		}

		// emissionRate is the updaters' EmissionRate: seconds between two particles.
		private static EmotionParticleSystem System(float emissionRate, float duration, float lifeTime, int limit, int initial = 0)
		{
			var emitter = new EmitterResource
			{
				EmissionRate = emissionRate,
				Duration = duration,
				LifeTime = lifeTime,
				ParticleLimit = limit,
				InitialParticleCount = initial,
				EmitProbability = 1.0f,
				StartEmitTimePercent = 0.0f,
				EndEmitTimePercent = 1.0f,
				Speed = 100.0f,
				Angle = 90.0f,
				AngleVariance = 30.0f,
				EmitterFunction = 0,
				Gravity = new Vector2D(0.0f, -50.0f)
			};
			var layer = new EmotionParticleLayer(emitter, KeyFrames(), null, null, null, ParticlesFlags.Default, 256, -1, -1);
			var system = new EmotionParticleSystem(1234)
			{
				RootLayer = ParticleLayerBuilder.BuildLayers(new EmotionParticle(new[] { layer }), 1)
			};
			system.Begin();
			return system;
		}

		private static void Run(EmotionParticleSystem system, int frames)
		{
			Vector2D position = new Vector2D(100.0f, 100.0f);
			Vector2D origin = Vector2D.Zero;
			Matrix2D transform = Matrix2D.Identity;
			for (int i = 0; i < frames; i++)
			{
				system.Update(ref position, ref origin, ref transform, Frame);
			}
		}

		[Fact]
		public void EmitterSpawnsParticlesThatMove()
		{
			EmotionParticleSystem system = System(emissionRate: 0.01f, duration: -1.0f, lifeTime: 10.0f, limit: 200);

			// 30 frames are 0.5 s, which at one particle per 0.01 s gives 50, well under the limit
			// of 200. A 10 s life lets none die yet.
			Run(system, 30);
			int count = system.RootLayer.ParticlesCount;
			Assert.InRange(count, 40, 60);

			// The buffer is copied so that the first particle's bytes, ParticleSize long at its
			// start, can be compared after one more frame.
			byte[] before = (byte[])system.RootLayer.ParticlesData.Clone();
			Run(system, 1);
			Assert.False(before.Take(system.RootLayer.Updater.ParticleSize).SequenceEqual(
				system.RootLayer.ParticlesData.Take(system.RootLayer.Updater.ParticleSize)), "the first particle moved");
		}

		[Fact]
		public void ParticlesDieAfterTheirLifeTimeAndEmissionStopsAfterTheDuration()
		{
			EmotionParticleSystem system = System(emissionRate: 0.01f, duration: 0.25f, lifeTime: 0.25f, limit: 200);

			// Ten frames are about 0.17 s, inside the 0.25 s of emission.
			Run(system, 10);
			Assert.True(system.RootLayer.ParticlesCount > 0);

			// Seventy frames in all are about 1.17 s, past the 0.25 s of emission plus the 0.25 s
			// life of the last particle.
			Run(system, 60);
			Assert.Equal(0, system.RootLayer.ParticlesCount);
		}

		[Fact]
		public void ParticleLimitCapsTheLiveParticles()
		{
			EmotionParticleSystem system = System(emissionRate: 0.001f, duration: -1.0f, lifeTime: 10.0f, limit: 5);

			// At 0.001 s per particle, each frame asks for about 16, so 20 frames would give over
			// 300 without the cap of five.
			Run(system, 20);

			Assert.Equal(5, system.RootLayer.ParticlesCount);
		}

		[Fact]
		public void AParticleCrossingKeyFramesAgesOnceAFrame()
		{
			// LayerUpdater5374008's flags; keyframes every tenth of the half-second life.
			ParticlesFlags flags = ParticlesFlags.Direction | ParticlesFlags.Angle | ParticlesFlags.Speed | ParticlesFlags.ColorA | ParticlesFlags.SizeX | ParticlesFlags.Frame;
			var frames = new KeyFrame2[11];
			for (int i = 0; i < frames.Length; i++)
			{
				// Keyframes at 0, 0.1, up to 1.0 of a 0.5 s life fall every 50 ms, about every
				// third frame.
				frames[i].StartTimePercent = i / 10.0f;
			}
			var emitter = new EmitterResource { EmissionRate = 0.01f, Duration = 0.02f, LifeTime = 0.5f, ParticleLimit = 1, EmitProbability = 1.0f, EndEmitTimePercent = 1.0f };
			var system = new EmotionParticleSystem(7)
			{
				RootLayer = ParticleLayerBuilder.BuildLayers(new EmotionParticle(new[] { new EmotionParticleLayer(emitter, frames, null, null, null, flags, 4, -1, -1) }), 1)
			};
			system.Begin();
			Assert.IsType<LayerUpdater5374008>(system.RootLayer.Updater);

			// 25 frames are about 417 ms, under the 0.5 s life, so the single particle is still
			// alive. 35 frames are about 583 ms, past that life. A particle aged more than once
			// per frame would be gone before the first check.
			Run(system, 25);
			Assert.Equal(1, system.RootLayer.ParticlesCount);
			Run(system, 10);
			Assert.Equal(0, system.RootLayer.ParticlesCount);
		}

		[Fact]
		public void AParticleBornPastItsFirstKeyFrameMovesOnInsteadOfBeingLost()
		{
			// The first keyframe ends 5 ms into the half-second life, sooner than the leftover time
			// that most spawns of a frame are aged by.
			var frames = new KeyFrame2[3];
			frames[1].StartTimePercent = 0.01f;
			frames[2].StartTimePercent = 1.0f;
			var emitter = new EmitterResource { EmissionRate = 0.01f, Duration = -1.0f, LifeTime = 0.5f, ParticleLimit = 100, EmitProbability = 1.0f, EndEmitTimePercent = 1.0f };
			var system = new EmotionParticleSystem(7)
			{
				RootLayer = ParticleLayerBuilder.BuildLayers(new EmotionParticle(new[] { new EmotionParticleLayer(emitter, frames, null, null, null, (ParticlesFlags)5636280, 100, -1, -1) }), 1)
			};
			system.Begin();
			Assert.IsType<LayerUpdater5636280>(system.RootLayer.Updater);

			// 15 frames are 250 ms, which at one particle per 0.01 s is exactly 25 spawns, none
			// yet past the 0.5 s life. The exact count shows that no spawn was dropped.
			Run(system, 15);
			Assert.Equal(25, system.RootLayer.ParticlesCount);
		}

		[Fact]
		public void ALoopingBurstParticleWithNoLifeTimeEndsInsteadOfHangingTheUpdate()
		{
			// LayerUpdater1048036844 spawns its burst without a lifetime check.
			var emitter = new EmitterResource { Duration = -1.0f, LifeTime = 0.0f, ParticleLimit = 8, InitialParticleCount = 3, EmitProbability = 1.0f, EndEmitTimePercent = 1.0f, Loopback = true };
			var system = new EmotionParticleSystem(5)
			{
				RootLayer = ParticleLayerBuilder.BuildLayers(new EmotionParticle(new[] { new EmotionParticleLayer(emitter, KeyFrames(), null, null, null, (ParticlesFlags)1048036844, 8, -1, -1) }), 1)
			};
			system.Begin();
			Assert.IsType<LayerUpdater1048036844>(system.RootLayer.Updater);
			// The first frame releases the initial burst of three.
			Run(system, 1);
			Assert.Equal(3, system.RootLayer.ParticlesCount);

			// The second update runs on a worker so that a hang fails the test after 10 s instead
			// of blocking the run. The zero-lifetime burst particles are then all gone.
			Assert.True(global::System.Threading.Tasks.Task.Run(() => Run(system, 1)).Wait(10000), "the update returned");
			Assert.Equal(0, system.RootLayer.ParticlesCount);
		}

		[Fact]
		public void GeneratedUpdatersAreRegisteredUnderTheFlagsTheyAreNamedAfter()
		{
			Assert.NotEmpty(EmotionParticlesFactory.Updaters);
			foreach (var pair in EmotionParticlesFactory.Updaters)
			{
				// Each key's numeric flag value names its updater type, and no key has bits
				// outside SystemAffectFlagsMask.
				Assert.Equal("LayerUpdater" + (ulong)pair.Key, pair.Value.GetType().Name);
				Assert.Equal(pair.Key, pair.Key & ParticlesFlags.SystemAffectFlagsMask);
			}
		}

		[Fact]
		public unsafe void FlagsWithoutAGeneratedUpdaterRunOnTheUniversalOneAndWindCarriesTheParticles()
		{
			ParticlesFlags flags = ParticlesFlags.Default | ParticlesFlags.Wind;
			EmotionParticlesFactory.GetProcessors(flags, out ParticleProcessors processors);
			// Default | Wind has no generated updater, so the factory falls back to
			// UniversalLayerUpdater.
			Assert.IsType<UniversalLayerUpdater>(processors.Updater);

			var emitter = new EmitterResource
			{
				EmissionRate = 0.5f,
				Duration = -1.0f,
				LifeTime = 10.0f,
				ParticleLimit = 1,
				EmitProbability = 1.0f,
				EndEmitTimePercent = 1.0f,
				Wind = new Vector2D(60.0f, 0.0f)
			};
			var layer = new EmotionParticleLayer(emitter, KeyFrames(), null, null, null, flags, 4, -1, -1);
			var system = new EmotionParticleSystem(99)
			{
				RootLayer = ParticleLayerBuilder.BuildLayers(new EmotionParticle(new[] { layer }), 1)
			};
			system.Begin();

			// The first particle is born after half a second, then drifts with the wind for one more.
			Run(system, 90);

			Assert.Equal(1, system.RootLayer.ParticlesCount);
			// The buffer is pinned and its start is read as the first Particle.
			fixed (byte* data = system.RootLayer.ParticlesData)
			{
				Particle* particle = (Particle*)data;
				// One second at a wind of 60 units per second gives x near 60. This emitter sets
				// no speed or gravity, and y is expected to stay exactly 0.
				Assert.InRange(particle->Position.X, 55.0f, 65.0f);
				Assert.Equal(0.0f, particle->Position.Y);
				Assert.Equal(new Vector2D(100.0f, 100.0f), particle->EmitPosition);
			}
		}
	}
}
