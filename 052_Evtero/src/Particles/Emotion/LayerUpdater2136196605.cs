/*
 * Simulates one layer of a particle effect over a flat byte buffer read as Particle5488712
 * records. Each Update first ages and moves the live particles, then spawns new ones: an initial
 * burst per emitter context, then a steady stream timed by a per-context accumulator. Every live
 * particle also acts as an emitter context in the layer's BirthLayer, and particle i is kept in
 * step with that layer's context i because the two are added, removed and refreshed together.
 * Keyframes drive colour, size and frame: NextKeyFrame computes per-second rates that reach the
 * next keyframe on time, ProcessLifeTime detects when that time has passed, and StepParticle
 * integrates physics and render offsets.
 */
using System;
using System.Runtime.InteropServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Explicit offsets fix the byte layout, since Update reads the layer's raw ParticlesData
	/// buffer as an array of these records; bytes 12 to 15 and 60 to 63 are left unused.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	public unsafe struct Particle5488712
	{
		/// <summary>
		/// Total life in seconds, drawn once at spawn; keyframe start times are fractions of it.
		/// </summary>
		[FieldOffset(0)]
		public float LifeTime;

		/// <summary>
		/// Index of the keyframe the particle is moving toward, not the one it left, because
		/// NextKeyFrame advances it before computing rates.
		/// </summary>
		[FieldOffset(4)]
		public uint KeyFrameIndex;

		[FieldOffset(8)]
		public float ElapsedTime;

		/// <summary>
		/// Per-second rates set by NextKeyFrame and applied by StepParticle; zero holds the channel
		/// still.
		/// </summary>
		[FieldOffset(16)]
		public float DeltaColorR;

		[FieldOffset(20)]
		public float DeltaColorG;

		[FieldOffset(24)]
		public float DeltaColorB;

		[FieldOffset(28)]
		public float DeltaColorA;

		[FieldOffset(32)]
		public float ColorR;

		[FieldOffset(36)]
		public float ColorG;

		[FieldOffset(40)]
		public float ColorB;

		[FieldOffset(44)]
		public float ColorA;

		[FieldOffset(48)]
		public float DeltaSizeX;

		[FieldOffset(52)]
		public float SizeX;

		/// <summary>
		/// Size actually drawn: SizeX plus turbulence, clamped at zero and rebuilt from SizeX on
		/// every step.
		/// </summary>
		[FieldOffset(56)]
		public float RenderSizeX;

		/// <summary>
		/// Emitter position at spawn and never updated afterwards; Position is an offset from it,
		/// so the particle does not follow a moving emitter.
		/// </summary>
		[FieldOffset(64)]
		public Vector2D EmitPosition;

		[FieldOffset(72)]
		public Vector2D Position;

		/// <summary>
		/// Rebuilt each step from EmitPosition plus Position, then blended and offset; those
		/// offsets are never written back, so they do not accumulate across frames.
		/// </summary>
		[FieldOffset(80)]
		public Vector2D RenderPosition;

		/// <summary>
		/// Velocity in units per second, not a unit vector.
		/// </summary>
		[FieldOffset(88)]
		public Vector2D Direction;

		[FieldOffset(96)]
		public float RadialAccel;

		[FieldOffset(100)]
		public float TangentialAccel;

		[FieldOffset(104)]
		public float FrameSpeed;

		[FieldOffset(108)]
		public float Frame;
	}

	public class LayerUpdater2136196605 : LayerUpdater
	{
		/// <summary>
		/// Stride of one record in ParticlesData, so that pointer arithmetic over particles lands
		/// on record boundaries.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5488712);

		/// <summary>
		/// Fills a fresh record from the emitter settings and keyframe 0, each varied by its own
		/// random draw. delta places the spawn point along the emitter's last move: 0 gives its
		/// current position and 1 its previous one, so a particle with 0.008 s of leftover in a
		/// 0.016 s frame gets 0.5 and starts midway.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			// Each unorm is 1 - 2r for a draw r, so r = 0.25 gives 0.5; with LifeTime 2 and
			// LifeTimeVariance 0.5 that yields 2.25 s.
			float unorm = 1.0f - random.NextFloat() * 2;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * unorm;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			
			Vector2D emitterCtxDir;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterCtxDir);
			Vector2D.Multiply(in emitterCtxDir, delta, out emitterCtxDir);
			Vector2D.Add(in emitterContext.Position, in emitterCtxDir, out particle->EmitPosition);

			// The emitter function supplies the shape offset; jitter and the emitter's offset from
			// origin are added to it before the transform.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D pos);

			float x = random.NextFloat();
			pos.X += (x * 2 - 1) * emitter.PositionVariance.X;
			pos.X += emitter.EmitterPosition.X - origin.X;

			float y = random.NextFloat();
			pos.Y += (y * 2 - 1) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y - origin.Y;

		    // Only the 2x2 part of the transform (A, B, C, D) is applied, so the offset is rotated
		    // and scaled but not translated.
		    particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
		    particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

		    particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
		    particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

		    unorm = 1.0f - random.NextFloat() * 2;

		    // Angle and its variance are in degrees; the resulting unit vector goes through the
		    // same 2x2 transform as the position.
		    MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * unorm), out float cos, out float sin);

		    particle->Direction.X = transform.A * cos + transform.B * sin;
		    particle->Direction.Y = transform.C * cos + transform.D * sin;
		    
			unorm = 1.0f - random.NextFloat() * 2;

		    float speed = emitter.Speed + emitter.SpeedVariance * unorm;
		    particle->Direction.X *= speed;
		    particle->Direction.Y *= speed;

		    unorm = 1.0f - random.NextFloat() * 2;

		    particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * unorm;

		    unorm = 1.0f - random.NextFloat() * 2;

		    particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * unorm;

		    // Added after the speed scaling, so the inherited share of the emitter's velocity is
		    // not multiplied by the particle's own speed.
		    particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
		    particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

		    unorm = 1.0f - random.NextFloat() * 2;
			
			// Each channel mixes keyframe 0 with the emitter's colour by ColorInheritance (0 keeps
			// the keyframe, 1 copies the emitter, 0.5 averages them) and then adds jitter; size
			// does the same with SizeInheritance.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
		    particle->ColorR += layer.KeyFrames[0].ColorVariance.R * unorm;

		    unorm = 1.0f - random.NextFloat() * 2;

		    particle->ColorG = layer.KeyFrames[0].Color.G;
		    particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
		    particle->ColorG += layer.KeyFrames[0].ColorVariance.G * unorm;

		    unorm = 1.0f - random.NextFloat() * 2;

		    particle->ColorB = layer.KeyFrames[0].Color.B;
		    particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
		    particle->ColorB += layer.KeyFrames[0].ColorVariance.B * unorm;

		    unorm = 1.0f - random.NextFloat() * 2;

		    particle->ColorA = layer.KeyFrames[0].Color.A;
		    particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
		    particle->ColorA += layer.KeyFrames[0].ColorVariance.A * unorm;

		    unorm = 1.0f - random.NextFloat() * 2;

		    particle->SizeX = layer.KeyFrames[0].Size.X;
		    particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
		    particle->SizeX += layer.KeyFrames[0].SizeVariance.X * unorm;
		    // RenderSizeX equals SizeX until the first step adds turbulence.
		    particle->RenderSizeX = particle->SizeX;

		    unorm = 1.0f - random.NextFloat() * 2;

		    particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * unorm;

		    unorm = 1.0f - random.NextFloat() * 2;

		    particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * unorm;
		}

		/// <summary>
		/// Runs one frame for the layer: updates live particles, then emits. frameTime is in
		/// milliseconds, so 16 becomes 0.016 s.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;
			// Turns a leftover emit time into the fraction of this frame that InitParticle uses as
			// delta.
			float invTimeInSeconds = 1 / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;

			// Pinning the buffer keeps the particle pointers valid for the whole update, including
			// emission into slots past ParticlesCount.
			fixed (byte* ptrParticles = layer.ParticlesData)
			{
				Particle5488712* particles = (Particle5488712*)ptrParticles;

				Layer birth = layer.BirthLayer;

				// Per-frame physics values scaled by this frame's scale; its ElapsedTime drives
				// turbulence drift equally for every particle.
				PhysicsEnvironmentContext* physics = stackalloc PhysicsEnvironmentContext[1];

				physics->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physics);

				//Update
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime ages the particle and reports whether it is still before its
					// target keyframe; only then is it stepped.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
						StepParticle(layer.PhysicsEnvironment, physics, particles + i, timeInSeconds);
					else
					{
						// Once the keyframe is passed, NextKeyFrame either sets up the next
						// segment or ends the particle. Ending calls RemoveEmitter(i) on the child
						// layer and moves the last particle into slot i; the i-- then reprocesses
						// slot i, which now holds that not yet updated particle.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
						{
							birth.RemoveEmitter(i);

							layer.ParticlesCount--;

							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes this frame's aging because the repeat pass adds it again, so
							// the particle is checked against its new keyframe without being aged
							// twice.
							particles[i].ElapsedTime -= timeInSeconds;
						}
						i--;
						continue;
					}

					// Child context i belongs to particle i; PrevPosition keeps last frame's
					// position so the child layer can place its spawns along the move.
					ref EmitterContext emitterContext = ref birth.EmitterContexts[i];

					emitterContext.PrevPosition = emitterContext.Position;

					emitterContext.Position = particles[i].RenderPosition;
					emitterContext.Direction = particles[i].Direction;
					emitterContext.Color.R = particles[i].ColorR;
					emitterContext.Color.G = particles[i].ColorG;
					emitterContext.Color.B = particles[i].ColorB;
					emitterContext.Color.A = particles[i].ColorA;
					emitterContext.Size.X = particles[i].RenderSizeX;
				}
				
				//Emit
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;

				// Emission stops at the smaller of the configured limit and the buffer capacity.
				uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particlesLimit > layer.Capacity)
					particlesLimit = layer.Capacity;

				// Initial burst: each context spawns its pending EmitParticleCount at its current
				// position (delta 0) until the limit is hit; any remainder stays pending for a
				// later frame.
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];

					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0);
						// Sets the channel rates toward the next keyframe.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

						ref EmitterContext info = ref birth.AddEmitter();

						info.Position = particles[layer.ParticlesCount].RenderPosition;
						info.PrevPosition = info.Position;
						info.Direction = particles[layer.ParticlesCount].Direction;
						info.Color.R = particles[layer.ParticlesCount].ColorR;
						info.Color.G = particles[layer.ParticlesCount].ColorG;
						info.Color.B = particles[layer.ParticlesCount].ColorB;
						info.Color.A = particles[layer.ParticlesCount].ColorA;
						info.Size.X = particles[layer.ParticlesCount].RenderSizeX;
						// Each new particle becomes an emitter for the child layer. The child
						// draws once to decide whether it emits; float.MinValue elapsed time marks
						// it silent, and the rate loop skips it.
						info.EmitParticleCount = birth.EmitterEnvironment.InitialParticleCount;
						info.EmitCount = 0;
						info.LifeTime = particles[layer.ParticlesCount].LifeTime;
						info.ElapsedTime = random.NextFloat() <= birth.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate acts as seconds between particles: the accumulator fires once per
				// whole interval.
				float emitRate = emitterEnvironment.EmissionRate;
				
				if (emitRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];

						// The context's age advances even in frames where nothing is emitted,
						// since Duration and the emission window are measured against it.
						emitterContext.ElapsedTime += timeInSeconds;

						// A context that failed its probability roll never emits over time.
						if (emitterContext.ElapsedTime < 0)
							continue;

						// A Duration of -1 means no limit.
						if (emitterEnvironment.Duration != -1.0f && emitterContext.ElapsedTime > emitterEnvironment.Duration)
							continue;

						// The window is a fraction of the context's lifetime; with start 0.2 and
						// end 0.8 over a 5 s life it emits only between 1 s and 4 s. The default 0
						// to 1 skips the check.
						if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1.0f)
						{
							float start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
								continue;
						}

						// Carries over last frame's remainder. With EmitCount 0.002, a 0.016 s
						// frame and EmissionRate 0.005, rateCount is 0.018, so three particles
						// spawn with leftovers 0.013, 0.008 and 0.003, and 0.003 is kept.
						float rateCount = emitterContext.EmitCount + timeInSeconds;
						
						while (rateCount >= emitRate && layer.ParticlesCount < particlesLimit)
						{
							// After the subtraction, rateCount is how long ago within the frame
							// this particle was born, so earlier births sit nearer the emitter's
							// previous position.
							rateCount -= emitRate;

							InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, rateCount * invTimeInSeconds);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, rateCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								ref EmitterContext info = ref birth.AddEmitter();

								// PrevPosition is taken before the leftover step so the child
								// context spans the particle's first movement.
								info.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

								StepParticle(layer.PhysicsEnvironment, physics, particles + layer.ParticlesCount, rateCount);

								info.Position = particles[layer.ParticlesCount].RenderPosition;
								info.Direction = particles[layer.ParticlesCount].Direction;
								info.Color.R = particles[layer.ParticlesCount].ColorR;
								info.Color.G = particles[layer.ParticlesCount].ColorG;
								info.Color.B = particles[layer.ParticlesCount].ColorB;
								info.Color.A = particles[layer.ParticlesCount].ColorA;
								info.Size.X = particles[layer.ParticlesCount].RenderSizeX;
								info.EmitParticleCount = birth.EmitterEnvironment.InitialParticleCount;
								// Set one frame below zero, so when the child adds the same frame
								// time its accumulator equals this particle's age.
								info.EmitCount = rateCount - timeInSeconds;
								info.LifeTime = particles[layer.ParticlesCount].LifeTime;
								info.ElapsedTime = random.NextFloat() <= birth.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

								layer.ParticlesCount++;
							}
						}

						// Only reached when the limit stopped emission; the backlog is cut to less
						// than one interval instead of being carried, so 0.018 with rate 0.005
						// becomes 0.003.
						if (rateCount >= emitRate)
							rateCount %= emitRate;

						emitterContext.EmitCount = rateCount;
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and returns true while it is before the start of keyframe
		/// KeyFrameIndex; with LifeTime 2 and StartTimePercent 0.5 it returns false from 1 s on.
		/// Passing 0 only re-checks.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		
		/// <summary>
		/// Scales gravity and wind by the layer scale into the per-frame context; every other
		/// physics setting is read unscaled from the environment.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds: channels move by their rates, velocity by the
		/// summed accelerations, then position by the new velocity plus wind. RenderPosition and
		/// RenderSizeX are then built from scratch.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D acceleration = Vector2D.Zero;

			// Radial and tangential accelerations need a direction from the emit point, so they
			// are skipped when the particle sits exactly on it, which avoids normalizing a zero
			// vector.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D radial;
				Vector2D.Normalize(particle->Position, out radial);

				// The radial direction turned a quarter turn, perpendicular to it.
				Vector2D tangential = new Vector2D(radial.Y, -radial.X);

				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;

				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				
				acceleration.X = radial.X + tangential.X;
				acceleration.Y = radial.Y + tangential.Y;
			}

			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;

			Vector2D magnetPoint;

			// The pull toward MagneticPoint grows with the distance from the particle's unblended
			// position, like a spring.
			magnetPoint.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magnetPoint.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(acceleration, magnetPoint, out acceleration);

			Vector2D airResistance;

			// Drag opposes the velocity in proportion to its size.
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(acceleration, airResistance, out acceleration);

			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind shifts the position directly and never enters the velocity, so drag does not
			// act on it.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Blends toward BlendPosition by age fraction times the multiplier; at half life with
			// multiplier 1 the weight is 0.5.
			float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);
			
			// The age fraction picks the point on the Bezier curve that is added as an offset.
			float value = particle->ElapsedTime / particle->LifeTime;

			Vector2D renderPosOffset;
			Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint,
											  value, out renderPosOffset);

			Vector2D.Add(particle->RenderPosition, renderPosOffset, out particle->RenderPosition);

			// The turbulence sample point moves with the layer's elapsed time, so the field drifts
			// even under still particles.
			int sampleX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int sampleY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			sampleX = sampleX < 0 ? -sampleX : sampleX;
			sampleY = sampleY < 0 ? -sampleY : sampleY;

			// Mirrored tiling: even tiles read the map as is and odd tiles read it flipped. With
			// Width 64, sample 70 is tile 1, offset 6, mirrored to 64 - 1 - 6 = 57.
			int repeatX = sampleX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int repeatY = sampleY / physicsEnvironment.TurbulenceMapImageSize.Height;

			int offsetX = sampleX - repeatX * physicsEnvironment.TurbulenceMapImageSize.Width;
			int offsetY = sampleY - repeatY * physicsEnvironment.TurbulenceMapImageSize.Height;
			
			offsetX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (offsetX << 1)) * (repeatX & 1);
			offsetY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (offsetY << 1)) * (repeatY & 1);

			// Turbulence ramps in linearly over TurbulenceFadeInTime seconds of particle age, then
			// stays at full strength.
			float turbulenceFadeInFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (turbulenceFadeInFactor > 1)
				turbulenceFadeInFactor = 1;

			byte* ptrImage = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
			
			Vector2D turbulence;
			
			// X reads the map at (offsetX, offsetY); Y reads the same column at the vertically
			// flipped row, so one map gives two different components.
			turbulence.X = (ptrImage + offsetX)[offsetY * physicsEnvironment.TurbulenceMapImageSize.Width];
			turbulence.Y = (ptrImage + offsetX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - offsetY) * physicsEnvironment.TurbulenceMapImageSize.Width];

			// Maps a byte from 0..255 to -1..1: 0 gives -1 and 255 gives 1.
			Vector2D.Multiply(turbulence, 2.0f / 255.0f, out turbulence);

			Vector2D.Subtract(turbulence, 1.0f, out turbulence);

			Vector2D affectPos;
			Vector2D.Multiply(turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeInFactor, out affectPos);
			Vector2D.Add(particle->RenderPosition, affectPos, out particle->RenderPosition);

			float affectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeInFactor;

			// Only the X component of the turbulence changes size; the clamp keeps the drawn size
			// from going negative.
			particle->RenderSizeX += turbulence.X * affectSize;

			if (particle->RenderSizeX < 0)
				particle->RenderSizeX = 0;
		}

		/// <summary>
		/// Starts the segment toward the next keyframe: advances KeyFrameIndex and gives each
		/// flagged channel a per-second rate that lands on the next keyframe's value plus jitter
		/// exactly at that keyframe's start time. Returns false when the particle should be
		/// removed.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
		{
			// At the last keyframe the particle dies unless Loopback is set and it has a lifetime.
			// With Loopback, it restarts from keyframe 0 with its age reset.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
					return false;

				// On loopback the channels keep their current values and animate from there toward
				// keyframe 1.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			ref KeyFrame2 currentKeyframe = ref keyframes[particle->KeyFrameIndex];
			ref KeyFrame2 nextKeyframe = ref keyframes[++particle->KeyFrameIndex];

			// The flags of the keyframe being left decide which channels animate in this segment.
			ParticlesFlags updateFlags = currentKeyframe.UpdateFlags;

			// Reciprocal of the time left until the next keyframe. With LifeTime 2, next start 0.5
			// and ElapsedTime 0.2, 0.8 s remain, so ColorA going from 1 to 0 gets a rate of -1.25
			// per second.
			float denominator = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			// An unflagged channel gets a zero rate and holds its value for the segment.
			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				float unorm = 1.0f - random.NextFloat() * 2;
		        
		        float color = nextKeyframe.Color.R;
				 
				particle->DeltaColorR = (color + nextKeyframe.ColorVariance.R * unorm - particle->ColorR) * denominator;
		    }
		    else
		    	particle->DeltaColorR = 0;
			
			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
			    float unorm = 1.0f - random.NextFloat() * 2;
			    
			    float color = nextKeyframe.Color.G;

				particle->DeltaColorG = (color + nextKeyframe.ColorVariance.G * unorm - particle->ColorG) * denominator;
		    }
		    else
		    	particle->DeltaColorG = 0;
		    
			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
			    float unorm = 1.0f - random.NextFloat() * 2;

				float color = nextKeyframe.Color.B;

				particle->DeltaColorB = (color + nextKeyframe.ColorVariance.B * unorm - particle->ColorB) * denominator;
		    }
		    else
		    	particle->DeltaColorB = 0;

		    if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
			    float unorm = 1.0f - random.NextFloat() * 2;

				float color = nextKeyframe.Color.A;

				particle->DeltaColorA = (color + nextKeyframe.ColorVariance.A * unorm - particle->ColorA) * denominator;
		    }
		    else
		    	particle->DeltaColorA = 0;

	        if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
			    float unorm = 1.0f - random.NextFloat() * 2;
			    
				particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * 
				                                            unorm - particle->SizeX) * denominator;
			}
			else
				particle->DeltaSizeX = 0;

			// Drawn whether or not the Frame flag is set, since both branches use it: a flagged
			// segment aims Frame at the next keyframe, and otherwise FrameSpeed is redrawn from
			// the emitter.
			float frameUnorm = 1.0f - random.NextFloat() * 2;

			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * 
				                                           frameUnorm - particle->Frame) * denominator;
			}
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * frameUnorm;

			return true;
		}
	}
}
