/*
 * Updates one particle layer per frame in two passes over a packed buffer of Particle1441864
 * values: live particles are aged, moved between keyframes or removed, and then each emitter
 * context emits new particles for its built-up time. ProcessLifeTime checks a particle against its
 * current keyframe's start time. NextKeyFrame advances, loops or ends the particle and sets linear
 * rates for ColorA, SizeX and Rotate toward the next keyframe. StepParticle applies those rates
 * and moves the particle under radial and tangential acceleration. InitParticle samples the
 * starting state, including a speed, and each new particle goes through NextKeyFrame before its
 * first step.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1441912 : LayerUpdater
	{
		/// <summary>
		/// Update reads ParticlesData in slots of this size; slots 0 to ParticlesCount - 1 always
		/// hold live particles.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle1441864);

		#region CS 方法

		/// <summary>
		/// delta is the part of the frame still left after this particle's birth. It moves
		/// EmitPosition from Position toward PrevPosition by that fraction, so a delta of 0.25
		/// lands a quarter of the way back.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1441864* particle, float delta)
		{
			ref var emitter = ref layer.Emitter;

			// Sampling pattern used throughout: base + variance * r, where r = 1 - 2 *
			// NextFloat(). A NextFloat of 0.75 gives r = -0.5, so a LifeTime of 3 with variance 1
			// becomes 2.5.
			var r = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;

			var posdiff = new Vector2D();
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out posdiff);
			Vector2D.Multiply(in posdiff, delta, out posdiff);

			// EmitPosition stays fixed for the particle's life; only the offset Position is moved
			// later, and RenderPosition is their sum.
			Vector2D.Add(in emitterContext.Position, in posdiff, out particle->EmitPosition);

			// Emitter Function.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var pos);

			// Position
			var r1 = random.NextFloat();
			pos.X += (r1 * 2f - 1f) * emitter.PositionVariance.X;
			// The offset is measured from origin, so the matrix below rotates and scales about
			// that point.
			pos.X += emitter.EmitterPosition.X - origin.X;

			var r2 = random.NextFloat();
			pos.Y += (r2 * 2f - 1f) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y - origin.Y;

			// The matrix is applied without translation; EmitPosition supplies the placement.
			particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
			particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Angle
			r = 1f - random.NextFloat() * 2f;
			// The angle is in degrees and is turned by the same matrix as the position, so
			// emission directions follow the transform.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out var cosVal, out var sinVal);

			particle->Direction.X = transform.A * cosVal + transform.B * sinVal;
			particle->Direction.Y = transform.C * cosVal + transform.D * sinVal;

			// Speed
			r = 1f - random.NextFloat() * 2f;
			// Speed scales the unit direction into a velocity: a speed of 100 with r = -0.2 and
			// variance 50 gives 90, so Direction has length 90 times the transform's scaling.
			var speed = emitter.Speed + emitter.SpeedVariance * r;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			// RadialAccel
			r = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;

			// TangentialAccel
			r = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

			// Color A
			r = 1f - random.NextFloat() * 2f;
			// Start values are read from keyframe 0, so KeyFrames must not be empty; the deltas
			// toward keyframe 1 are set afterwards by NextKeyFrame.
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;

			// Size X
			r = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;

			// Rotate
			r = 1f - random.NextFloat() * 2f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * r;
		}

		/// <summary>
		/// frameTime arrives in milliseconds and dt is in seconds, so 33 gives 0.033. odt converts
		/// leftover seconds into a fraction of this frame for InitParticle.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			var dt = frameTime * 0.001f;
			var odt = 1f / dt;
			layer.ElapsedTime += dt;

			fixed (byte* pp = layer.ParticlesData)
			{
				var ptr = (Particle1441864*)pp;

				var physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				// A particle that reaches its keyframe either advances or is swap-removed with the
				// last one. i is decremented so the slot is processed again; dt is taken back
				// first, so it ages by dt once.
				for (var i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(&ptr[i], layer.KeyFrames, dt))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, &ptr[i], dt);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &ptr[i]))
						{
							layer.ParticlesCount--;

							ptr[i] = ptr[layer.ParticlesCount];
						}
						else
						{
							ptr[i].ElapsedTime -= dt;
						}

						i--;
					}
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitters = layer.EmitterContexts;
				// The effective limit is the smaller of ParticleLimit and Capacity; a negative
				// limit wraps to a large uint through the cast and so falls back to Capacity.
				var particlesCount = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particlesCount > layer.Capacity)
				{
					particlesCount = layer.Capacity;
				}

				ref var emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is the time between emissions, in seconds; zero or less skips
				// emission for every context.
				var emitFrequency = emitterEnvironment.EmissionRate;

				if (emitFrequency > 0)
				{
					for (var i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitters[i];
						var emitElapsedTime = emitterContext.ElapsedTime += dt;
						// A context that failed its probability roll never emits over time.
						if (emitElapsedTime < 0) continue;

						// A Duration of -1 means no end; otherwise emission stops after the
						// context's elapsed time exceeds it.
						if (emitterEnvironment.Duration == -1f || emitElapsedTime <= emitterEnvironment.Duration)
						{
							// The window is computed only when it differs from the full 0 to 1
							// range. Skipping through continue does not update EmitCount, so time
							// outside the window is not banked.
							if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
							{
								var rangeStart = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								var rangeEnd = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

								if (emitterContext.ElapsedTime < rangeStart || emitterContext.ElapsedTime > rangeEnd)
								{
									continue;
								}
							}

							// Example: stored 0.001 plus dt 0.033 is 0.034; with an EmissionRate
							// of 0.01, three particles come out with leftovers 0.024, 0.014 and
							// 0.004, and 0.004 carries over.
							var emitCount = emitterContext.EmitCount + dt;

							while (emitCount >= emitFrequency && layer.ParticlesCount < particlesCount)
							{
								emitCount -= emitFrequency;

								// The leftover fraction, 0.024 / 0.033 for the first of those,
								// places older particles closer to where the emitter was at the
								// start of the frame.
								InitParticle(random, layer, ref emitterContext, origin, transform, &ptr[layer.ParticlesCount], emitCount * odt);
								// This sets the deltas from keyframe 0 toward keyframe 1 so the
								// aging step below has rates to apply.
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]);

								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&ptr[layer.ParticlesCount], layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]))
									kept = ProcessLifeTime(&ptr[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(layer.PhysicsEnvironment, physicsContext, &ptr[layer.ParticlesCount], emitCount);
									layer.ParticlesCount++;
								}
							}

							// This is only true when the limit ended the loop early; reducing to
							// the remainder drops the whole periods that could not be emitted.
							if (emitCount >= emitFrequency)
							{
								emitCount %= emitFrequency;
							}

							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// The particle's absolute ElapsedTime is compared with the current keyframe's start scaled
		/// by its LifeTime: with a LifeTime of 4 and a StartTimePercent of 0.25, true lasts until 1
		/// s. The add always happens, even when the result is false.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1441864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// no update now.
		}

		/// <summary>
		/// The linear rates are applied first, then acceleration changes the velocity and the new
		/// velocity moves the position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1441864* particle, float timeInSeconds)
		{
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			var resulting = Vector2D.Zero;

			// radial accel.
			var radial = new Vector2D();
			// With a zero offset there is nothing to normalize, so radial and tangential
			// acceleration both stay zero for this step.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(in particle->Position, out radial);
			}

			// A perpendicular is made by (y, -x): a radial of (1, 0) gives (0, -1). RadialAccel
			// acts along the offset from EmitPosition, and TangentialAccel acts across it.
			var tangential = new Vector2D(radial.Y, -radial.X);

			radial.X *= particle->RadialAccel;
			radial.Y *= particle->RadialAccel;

			tangential.X *= particle->TangentialAccel;
			tangential.Y *= particle->TangentialAccel;

			resulting.X = radial.X + tangential.X;
			resulting.Y = radial.Y + tangential.Y;

			particle->Direction.X += resulting.X * timeInSeconds;
			particle->Direction.Y += resulting.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// It ends the particle, returning false, only when it is on the last keyframe and looping
		/// is off, there are under two keyframes, or LifeTime is zero or negative.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1441864* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					// No more loopback.
					return false;
				}

				// When looping, the cycle restarts with ElapsedTime 0 and is immediately advanced
				// from keyframe 0 to keyframe 1 below.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			// Skip current keyframe.

			ref var currKeyframe = ref keyframes[particle->KeyFrameIndex];

			// Flags are read from the keyframe being left and choose which values animate until
			// the next keyframe; the rest get a zero delta.
			var flags = currKeyframe.UpdateFlags;

			particle->KeyFrameIndex++;

			// Next keyframe.

			float r;

			ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];

			// This is the inverse of the time until the next keyframe's start. With a LifeTime of
			// 4, a next StartTimePercent of 0.75 and an ElapsedTime of 1, 2 s remain and invStep
			// is 0.5, so a SizeX going from 10 to 30 changes by 10 per second.
			var invStep = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			// Color A
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				r = 1f - random.NextFloat() * 2f;
				var tV = nextKeyframe.Color.A;
				particle->DeltaColorA = ((tV + nextKeyframe.ColorVariance.A * r) - particle->ColorA) * invStep;
			}
			else
				particle->DeltaColorA = 0f;

			// Size X
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				r = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = ((nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * r) - particle->SizeX) * invStep;
			}
			else
				particle->DeltaSizeX = 0f;

			// Rotate
			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				r = 1f - random.NextFloat() * 2f;
				particle->DeltaRotate = ((nextKeyframe.Rotate + nextKeyframe.RotateVariance * r) - particle->Rotate) * invStep;
			}
			else
				particle->DeltaRotate = 0f;

			return true;
		}

		#endregion
	}
}
