/*
 * Advances the particles of one emitter layer each frame and spawns new ones, where each particle
 * also acts as an emitter for two linked layers. Update first steps every live particle: when
 * ProcessLifeTime reports that a keyframe boundary has passed, NextKeyFrame moves the particle on,
 * and a particle that has run out of keyframes hands its final state to a new emitter on the death
 * layer. Update then lets each emitter context of this layer emit an initial burst and a
 * rate-driven stream, building each particle with InitParticle. Each particle has a matching
 * emitter context at the same index in the birth layer, and that context is refreshed with the
 * particle's position, direction, colour and size after every step. StepParticle applies the
 * keyframe deltas, forces, blending, a curve offset and a turbulence map to a particle.
 */
using System;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// The updater is for a layer that is a Emitter.
	/// </summary>
	public class LayerUpdater2136458751 : LayerUpdater
	{
		/// <summary>
		/// The size of the particle.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5750856);

		/// <summary>
		/// Initializes a particle.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle,
			float delta)
		{
			Emitter emitter = layer.Emitter;
			float value;

			// life time
			value = 1f - random.NextFloat() * 2f;
			// The expression 1 - r * 2 turns a random fraction into a factor between about -1 and
			// 1, so the variance spreads the lifetime evenly on both sides of the base value.
			particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * value);

			// frame index
			particle->KeyFrameIndex = 0;

			// elapsed time
			particle->ElapsedTime = 0;

			// emit position
			Vector2D deltaPosition = new Vector2D(emitterContext.PrevPosition.X - emitterContext.Position.X,
				emitterContext.PrevPosition.Y - emitterContext.Position.Y);
			// The delta argument is a fraction of the frame: 0 places the particle at the
			// emitter's current position and 1 places it at the previous position. Rate-driven
			// spawns pass their leftover time here, so particles born earlier in the frame sit
			// further back along the emitter's path.
			Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);

			particle->EmitPosition.X = emitterContext.Position.X + deltaPosition.X;
			particle->EmitPosition.Y = emitterContext.Position.Y + deltaPosition.Y;

			// position
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D p);

			value = random.NextFloat();
			p.X += ((value * 2f) - 1.0f) * emitter.PositionVariance.X;
			p.X += emitter.EmitterPosition.X - origin.X;

			value = random.NextFloat();
			p.Y += ((value * 2f) - 1.0f) * emitter.PositionVariance.Y;
			p.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the linear part of the transform (A, B, C, D) is applied. Position stays an
			// offset from EmitPosition, and the two are summed into RenderPosition.
			particle->Position.X = transform.A * p.X + transform.B * p.Y;
			particle->Position.Y = transform.C * p.X + transform.D * p.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// direction
			value = 1f - random.NextFloat() * 2f;
			// The initial velocity is a unit vector at the randomised angle, rotated by the same
			// linear transform and then scaled by a randomised speed.
			CosSin(ToRadians(emitter.Angle + (emitter.AngleVariance * value)), out float cos, out float sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;

			value = 1f - random.NextFloat() * 2f;
			float speed = emitter.Speed + (emitter.SpeedVariance * value);
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			// radial accel
			value = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * value);

			// tangential accel
			value = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * value);

			// speed inheritance
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// colorR
			value = 1f - random.NextFloat() * 2f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Colour inheritance blends the keyframe colour with the parent's colour. With
			// inheritance 0.25, a keyframe R of 1 and a parent R of 0, the result is 0.75 before
			// the variance is added.
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * value;

			// colorG
			value = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * value;

			// colorB
			value = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * value;

			// colorA
			value = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * value;

			// sizeX
			value = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * value;
			// RenderSizeX starts equal to SizeX; only StepParticle's turbulence later makes the
			// two differ.
			particle->RenderSizeX = particle->SizeX;

			// Rotate
			value = 1f - random.NextFloat() * 2f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * value;

			// Frame
			value = 1f - random.NextFloat() * 2f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * value;

			// FrameSpeed
			value = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
		}

		/// <summary>
		/// Updates the layer.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds. For example, 16 ms gives deltaInSeconds 0.016 and
			// frameTimeRatio 62.5, and frameTimeRatio turns leftover seconds into the frame
			// fraction that InitParticle expects.
			float deltaInSeconds = frameTime * 0.001f;
			float frameTimeRatio = 1f / deltaInSeconds;

			// sync elapsed time
			layer.ElapsedTime += deltaInSeconds;

			fixed (byte* buffer = layer.ParticlesData)
			{
				Particle5750856* particles = (Particle5750856*)buffer;
				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;

				// The context holds gravity and wind scaled by the caller's scale vector, plus the
				// layer time, and is shared by every StepParticle call in this update.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				// simulate each particle
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime adds the frame time and reports whether the particle is
					// still short of its current target keyframe.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], deltaInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							// The birth layer's emitter at index i belongs to particle i. It is
							// removed together with the particle, and the last particle is moved
							// into slot i just below.
							birthLayer.RemoveEmitter(i);

							ref EmitterContext context = ref deathLayer.AddEmitter();
							context.Position = particles[i].RenderPosition;
							context.PrevPosition = context.Position;
							context.Direction = particles[i].Direction;
							context.Color.R = particles[i].ColorR;
							context.Color.G = particles[i].ColorG;
							context.Color.B = particles[i].ColorB;
							context.Color.A = particles[i].ColorA;
							context.Size.X = particles[i].RenderSizeX;
							context.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							context.EmitCount = 0;
							context.LifeTime = particles[i].LifeTime;
							// The emitter passes its probability roll only if a random fraction is
							// at or below EmitProbability. On a failed roll its time starts at
							// float.MinValue, so it never reaches zero and skips the timed
							// emission, though its initial burst still runs.
							context.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The frame time is taken back so that the retry of the same index
							// adds it again and measures it against the new keyframe's boundary,
							// rather than counting it twice.
							particles[i].ElapsedTime -= deltaInSeconds;
						}

						// Index i is processed again: either the particle that was swapped in from
						// the end, or the same particle now checked against its new keyframe.
						i--;
						continue;
					}

					// A surviving particle updates its birth-layer emitter. The old position
					// becomes PrevPosition, which InitParticle uses to spread that emitter's
					// children along its path.
					ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Position = particles[i].RenderPosition;
					emitterContext.Direction = particles[i].Direction;
					emitterContext.Color.R = particles[i].ColorR;
					emitterContext.Color.G = particles[i].ColorG;
					emitterContext.Color.B = particles[i].ColorB;
					emitterContext.Color.A = particles[i].ColorA;
					emitterContext.Size.X = particles[i].RenderSizeX;
				}

				// prepare emitter function
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				// emit initial particles
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The limit is capped at the buffer capacity so that writes at
				// particles[ParticlesCount] stay inside ParticlesData.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;

				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];

					// Each context emits its initial burst, one particle per pass, until the burst
					// is used up or the limit is hit. Any part of the burst left when the limit is
					// reached waits for a later frame.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random,
							layer,
							ref emitterContext,
							origin,
							transform,
							&particles[layer.ParticlesCount],
							0);

						// This moves the new particle from keyframe 0 toward keyframe 1 and sets
						// its per-second deltas.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

						ref EmitterContext context = ref birthLayer.AddEmitter();
						context.Position = particles[layer.ParticlesCount].RenderPosition;
						context.PrevPosition = context.Position;
						context.Direction = particles[layer.ParticlesCount].Direction;
						context.Color.R = particles[layer.ParticlesCount].ColorR;
						context.Color.G = particles[layer.ParticlesCount].ColorG;
						context.Color.B = particles[layer.ParticlesCount].ColorB;
						context.Color.A = particles[layer.ParticlesCount].ColorA;
						context.Size.X = particles[layer.ParticlesCount].RenderSizeX;
						// Every new particle gets its own birth-layer emitter at the same index,
						// with that layer's initial burst count.
						context.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						context.EmitCount = 0;
						context.LifeTime = particles[layer.ParticlesCount].LifeTime;
						context.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				// simulate emitters
				ref EmitterEnvironment emitExtra = ref layer.EmitterEnvironment;
				float emissionRate = emitExtra.EmissionRate;
				if (emissionRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						// The compound assignment stores the advanced time back into the context
						// and also keeps a local copy.
						float elapsedTime = emitterContext.ElapsedTime += deltaInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0)
							continue;

						// process emit time
						if (emitExtra.Duration != -1 && elapsedTime > emitExtra.Duration)
							continue;

						// process emit percent
						if (emitExtra.StartEmitTimePercent != 0 || emitExtra.EndEmitTimePercent != 1)
						{
							// The window is measured against the emitter's own lifetime. With a
							// lifetime of 2 s, a start of 0.25 and an end of 0.75, the emitter
							// only emits between 0.5 s and 1.5 s.
							float startTime = emitExtra.StartEmitTimePercent * emitterContext.LifeTime;
							float endTime = emitExtra.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < startTime ||
								emitterContext.ElapsedTime > endTime)
								continue;
						}

						// emit particles within this frame
						float emitCount = emitterContext.EmitCount + deltaInSeconds;

						// EmitCount collects seconds, and each EmissionRate seconds produce one
						// particle. For example, with a stored 0.01, a frame of 0.016 and a rate
						// of 0.01, the total is 0.026. One particle is spawned with 0.016 s left
						// over and another with 0.006 s left over, and 0.006 is kept for the next
						// frame.
						while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							emitCount -= emissionRate;

							InitParticle(random,
								layer,
								ref emitterContext,
								origin,
								transform,
								&particles[layer.ParticlesCount],
								emitCount * frameTimeRatio);

							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

							// The particle is advanced by the time left over after its spawn. If
							// that time passes a keyframe, the particle moves on to its next
							// keyframe as a live particle does, and it is not counted only when
							// NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								ref EmitterContext context = ref birthLayer.AddEmitter();
								// PrevPosition is taken before the catch-up step, so this
								// emitter's first path runs from the spawn point to where the
								// particle is after the leftover time.
								context.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

								StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);

								context.Position = particles[layer.ParticlesCount].RenderPosition;
								context.Direction = particles[layer.ParticlesCount].Direction;
								context.Color.R = particles[layer.ParticlesCount].ColorR;
								context.Color.G = particles[layer.ParticlesCount].ColorG;
								context.Color.B = particles[layer.ParticlesCount].ColorB;
								context.Color.A = particles[layer.ParticlesCount].ColorA;
								context.Size.X = particles[layer.ParticlesCount].RenderSizeX;
								context.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								context.EmitCount = emitCount - deltaInSeconds;
								context.LifeTime = particles[layer.ParticlesCount].LifeTime;
								context.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

								layer.ParticlesCount++;
							}
						}

						// The loop only ends with emitCount at or above the rate when the particle
						// limit stopped it. The modulo drops the backlog so that a later frame
						// does not burst out all the missed particles.
						if (emitCount >= emissionRate)
							emitCount %= emissionRate;

						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}

		/// <summary>
		/// True if the particle is alive, if false, the particle is dead.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			// KeyFrameIndex holds the keyframe being moved toward, so the particle stays on it
			// until elapsed time reaches that keyframe's start percent of the lifetime. For
			// example, a start of 0.5 and a lifetime of 2 s give a boundary at 1 s.
			return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}

		/// <summary>
		/// Converts the physics environment parameters to context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// Gravity and wind are scaled component-wise by the caller's scale.
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Applies the physics with elapsed time to the particle.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
		{
			// evolution colors
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			// The deltas are per-second rates that NextKeyFrame set, so after the full keyframe
			// interval each value arrives at the keyframe's target.
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			// evolution sizes
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			// evolution Rotate
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			// evolution Frame
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			// Radial and tangential acceleration need a direction from the emit point. They are
			// skipped while the particle sits exactly on that point, where there is no vector to
			// normalise.
			Vector2D normal = Vector2D.Zero;

			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(particle->Position, out Vector2D radialAccel);
				// (y, -x) is the radial direction turned by a quarter turn, so TangentialAccel
				// pushes the particle around the emit point instead of away from it.
				Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

				radialAccel.X *= particle->RadialAccel;
				radialAccel.Y *= particle->RadialAccel;

				tangentialAccel.X *= particle->TangentialAccel;
				tangentialAccel.Y *= particle->TangentialAccel;

				normal.X = radialAccel.X + tangentialAccel.X;
				normal.Y = radialAccel.Y + tangentialAccel.Y;
			}

			normal.X += context->Gravity.X;
			normal.Y += context->Gravity.Y;

			// Magnetic
			Vector2D delMagneticNormal = new Vector2D();
			// The magnetic pull grows with the particle's distance from MagneticPoint, measured
			// from its physical position without the render offsets.
			delMagneticNormal.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			delMagneticNormal.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(normal, delMagneticNormal, out normal);

			// Resistance
			Vector2D attenuationNormal = new Vector2D();
			// Air resistance opposes the current velocity in proportion to it.
			attenuationNormal.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			attenuationNormal.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(normal, attenuationNormal, out normal);

			// update particle direction
			particle->Direction.X += normal.X * timeInSeconds;
			// Velocity is updated before position, so the move below already uses the new
			// velocity.
			particle->Direction.Y += normal.Y * timeInSeconds;

			// update particle position
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Coordinate system
			float blendPositionPercent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			// These render-only offsets are rebuilt from Position each step and are never written
			// back, so blending, the curve and turbulence do not add up across frames.
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendPositionPercent, out particle->RenderPosition);

			// The curve is sampled by the fraction of lifetime elapsed, and its point is added as
			// an offset.
			float curvePositionPercent = particle->ElapsedTime / particle->LifeTime;
			Vector2D.CubicBezierInterpolation(
				physicsEnvironment.StartPoint,
				physicsEnvironment.CPoint1,
				physicsEnvironment.CPoint2,
				physicsEnvironment.EndPoint,
				curvePositionPercent,
				out Vector2D point);

			Vector2D.Add(particle->RenderPosition, point, out particle->RenderPosition);

			// Turbulence effect
			int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			// The turbulence map scrolls with layer time, and casting to int truncates the
			// coordinates to whole pixels.
			int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			// since the matrix always correct, just linear folding
			x = x < 0 ? -x : x;
			y = y < 0 ? -y : y;

			int t1X = x / physicsEnvironment.TurbulenceMapImageSize.Width;
			int t1Y = y / physicsEnvironment.TurbulenceMapImageSize.Height;

			int t2X = x - t1X * physicsEnvironment.TurbulenceMapImageSize.Width;
			int t2Y = y - t1Y * physicsEnvironment.TurbulenceMapImageSize.Height;

			// Odd tiles are mirrored so that neighbouring tiles meet without a seam. With a width
			// of 64 and x = 70, t1X = 1 and t2X = 6, so t2X becomes 6 + 63 - 12 = 57. With x =
			// 130, t1X = 2 and t2X stays 2.
			t2X += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (t2X << 1)) * (t1X & 0x01);
			t2Y += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (t2Y << 1)) * (t1Y & 0x01);

			// Turbulence fades in over TurbulenceFadeInTime seconds of particle life and then
			// stays at full strength.
			float turbulencePercent = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (turbulencePercent > 1)
				turbulencePercent = 1;

			byte* image = (byte*)physicsEnvironment.TurbulenceMapImage;
			Vector2D turbulence;
			turbulence.X = image[t2X + t2Y * physicsEnvironment.TurbulenceMapImageSize.Width];
			// The X component comes from the pixel at the folded position, and the Y component
			// from the vertically flipped row of the same map.
			turbulence.Y = image[t2X + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - t2Y) * physicsEnvironment.TurbulenceMapImageSize.Width];

			// Each byte from 0 to 255 is mapped to the range -1 to 1. For example, 255 gives 255 /
			// 255 * 2 - 1 = 1, and 0 gives -1.
			Vector2D.Multiply(turbulence, 1f / byte.MaxValue * 2f, out turbulence);
			Vector2D.Subtract(turbulence, 1f, out turbulence);
			Vector2D.Multiply(turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulencePercent, out Vector2D evolution);
			Vector2D.Add(particle->RenderPosition, evolution, out particle->RenderPosition);

			float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * turbulencePercent;
			// Size turbulence reuses the Y sample and is clamped so the rendered size never goes
			// negative.
			particle->RenderSizeX += turbulence.Y * turbulenceAffectSize;
			if (particle->RenderSizeX < 0.0f)
				particle->RenderSizeX = 0.0f;
		}

		/// <summary>
		/// Moves the particle to the next frame.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
		{
			float value;

			// The last keyframe has no successor. Without loopback, or with no lifetime, the
			// particle dies; with it, the particle restarts at keyframe 0 and elapsed time 0.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// A single keyframe cannot loop, because the index would move to 1, so that case
				// dies as well.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;

				// On loopback the particle keeps its current colour, size and rotation. Only the
				// index and elapsed time restart, so the deltas below lead smoothly from those
				// values toward keyframe 1.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which properties move during the coming
			// interval. Each property whose flag is clear holds still, because its delta is set to
			// 0.
			ParticlesFlags updateFlags = currentFrame.UpdateFlags;

			// move to the next frame
			particle->KeyFrameIndex++;

			// calcuateEvolution
			float invDuration;
			ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];
			// For example, with a lifetime of 2 s, a next start of 0.5 and 0.2 s elapsed, 0.8 s
			// remain, so invDuration is 1.25. Moving ColorR from 0 to 1 then gives a delta of 1.25
			// per second.
			invDuration = 1f / ((nextFrame.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);

			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				value = 1f - random.NextFloat() * 2f;
				float val = nextFrame.Color.R;
				particle->DeltaColorR = (val + (nextFrame.ColorVariance.R * value) - particle->ColorR) * invDuration;
			}
			else
			{
				particle->DeltaColorR = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				value = 1f - random.NextFloat() * 2f;
				float val = nextFrame.Color.G;
				particle->DeltaColorG = (val + (nextFrame.ColorVariance.G * value) - particle->ColorG) * invDuration;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				value = 1f - random.NextFloat() * 2f;
				float val = nextFrame.Color.B;
				particle->DeltaColorB = (val + (nextFrame.ColorVariance.B * value) - particle->ColorB) * invDuration;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				value = 1f - random.NextFloat() * 2f;
				float val = nextFrame.Color.A;
				particle->DeltaColorA = (val + (nextFrame.ColorVariance.A * value) - particle->ColorA) * invDuration;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				value = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (nextFrame.Size.X + (nextFrame.SizeVariance.X * value) - particle->SizeX) * invDuration;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				value = 1f - random.NextFloat() * 2f;
				particle->DeltaRotate = (nextFrame.Rotate + nextFrame.RotateVariance * value - particle->Rotate) * invDuration;
			}
			else
			{
				particle->DeltaRotate = 0;
			}

			// The random value is drawn before the branch, so both branches take exactly one draw
			// from the generator. Without the Frame flag, FrameSpeed is re-rolled from the
			// emitter's base speed and variance.
			value = 1f - random.NextFloat() * 2f;
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * value - particle->Frame) * invDuration;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
			}

			return true;
		}
	}
}
