/*
 * Advances one particle layer per frame. It ages and moves the live particles, removes the ones
 * that finish their last keyframe, and emits new ones from the layer's emitter contexts. Particles
 * live as fixed-size records in the layer's byte buffer, which is pinned and walked by pointer; a
 * removed particle's slot is filled by moving the last record into it. A dying particle passes its
 * render position, direction, color, size and lifetime to a new emitter context on the death
 * layer, so that layer can spawn from where the particle ended. Between keyframes each property
 * changes at a per-second rate set by NextKeyFrame, and StepParticle applies those rates together
 * with forces and a turbulence map.
 */
using System;
using System.Numerics;

using Evtero.Utils;
using RandomNumberGenerator = Evtero.Utils.XorshiftRandom;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1064814062 : LayerUpdater
	{
		/// <summary>
		/// Size in bytes of one particle record; Update treats ParticlesData as an array of records
		/// of this size, indexed up to Capacity.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle7848008);

		/// <summary>
		/// Fills a fresh particle from the emitter settings, keyframe 0 and the emitter context.
		/// delta is the fraction of the frame by which the spawn point is pulled back toward the
		/// context's previous position. Only start values are set here; the change rates come from
		/// the NextKeyFrame call that Update makes right after.
		/// </summary>
		protected unsafe void InitParticle(RandomNumberGenerator random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
		{
			Vector2D randomCos;
			Vector2D temp;
			Vector2D pos;

			ref Emitter emitter = ref layer.Emitter;

			// Each draw maps NextFloat's r to 1 - 2r, so r = 0 gives 1 and r = 0.5 gives 0. A base
			// plus variance times this spreads around the base: lifetime 2, variance 0.5 and r =
			// 0.25 give 2.25.
			float nextRandom = 1f - random.NextFloat() * 2f;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * nextRandom;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;

			Vector2D emitterOffset;
			// EmitPosition lies on the segment from Position back toward PrevPosition. Delta 0
			// gives Position, and delta 0.25 gives Position plus a quarter of (PrevPosition -
			// Position).
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitterOffset);
			Vector2D.Multiply(in emitterOffset, delta, out emitterOffset);

			Vector2D.Add(in emitterContext.Position, in emitterOffset, out particle->EmitPosition);

			// pos is the spawn offset from the emitter shape; the position jitter and the emitter
			// offset from origin are added to it before the transform.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos);

			randomCos.X = random.NextFloat();

			// Jitter is (2r - 1) times PositionVariance.X, so r = 0.75 with a variance of 10 moves
			// the spawn by +5.
			pos.X += ((randomCos.X * 2f) - 1f) * emitter.PositionVariance.X;
			pos.X += emitter.EmitterPosition.X - origin.X;

			randomCos.Y = random.NextFloat();

			pos.Y += ((randomCos.Y * 2f) - 1f) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y - origin.Y;

			// Position is kept relative to EmitPosition and goes through the 2x2 matrix (A B; C
			// D); RenderPosition holds the absolute spot until StepParticle recomputes it.
			particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
			particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The launch direction is the spawn offset plus DirectionOrigin, normalized. The zero
			// check keeps Normalize from working on a zero length, so the direction stays zero and
			// the particle starts with only inherited speed.
			pos.X += emitter.DirectionOrigin.X;
			pos.Y += emitter.DirectionOrigin.Y;

			if ((pos.X != 0f) || (pos.Y != 0f))
			{
				Vector2D.Normalize(in pos, out pos);
			}

			// The transform is applied after normalizing, so a scaling matrix also scales the
			// launch speed.
			particle->Direction.X = transform.A * pos.X + transform.B * pos.Y;
			particle->Direction.Y = transform.C * pos.X + transform.D * pos.Y;

			nextRandom = 1f - random.NextFloat() * 2f;

			float speed = emitter.Speed + emitter.SpeedVariance * nextRandom;

			particle->Direction.X = particle->Direction.X * speed;
			particle->Direction.Y = particle->Direction.Y * speed;

			nextRandom = 1f - random.NextFloat() * 2f;

			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * nextRandom;

			nextRandom = 1f - random.NextFloat() * 2f;

			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * nextRandom;

			// SpeedInheritance adds a share of the context's own direction, so a death-layer
			// particle can carry on the motion of the particle that seeded it.
			particle->Direction.X = particle->Direction.X + emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y = particle->Direction.Y + emitterContext.Direction.Y * emitter.SpeedInheritance;

			nextRandom = 1f - random.NextFloat() * 2f;

			// Each channel blends keyframe 0 with the context color by ColorInheritance and then
			// adds variance: Color.R 1, context R 0 and inheritance 0.25 give 0.75 before
			// variance.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR = particle->ColorR + layer.KeyFrames[0].ColorVariance.R * nextRandom;

			nextRandom = 1f - random.NextFloat() * 2f;

			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG = particle->ColorG + layer.KeyFrames[0].ColorVariance.G * nextRandom;

			nextRandom = 1f - random.NextFloat() * 2f;

			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB = particle->ColorB + layer.KeyFrames[0].ColorVariance.B * nextRandom;

			nextRandom = 1f - random.NextFloat() * 2f;

			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA = particle->ColorA + layer.KeyFrames[0].ColorVariance.A * nextRandom;

			nextRandom = 1f - random.NextFloat() * 2f;

			// Size uses the same blend with SizeInheritance. RenderSize starts equal to it because
			// turbulence only offsets the render copy.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX = particle->SizeX + layer.KeyFrames[0].SizeVariance.X * nextRandom;
			particle->RenderSizeX = particle->SizeX;

			nextRandom = 1f - random.NextFloat() * 2f;

			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY = particle->SizeY + layer.KeyFrames[0].SizeVariance.Y * nextRandom;
			particle->RenderSizeY = particle->SizeY;

			nextRandom = 1f - random.NextFloat() * 2f;

			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * nextRandom;

			nextRandom = 1f - random.NextFloat() * 2f;

			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * nextRandom;

			nextRandom = 1f - random.NextFloat() * 2f;

			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * nextRandom;
		}

		/// <summary>
		/// frameTime is in milliseconds: 16 ms gives 0.016 s and a delta of 62.5, the factor that
		/// turns leftover seconds into a fraction of the frame.
		/// </summary>
		public override unsafe void Update(Layer layer, RandomNumberGenerator random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float seconds = frameTime * 0.001f;
			float delta = 1f / seconds;

			// Layer time drives the turbulence drift in StepParticle through physicsContext.
			layer.ElapsedTime += seconds;

			// The buffer stays pinned for the whole update because every helper below works
			// through pointers into it.
			fixed (byte* particlesData = layer.ParticlesData)
			{
				Particle7848008* particles = (Particle7848008*)particlesData;

				Layer deathLayer = layer.DeathLayer;

				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;

				// Gravity and wind are scaled per axis once per frame and shared by every particle
				// step.
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
				{
					// ProcessLifeTime adds the frame time and reports whether the particle is
					// still before its next keyframe. If it is not, the particle either moves on
					// to the next keyframe or dies, and the same slot is run again.
					if (!ProcessLifeTime(particles + particleIndex, layer.KeyFrames, seconds))
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + particleIndex))
						{
							// The dying particle seeds a death-layer context with its final state,
							// so InitialParticleCount particles can burst there. PrevPosition
							// equals Position, so no spawn is pulled along a path.
							ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
							emitterContext.Position = particles[particleIndex].RenderPosition;
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = particles[particleIndex].Direction;
							emitterContext.Color.R = particles[particleIndex].ColorR;
							emitterContext.Color.G = particles[particleIndex].ColorG;
							emitterContext.Color.B = particles[particleIndex].ColorB;
							emitterContext.Color.A = particles[particleIndex].ColorA;
							emitterContext.Size.X = particles[particleIndex].RenderSizeX;
							emitterContext.Size.Y = particles[particleIndex].RenderSizeY;
							emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0f;
							// The death layer's start and end emit percents are measured against
							// this lifetime.
							emitterContext.LifeTime = particles[particleIndex].LifeTime;
							// The follow-up emitter's rate output needs EmitProbability; otherwise
							// ElapsedTime starts at float.MinValue, which is below zero, so rate
							// emission skips it whether or not the window check is active.
							emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

							// Swap-remove: the last record fills this slot, and the index step
							// back below makes the loop process it next. Particle order is not
							// kept.
							layer.ParticlesCount--;
							particles[particleIndex] = particles[layer.ParticlesCount];
						}
						else
						{
							// The particle crossed into its next keyframe and will be run again in
							// this slot. The time just added is taken back so the frame is not
							// counted twice.
							particles[particleIndex].ElapsedTime -= seconds;
						}

						// Rerunning the same index lets a particle cross several keyframes in one
						// frame; only a kept particle reaches StepParticle.
						particleIndex--;

						continue;
					}

					StepParticle(layer.PhysicsEnvironment, physicsContext, particles + particleIndex, seconds);
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;

				// ParticleLimit is cut to Capacity so writes stay inside the buffer; a negative
				// limit turns large as uint and is cut as well.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
				{
					ref EmitterContext context = ref emitterContexts[emitterIndex];

					// Burst emission spawns each context's pending count at once, with delta 0, at
					// the context's current position. Any count left when the limit is hit stays
					// for a later frame.
					while ((context.EmitParticleCount > 0) && (layer.ParticlesCount < particleLimit))
					{
						InitParticle(random, layer, ref context, origin, transform, particles + layer.ParticlesCount, 0f);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

						layer.ParticlesCount++;

						context.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

				// EmissionRate acts as seconds between particles. EmitCount stores the leftover
				// time, and each time the total reaches the rate, one particle is spawned.
				float emissionRate = environment.EmissionRate;

				if (emissionRate > 0f)
				{
					for (int itter = 0; itter < layer.EmittersCount; itter++)
					{
						ref EmitterContext context = ref emitterContexts[itter];

						float elapsedTime = context.ElapsedTime += seconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;

						// A Duration of -1 means the context emits without end; otherwise it emits
						// only while its elapsed time stays within Duration.
						if (environment.Duration != -1f)
						{
							if (elapsedTime > environment.Duration)
							{
								continue;
							}
						}

						// A start or end percent limits emission to a window of the context's
						// lifetime: percents 0.2 and 0.5 with a lifetime of 4 allow emission from
						// 0.8 to 2 seconds.
						if ((environment.StartEmitTimePercent != 0f) || (environment.EndEmitTimePercent != 1f))
						{
							float start = environment.StartEmitTimePercent * context.LifeTime;
							float end = environment.EndEmitTimePercent * context.LifeTime;

							if ((context.ElapsedTime < start) || (context.ElapsedTime > end))
							{
								continue;
							}
						}

						// Example: rate 0.02, a carried 0.01 and a 0.05 s frame give a count of
						// 0.06. That spawns three particles with leftover ages of about 0.04, 0.02
						// and 0.
						float count = context.EmitCount + seconds;

						while (count >= emissionRate)
						{
							if (layer.ParticlesCount >= particleLimit)
							{
								break;
							}

							count -= emissionRate;

							// count * delta is the leftover as a fraction of the frame, so an
							// older particle starts further back toward PrevPosition. A leftover
							// of 0.04 in a 0.05 s frame puts it 80 percent of the way back.
							InitParticle(random, layer, ref context, origin, transform, particles + layer.ParticlesCount, count * delta);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, count);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								// Physics runs once over the whole leftover time, so older
								// particles start already moved by their age.
								StepParticle(layer.PhysicsEnvironment, physicsContext, particles + layer.ParticlesCount, count);

								layer.ParticlesCount++;
							}
						}

						// Reached only when the limit stopped the loop. The backlog is cut to less
						// than one interval, so a freed limit does not release a pile of particles
						// at once.
						if (count >= emissionRate)
						{
							count = count % emissionRate;
						}

						context.EmitCount = count;
					}
				}
			}
		}

		/// <summary>
		/// KeyFrameIndex names the keyframe the particle is heading toward, so this returns true
		/// while its age is below that keyframe's start. StartTimePercent 0.5 and LifeTime 2 keep
		/// it true until 1 second.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return (particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime));
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds. It applies the property rates from NextKeyFrame,
		/// updates velocity from forces and then position; turbulence and blending touch only the
		/// render copies.
		/// </summary>
		protected unsafe void StepParticle(PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += (timeInSeconds * particle->FrameSpeed);

			Vector2D newAcceleration = Vector2D.Zero;

			// Radial acceleration points along the offset from the emit point, and tangential
			// acceleration along its perpendicular (y, -x). At the emit point itself there is no
			// direction, so only gravity applies.
			if ((particle->Position.X != 0f) || (particle->Position.Y != 0f))
			{
				Vector2D.Normalize(particle->Position, out Vector2D normalized);

				Vector2D radialAccelerationVector = new Vector2D(normalized.Y, -normalized.X);

				normalized.X = normalized.X * particle->RadialAccel;
				normalized.Y = normalized.Y * particle->RadialAccel;

				radialAccelerationVector.X = radialAccelerationVector.X * particle->TangentialAccel;
				radialAccelerationVector.Y = radialAccelerationVector.Y * particle->TangentialAccel;

				newAcceleration.X = normalized.X + radialAccelerationVector.X + context->Gravity.X;
				newAcceleration.Y = normalized.Y + radialAccelerationVector.Y + context->Gravity.Y;
			}
			else
			{
				newAcceleration.X += context->Gravity.X;
				newAcceleration.Y += context->Gravity.Y;
			}

			Vector2D magneticAccel;

			// The magnetic pull grows linearly with the distance from the particle's absolute
			// position (EmitPosition + Position) to MagneticPoint.
			magneticAccel.X = (physicsEnvironment.MagneticPoint.X - (particle->EmitPosition.X + particle->Position.X)) * physicsEnvironment.MagneticForce;
			magneticAccel.Y = (physicsEnvironment.MagneticPoint.Y - (particle->EmitPosition.Y + particle->Position.Y)) * physicsEnvironment.MagneticForce;

			Vector2D.Add(newAcceleration, magneticAccel, out newAcceleration);

			Vector2D resistance;

			resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(newAcceleration, resistance, out newAcceleration);

			// Velocity is updated before position, so the particle moves with the new velocity.
			// Wind shifts position directly and never builds up in the velocity.
			particle->Direction.X = particle->Direction.X + newAcceleration.X * timeInSeconds;
			particle->Direction.Y = particle->Direction.Y + newAcceleration.Y * timeInSeconds;

			particle->Position.X = particle->Position.X + particle->Direction.X * timeInSeconds;
			particle->Position.Y = particle->Position.Y + particle->Direction.Y * timeInSeconds;

			particle->Position.X = particle->Position.X + context->Wind.X * timeInSeconds;
			particle->Position.Y = particle->Position.Y + context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The blend toward BlendPosition grows with the share of lifetime passed, times
			// BlendAlphaMultiplier. It changes RenderPosition only, so Position keeps its own
			// path.
			float mix = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, mix, out particle->RenderPosition);

			// The turbulence map is sampled at the render position plus drift over layer time,
			// truncated to whole pixels and mirrored about zero.
			int absX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int absY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			absX = (absX < 0) ? -absX : absX;
			absY = (absY < 0) ? -absY : absY;

			// Odd tiles are read in reverse so the map repeats mirror-wise: width 64 and x 70 give
			// tile 1 and offset 6, flipped to 57.
			int tickX = absX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int tickY = absY / physicsEnvironment.TurbulenceMapImageSize.Height;

			int coordX = absX - tickX * physicsEnvironment.TurbulenceMapImageSize.Width;
			int coordY = absY - tickY * physicsEnvironment.TurbulenceMapImageSize.Height;

			coordX = coordX + (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (coordX << 1)) * (tickX & 1);
			coordY = coordY + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (coordY << 1)) * (tickY & 1);

			// Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
			// stays at full strength after that.
			float turbulenceFade = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

			if (turbulenceFade > 1f)
			{
				turbulenceFade = 1f;
			}

			byte* turbulenceMapImage = (byte*)physicsEnvironment.TurbulenceMapImage;

			Vector2D turbulenceVector;

			// X is read at row coordY and Y at the vertically flipped row of the same column, both
			// from a byte map of Width by Height.
			turbulenceVector.X = (turbulenceMapImage + coordX)[coordY * physicsEnvironment.TurbulenceMapImageSize.Width];
			turbulenceVector.Y = (turbulenceMapImage + coordX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - coordY) * physicsEnvironment.TurbulenceMapImageSize.Width];

			// Bytes 0..255 become -1..1: 0 gives -1, 255 gives 1, and 128 gives about 0.004.
			Vector2D.Multiply(turbulenceVector, (1f / byte.MaxValue) * 2f, out turbulenceVector);
			Vector2D.Subtract(turbulenceVector, 1f, out turbulenceVector);

			Vector2D.Multiply(turbulenceVector, physicsEnvironment.TurbulenceAffectPosition * turbulenceFade, out Vector2D turbulenceAffectVector);
			Vector2D.Add(particle->RenderPosition, turbulenceAffectVector, out particle->RenderPosition);

			float turbulenceAffect = physicsEnvironment.TurbulenceAffectSize * turbulenceFade;

			// Size turbulence offsets only the render size, clamped at zero so it never turns
			// negative.
			particle->RenderSizeX = Math.Max(0f, particle->RenderSizeX + turbulenceVector.X * turbulenceAffect);
			particle->RenderSizeY = Math.Max(0f, particle->RenderSizeY + turbulenceVector.Y * turbulenceAffect);
		}

		/// <summary>
		/// Sets the per-second rates that carry the particle from its current values to the next
		/// keyframe's values, drawn with variance, by that keyframe's start time. It advances
		/// KeyFrameIndex and returns true while the particle lives on.
		/// </summary>
		protected unsafe bool NextKeyFrame(RandomNumberGenerator random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
		{
			// On the last keyframe a particle either dies (false) or, with Loopback, restarts at
			// keyframe 0 with its age reset. A particle with no lifetime dies even with Loopback.
			if (particle->KeyFrameIndex >= (keyframes.Length - 1))
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					return false;
				}

				// Loopback resets age and index but not the values, so the particle heads to
				// keyframe 1 from where it ended.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			ref KeyFrame2 current = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which properties animate; the others get
			// a zero rate and hold their values.
			ParticlesFlags updateFlags = current.UpdateFlags;

			particle->KeyFrameIndex++;

			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

			// timeDelta is one over the seconds left until the next keyframe starts: ColorR 0.2
			// heading to 1 with 0.5 s left gives a rate of 1.6 per second.
			float timeDelta = 1f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float randomValue;
			float targetValue;

			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				randomValue = 1f - (random.NextFloat() * 2f);
				targetValue = keyFrame.Color.R;

				particle->DeltaColorR = ((targetValue + keyFrame.ColorVariance.R * randomValue) - particle->ColorR) * timeDelta;
			}
			else
			{
				particle->DeltaColorR = 0f;
			}

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				randomValue = 1f - (random.NextFloat() * 2f);
				targetValue = keyFrame.Color.G;

				particle->DeltaColorG = ((targetValue + keyFrame.ColorVariance.G * randomValue) - particle->ColorG) * timeDelta;
			}
			else
			{
				particle->DeltaColorG = 0f;
			}

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				randomValue = 1f - (random.NextFloat() * 2f);
				targetValue = keyFrame.Color.B;

				particle->DeltaColorB = ((targetValue + keyFrame.ColorVariance.B * randomValue) - particle->ColorB) * timeDelta;
			}
			else
			{
				particle->DeltaColorB = 0f;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				randomValue = 1f - (random.NextFloat() * 2f);
				targetValue = keyFrame.Color.A;

				particle->DeltaColorA = ((targetValue + keyFrame.ColorVariance.A * randomValue) - particle->ColorA) * timeDelta;
			}
			else
			{
				particle->DeltaColorA = 0f;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				randomValue = 1f - (random.NextFloat() * 2f);

				particle->DeltaSizeX = ((keyFrame.Size.X + keyFrame.SizeVariance.X * randomValue) - particle->SizeX) * timeDelta;
			}
			else
			{
				particle->DeltaSizeX = 0f;
			}

			if ((updateFlags & ParticlesFlags.SizeY) != 0)
			{
				randomValue = 1f - (random.NextFloat() * 2f);

				particle->DeltaSizeY = ((keyFrame.Size.Y + keyFrame.SizeVariance.Y * randomValue) - particle->SizeY) * timeDelta;
			}
			else
			{
				particle->DeltaSizeY = 0f;
			}

			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				randomValue = 1f - (random.NextFloat() * 2f);
				particle->DeltaRotate = ((keyFrame.Rotate + keyFrame.RotateVariance * randomValue) - particle->Rotate) * timeDelta;
			}
			else
			{
				particle->DeltaRotate = 0f;
			}

			// This draw happens on every call, unlike the flagged draws above, and serves either
			// the frame target or a new emitter frame speed.
			randomValue = 1f - (random.NextFloat() * 2f);

			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				// With Frame set, FrameSpeed becomes the rate that reaches the target frame at the
				// keyframe start; otherwise a fresh emitter frame speed is rolled.
				particle->FrameSpeed = ((keyFrame.Frame + keyFrame.FrameVariance * randomValue) - particle->Frame) * timeDelta;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
			}

			return true;
		}
	}
}
