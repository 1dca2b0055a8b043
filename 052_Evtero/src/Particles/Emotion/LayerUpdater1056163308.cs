/*
 * Runs one particle layer each frame. Update turns the frame time from milliseconds into seconds
 * and ages every live particle: it either integrates the particle with StepParticle or moves it to
 * its next keyframe with NextKeyFrame, and removes a finished particle by copying the last one
 * into its slot. It then emits queued burst particles and rate-driven particles up to a limit.
 * InitParticle seeds a particle from the emitter and keyframe 0, and NextKeyFrame must run after
 * it so the per-second deltas exist before StepParticle uses them. The particles are raw structs
 * stored in the layer's byte buffer.
 */
using System;
using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1056163308 : LayerUpdater
	{
		/// <summary>
		/// Update casts the pinned ParticlesData bytes to Particle15974472 pointers, so this size
		/// is the stride of that buffer.
		/// </summary>
		public unsafe override int ParticleSize
		{
			get { return sizeof(Particle15974472); }
		}

		protected unsafe void InitParticle(
			XorshiftRandom random,
			Layer layer,
			ref EmitterContext emitterContext,
			in Vector2D origin,
			in Matrix2D transform,
			Particle15974472* particle,
			float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			// Each draw v becomes the signed factor 1 − 2v, which scales a variance around its
			// base value. The same pattern repeats for every later field.
			float rand = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			Vector2D gradient;
			Vector2D prevPosition;
			// EmitPosition is placed back along the emitter's path from Position toward
			// PrevPosition by the fraction delta. Bursts pass 0 and so spawn at the current
			// position. Rate emission passes leftover time over frame time, so a particle with
			// more leftover time starts nearer to where the emitter was.
			Vector2D.Subtract(in
				emitterContext.PrevPosition,
				in emitterContext.Position,
				out prevPosition);
			Vector2D.Multiply(in prevPosition, delta, out prevPosition);
			Vector2D.Add(in
				emitterContext.Position,
				in prevPosition,
				out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, in layer
				.EmitterFunctionParameters, out Vector2D pos);

			// The two draws kept in gradient jitter the position and also pick the colour-mask
			// pixel below. A particle's offset inside the variance box therefore decides which
			// mask colour it gets.
			gradient.X = random.NextFloat();

			pos.X += (gradient.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			pos.X += emitter.EmitterPosition.X - origin.X;

			gradient.Y = random.NextFloat();

			pos.Y += (gradient.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2×2 part (A, B, C, D) of the transform is applied. Position stays relative
			// to EmitPosition, and StepParticle relies on that when it computes radial and
			// tangential acceleration.
			particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
			particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			Vector2D dir;

			dir.X = pos.X + emitter.DirectionOrigin.X;
			dir.Y = pos.Y + emitter.DirectionOrigin.Y;

			// A zero vector is left as it is rather than normalized, so a particle at the
			// direction origin starts with only its inherited velocity.
			if (dir.X != 0 || dir.Y != 0)
				Vector2D.Normalize(in dir, out dir);

			particle->Direction.X = transform.A * dir.X + transform.B * dir.Y;
			particle->Direction.Y = transform.C * dir.X + transform.D * dir.Y;

			rand = 1.0f - random.NextFloat() * 2.0f;

			float speed = emitter.Speed + emitter.SpeedVariance * rand;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			rand = 1.0f - random.NextFloat() * 2.0f;

			particle->RadialAccel =
				emitter.RadialAccel + emitter.RadialAccelVariance * rand;

			rand = 1.0f - random.NextFloat() * 2.0f;

			particle->TangentialAccel =
				emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

			particle->Direction.X +=
				emitterContext.Direction.X * emitter.SpeedInheritance;

			particle->Direction.Y +=
				emitterContext.Direction.Y * emitter.SpeedInheritance;

			// The draws map onto pixel indices from 0 to size − 1. For example, a width of 64 and
			// a draw of 0.5 give column 31. The row offset is scaled by Width to reach the right
			// pixel in the row-major image.
			int maskX = (int)(gradient.X * (emitter.ColorMaskImageSize.Width - 1));
			int maskY = (int)(gradient.Y * (emitter.ColorMaskImageSize.Height - 1));

			var maskPtr = (uint*)emitter.ColorMaskImage.ToPointer();

			maskPtr += maskX + maskY * emitter.ColorMaskImageSize.Width;

			ColorF colorMask;
			Color pixel;
			pixel.Argb = *maskPtr;
			// Each channel of the sampled pixel is scaled to a float factor. The factor is stored
			// per particle so NextKeyFrame can apply the same mask to later keyframe colours.
			colorMask.R = pixel.R * 0.003921569f / 1;
			colorMask.G = pixel.G * 0.003921569f / 1;
			colorMask.B = pixel.B * 0.003921569f / 1;
			colorMask.A = pixel.A * 0.003921569f / 1;

			rand = 1.0f - random.NextFloat() * 2.0f;

			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorMaskR = colorMask.R;
			particle->ColorR *= colorMask.R;

			// A ColorInheritance of 0 keeps only the masked keyframe colour and 1 keeps only the
			// emitter context colour. For example, a keyframe R of 1, a mask of 0.5, an
			// inheritance of 0.25 and a context R of 0.2 give 0.5·0.75 + 0.2·0.25 = 0.425.
			particle->ColorR =
				particle->ColorR * (1.0f - emitter.ColorInheritance) +
				emitterContext.Color.R * emitter.ColorInheritance;

			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;
			rand = 1.0f - random.NextFloat() * 2.0f;

			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMask.G;
			particle->ColorG *= colorMask.G;

			particle->ColorG =
				particle->ColorG * (1.0f - emitter.ColorInheritance) +
				emitterContext.Color.G * emitter.ColorInheritance;

			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand;
			rand = 1.0f - random.NextFloat() * 2.0f;

			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMask.B;
			particle->ColorB *= colorMask.B;

			particle->ColorB =
				particle->ColorB * (1.0f - emitter.ColorInheritance) +
				emitterContext.Color.B * emitter.ColorInheritance;

			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;
			rand = 1.0f - random.NextFloat() * 2.0f;

			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMask.A;
			particle->ColorA *= colorMask.A;

			particle->ColorA =
				particle->ColorA * (1.0f - emitter.ColorInheritance) +
				emitterContext.Color.A * emitter.ColorInheritance;

			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand;
			rand = 1.0f - random.NextFloat() * 2.0f;

			// Size follows the colour pattern but is not masked.
			particle->SizeX = layer.KeyFrames[0].Size.X;

			particle->SizeX =
				particle->SizeX * (1.0f - emitter.SizeInheritance) +
				emitterContext.Size.X * emitter.SizeInheritance;

			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
			rand = 1.0f - random.NextFloat() * 2.0f;

			particle->SizeY = layer.KeyFrames[0].Size.Y;

			particle->SizeY =
				particle->SizeY * (1.0f - emitter.SizeInheritance) +
				emitterContext.Size.Y * emitter.SizeInheritance;

			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rand;
			rand = 1.0f - random.NextFloat() * 2.0f;

			particle->Frame =
				layer.KeyFrames[0].Frame +
				layer.KeyFrames[0].FrameVariance * rand;

			rand = 1.0f - random.NextFloat() * 2.0f;

			particle->FrameSpeed =
				emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
		}

		public override unsafe void Update(
			Layer layer,
			XorshiftRandom random,
			in Vector2D origin,
			in Matrix2D transform,
			in Vector2D scale,
			float frameTime)
		{
			// For example, 16 ms gives a deltaTime of 0.016 s and a scaledTime of 62.5.
			float deltaTime = frameTime * 0.001f;
			float scaledTime = 1.0f / deltaTime;

			layer.ElapsedTime += deltaTime;

			// Pinning keeps the pointer into the managed byte array valid for the whole update.
			fixed (byte* pinnedData = layer.ParticlesData)
			{
				var particles = (Particle15974472*)pinnedData;

				// Holds the gravity and wind scaled for this frame, shared by every StepParticle
				// call below.
				var physicsContext = stackalloc PhysicsEnvironmentContext[1];

				physicsContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(
					in layer.PhysicsEnvironment,
					in scale,
					physicsContext);

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime is true while the particle has not yet reached its target
					// keyframe's start time.
					if (ProcessLifeTime(
						particles + i,
						layer.KeyFrames,
						deltaTime))
					{
						StepParticle(
							in layer.PhysicsEnvironment,
							physicsContext,
							particles + i,
							deltaTime);
					}
					else
					{
						if (!NextKeyFrame(
							random,
							in layer.Emitter,
							layer.KeyFrames,
							particles + i))
						{
							// The last particle is copied into slot i and the count shrinks, so
							// the order is not kept. The --i below processes the moved particle in
							// the same pass.
							--layer.ParticlesCount;

							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// This undoes the aging just applied, because the --i retry calls
							// ProcessLifeTime again and adds deltaTime once more. The particle
							// then tests against its new target without being aged twice.
							particles[i].ElapsedTime -= deltaTime;
						}

						--i;
					}
				}

				// This runs once per frame, before any Emit call made through InitParticle.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				var emitterContexts = layer.EmitterContexts;

				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				// The configured limit is clamped to the buffer's capacity, so writing at index
				// ParticlesCount never goes past the buffer.
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;

				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitterContext = ref emitterContexts[i];

					// Queued bursts spawn at the emitter's current position. Any that do not fit
					// under the limit stay counted and are emitted on later frames.
					while (emitterContext.EmitParticleCount > 0
						&& layer.ParticlesCount < particleLimit)
					{
						InitParticle(
							random,
							layer,
							ref emitterContext,
							in origin,
							in transform,
							particles + layer.ParticlesCount,
							0);

						NextKeyFrame(
							random,
							in layer.Emitter,
							layer.KeyFrames,
							particles + layer.ParticlesCount);

						++layer.ParticlesCount;

						emitterContext.EmitParticleCount--;
					}
				}

				// Process new
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

				float emissionRate = emitterEnvironment.EmissionRate;

				if (emissionRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];

						float elapsedTime = emitterContext.ElapsedTime += deltaTime;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0)
							continue;

						// Check duration
						if (emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
							continue;

						// The emission window is checked only when it differs from the full range
						// of 0 to 1. For example, a LifeTime of 4 with 0.25 and 0.5 emits only
						// between 1 s and 2 s of the context's age.
						if (emitterEnvironment.StartEmitTimePercent != 0 ||
							emitterEnvironment.EndEmitTimePercent != 1)
						{
							float startEmitTime = emitterEnvironment.StartEmitTimePercent *
								emitterContext.LifeTime;

							float endEmitTime = emitterEnvironment.EndEmitTimePercent *
								emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < startEmitTime ||
								emitterContext.ElapsedTime > endEmitTime)
							{
								continue;
							}
						}

						// EmissionRate acts as seconds per particle, and EmitCount carries the
						// leftover time between frames. For example, 0.03 + 0.016 = 0.046 with a
						// rate of 0.01 emits four particles, aged 0.036, 0.026, 0.016 and 0.006 s,
						// and leaves 0.006.
						float rate = emitterContext.EmitCount + deltaTime;

						while (rate >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							rate -= emissionRate;

							InitParticle(
								random,
								layer,
								ref emitterContext,
								in origin,
								in transform,
								particles + layer.ParticlesCount,
								rate * scaledTime);

							NextKeyFrame(
								random,
								in layer.Emitter,
								layer.KeyFrames,
								particles + layer.ParticlesCount);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, rate);
							// Passing 0 re-tests the particle against its new target without aging
							// it again.
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(
									in layer.PhysicsEnvironment,
									physicsContext,
									particles + layer.ParticlesCount,
									rate);

								++layer.ParticlesCount;
							}
						}

						// This is reached only when the limit stopped the loop. Whole intervals
						// are dropped instead of kept as a backlog, so 0.046 becomes 0.006.
						if (rate >= emissionRate)
							rate %= emissionRate;

						emitterContext.EmitCount = rate;
					}
				}
			}
		}

		protected unsafe bool ProcessLifeTime(
			Particle15974472* particle,
			KeyFrame2[] keyFrames,
			float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			// The target's start time is StartTimePercent × LifeTime. For example, a LifeTime of 2
			// s and a target at 0.5 stay true until the particle is 1 s old.
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(
			in PhysicsEnvironment environment,
			in Vector2D scale,
			PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Colour and size advance linearly by the deltas from NextKeyFrame, so they reach the
		/// target keyframe's values when its start time is reached.
		/// </summary>
		protected unsafe void StepParticle(
			in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext* context,
			Particle15974472* particle,
			float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D gravity = Vector2D.Zero;

			// Position is relative to EmitPosition, so radial acceleration pushes along the line
			// from the emit point and tangential acceleration pushes at right angles to it. At the
			// emit point itself both are skipped.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D normal;

				Vector2D.Normalize(in particle->Position, out normal);

				var tangent = new Vector2D(normal.Y, -normal.X);

				normal.X *= particle->RadialAccel;
				normal.Y *= particle->RadialAccel;

				tangent.X *= particle->TangentialAccel;
				tangent.Y *= particle->TangentialAccel;

				gravity.X = normal.X + tangent.X;
				gravity.Y = normal.Y + tangent.Y;
			}

			gravity.X += context->Gravity.X;
			gravity.Y += context->Gravity.Y;

			Vector2D temp;

			// The magnetic pull grows with the distance to MagneticPoint.
			temp.X = (
				physicsEnvironment.MagneticPoint.X -
				particle->EmitPosition.X -
				particle->Position.X) * physicsEnvironment.MagneticForce;

			temp.Y = (
				physicsEnvironment.MagneticPoint.Y -
				particle->EmitPosition.Y -
				particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(in gravity, in temp, out gravity);

			// Air resistance opposes the current velocity in proportion to it.
			temp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			temp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(in gravity, in temp, out gravity);

			// Velocity is updated before position, so the position step already uses the new
			// velocity.
			particle->Direction.X += gravity.X * timeInSeconds;
			particle->Direction.Y += gravity.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind moves the position directly and does not build up in the velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The factor grows with the fraction of life used. For example, an age of 1 of 2 s
			// with a multiplier of 0.5 gives 0.25.
			float blendProgress = particle->ElapsedTime / particle->LifeTime *
				physicsEnvironment.BlendAlphaMultiplier;

			Vector2D.Mix(
				in particle->RenderPosition,
				in physicsEnvironment.BlendPosition,
				blendProgress,
				out particle->RenderPosition);
		}

		protected unsafe bool NextKeyFrame(
			XorshiftRandom random,
			in Emitter emitter,
			KeyFrame2[] keyframes,
			Particle15974472* particle)
		{
			// At the last key frame there is no target left. Without Loopback, or with no
			// lifetime, the particle is finished. With Loopback its age restarts at zero and it
			// interpolates from key frame 0 again.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 sourceKeyframe = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which channels change on the way to the
			// target. Channels whose flag is clear get a delta of 0 and hold their value.
			ParticlesFlags updateFlags = sourceKeyframe.UpdateFlags;

			particle->KeyFrameIndex++;

			ref KeyFrame2 targetKeyFrame = ref keyframes[particle->KeyFrameIndex];

			// This is the reciprocal of the seconds left until the target's start, so value +=
			// delta × t lands on the target at that time. For example, ColorR 0.2 heading to 0.8
			// with 0.6 s left gives a delta of 1 per second.
			float invDeltaTime = 1 /
				(targetKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			float rand, colorR, colorG, colorB, colorA;

			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				// The target colour is multiplied by the particle's stored mask, so the mask from
				// InitParticle carries through every keyframe.
				colorR = targetKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (colorR +
					targetKeyFrame.ColorVariance.R * rand -
					particle->ColorR) * invDeltaTime;
			}
			else
			{
				particle->DeltaColorR = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				colorG = targetKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (colorG +
					targetKeyFrame.ColorVariance.G * rand -
					particle->ColorG) * invDeltaTime;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				colorB = targetKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (colorB +
					targetKeyFrame.ColorVariance.B * rand -
					particle->ColorB) * invDeltaTime;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				colorA = targetKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (colorA +
					targetKeyFrame.ColorVariance.A * rand -
					particle->ColorA) * invDeltaTime;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (targetKeyFrame.Size.X +
					targetKeyFrame.SizeVariance.X * rand -
					particle->SizeX) * invDeltaTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if ((updateFlags & ParticlesFlags.SizeY) != 0)
			{
				rand = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (targetKeyFrame.Size.Y +
					targetKeyFrame.SizeVariance.Y * rand -
					particle->SizeY) * invDeltaTime;
			}
			else
			{
				particle->DeltaSizeY = 0;
			}

			// This draw is made whether or not the Frame flag is set.
			rand = 1.0f - random.NextFloat() * 2.0f;

			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (targetKeyFrame.Frame +
					targetKeyFrame.FrameVariance * rand -
					particle->Frame) * invDeltaTime;
			}
			else
			{
				// Without the Frame flag, the frame speed is drawn again from the emitter rather
				// than interpolated toward the target frame.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
			}

			return true;
		}
	}
}
