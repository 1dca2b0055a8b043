/*
 * Advances one particle layer by a frame and then emits its new particles, with each particle
 * stored as a raw Particle5750856 record in layer.ParticlesData and ParticlesCount marking the
 * used prefix. Update first ages every live particle: before its target keyframe it is moved by
 * StepParticle, at that keyframe NextKeyFrame sets new per-second rates, and once keyframes run
 * out it is swap-removed and spawns an emitter context on the death layer from its final state.
 * Each emitter context then releases its pending burst count, followed by rate-based particles
 * when EmissionRate is positive, all built by InitParticle and capped by ParticleLimit and
 * Capacity. All randomness comes from the passed XorshiftRandom in a fixed draw order, so
 * reordering draws changes the results for a given seed.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1045939710 : LayerUpdater
    {
		/// <summary>
		/// Update reads layer.ParticlesData as back-to-back records of this many bytes.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5750856);

		/// <summary>
		/// Fills a fresh particle from the emitter settings, keyframe 0 and the emitting context.
		/// delta is the fraction of the frame that has passed since the particle's birth: 0 places
		/// it at the context's current position and 1 at its previous one.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
		{
			Vector2D vector = default;
			ref Emitter emitter = ref layer.Emitter;
			{
				// Each "1 - 2r" draw maps r from 0 to 1 onto +1 down to -1, so a setting with
				// variance V lands within base ± V.
				float num = 1f - random.NextFloat() * 2f;
				(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * num;
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0f;
				Vector2D result = default;
				// EmitPosition = Position + (PrevPosition - Position) * delta. For example,
				// Position (10,0), PrevPosition (0,0) and delta 0.25 give (7.5,0), so particles
				// emitted during a moving frame spread out along the path.
				Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out result);
				Vector2D.Multiply(in result, delta, out result);
				Vector2D.Add(in emitterContext.Position, in result, out (*particle).EmitPosition);
				layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var position);
				// The emitter-function sample, the per-axis jitter and the emitter offset relative
				// to origin are added first. Only the A–D matrix of transform is then applied to
				// the sum, because EmitPosition already supplies the placement.
				vector.X = random.NextFloat();
				position.X += (vector.X * 2f - 1f) * emitter.PositionVariance.X;
				position.X += emitter.EmitterPosition.X - origin.X;
				vector.Y = random.NextFloat();
				position.Y += (vector.Y * 2f - 1f) * emitter.PositionVariance.Y;
				position.Y += emitter.EmitterPosition.Y - origin.Y;
				(*particle).Position.X = transform.A * position.X + transform.B * position.Y;
				(*particle).Position.Y = transform.C * position.X + transform.D * position.Y;
				(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
				(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
				num = 1f - random.NextFloat() * 2f;
				// Angle and AngleVariance are in degrees. The unit direction is transformed before
				// the speed scaling, while the inherited context direction is added afterwards
				// untransformed.
				var num2 = MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * num);
				MathHelper.CosSin(num2, out var x, out var y);
				(*particle).Direction.X = transform.A * x + transform.B * y;
				(*particle).Direction.Y = transform.C * x + transform.D * y;
				num = 1f - random.NextFloat() * 2f;
				num2 = emitter.Speed + emitter.SpeedVariance * num;
				(*particle).Direction.X *= num2;
				(*particle).Direction.Y *= num2;
				num = 1f - random.NextFloat() * 2f;
				(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * num;
				num = 1f - random.NextFloat() * 2f;
				(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * num;
				(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
				(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
				// ColorInheritance blends keyframe 0 with the context color (0 keeps the keyframe,
				// 1 takes the context), and the variance is added after the blend, so it still
				// applies at full inheritance.
				num = 1f - random.NextFloat() * 2f;
				(*particle).ColorR = layer.KeyFrames[0].Color.R;
				(*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
				(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * num;
				num = 1f - random.NextFloat() * 2f;
				(*particle).ColorG = layer.KeyFrames[0].Color.G;
				(*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
				(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * num;
				num = 1f - random.NextFloat() * 2f;
				(*particle).ColorB = layer.KeyFrames[0].Color.B;
				(*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
				(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * num;
				num = 1f - random.NextFloat() * 2f;
				(*particle).ColorA = layer.KeyFrames[0].Color.A;
				(*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
				(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * num;
				// Size uses the same blend-then-vary rule, and RenderSizeX starts equal to SizeX.
				num = 1f - random.NextFloat() * 2f;
				(*particle).SizeX = layer.KeyFrames[0].Size.X;
				(*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
				(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * num;
				(*particle).RenderSizeX = (*particle).SizeX;
				num = 1f - random.NextFloat() * 2f;
				(*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * num;
				num = 1f - random.NextFloat() * 2f;
				(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * num;
				// FrameSpeed is a frames-per-second rate from the emitter. NextKeyFrame overwrites
				// it right after InitParticle in every emission path here.
				num = 1f - random.NextFloat() * 2f;
				(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * num;
			}
		}

		/// <summary>
		/// frameTime is in milliseconds. Particles are aged and removed before any emission, so
		/// particles born this frame are not aged twice.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			var timeInSeconds = frameTime * (1f / 1000f);
			// The inverse turns leftover seconds into the 0..1 frame fraction that InitParticle
			// expects.
			var timeInSecondsInverse = 1 / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			// Pinning keeps the particle pointer valid while records are read, swapped and written
			// in place.
			fixed (byte* particlesData = layer.ParticlesData)
			{
				var particles = (Particle5750856*)particlesData;
				var deathLayer = layer.DeathLayer;
				// Gravity and wind are scaled once per frame into this context and shared by every
				// StepParticle call below.
				PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
				for (var i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime adds the frame time and reports whether the particle is
					// still before its target keyframe.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, context, particles + i, timeInSeconds);
					}
					else
					{
						// When the keyframes are exhausted, the dying particle's render position,
						// velocity, color, size and lifetime seed a new death-layer emitter.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
						{
							ref EmitterContext deathEmitter = ref deathLayer.AddEmitter();
							deathEmitter.Position = particles[i].RenderPosition;
							deathEmitter.PrevPosition = deathEmitter.Position;
							deathEmitter.Direction = particles[i].Direction;
							deathEmitter.Color.R = particles[i].ColorR;
							deathEmitter.Color.G = particles[i].ColorG;
							deathEmitter.Color.B = particles[i].ColorB;
							deathEmitter.Color.A = particles[i].ColorA;
							deathEmitter.Size.X = particles[i].RenderSizeX;
							// The death emitter's burst count is released in the death layer's own
							// burst pass.
							deathEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							deathEmitter.EmitCount = 0f;
							deathEmitter.LifeTime = particles[i].LifeTime;
							// float.MinValue marks a failed EmitProbability roll. Adding frame
							// time never brings it back to zero, so the rate-based pass skips that
							// context for good, although its burst still fires.
							deathEmitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
							// Swap-remove: the last record fills slot i, so particle order is not
							// preserved. When i is the last slot, the record is copied onto itself
							// and the loop ends.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The age is rolled back because the repeat visit of slot i calls
							// ProcessLifeTime again and re-adds this frame's time. After a
							// loopback it becomes -frame time, which the re-add returns to 0.
							particles[i].ElapsedTime -= timeInSeconds;
						}
						// Slot i is revisited so that a record moved in by the swap, or this
						// particle on its new keyframe, is processed in the same frame.
						i--;
					}
				}
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				// The clamp keeps new records inside the buffer's Capacity.
				var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}
				// Burst pass: pending EmitParticleCount is spent at the context's current position
				// (delta 0). Whatever the limit blocks stays pending for later frames. The
				// NextKeyFrame result is ignored here, so each burst particle is counted.
				for (var i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitterContext = ref emitterContexts[i];
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0f);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				ref readonly var emitterEnvironment = ref layer.EmitterEnvironment;
				var emissionRate = emitterEnvironment.EmissionRate;
				// EmissionRate is seconds per particle, because it is compared against accumulated
				// seconds.
				if (emissionRate > 0)
				{
					for (var i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						var elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// A Duration of -1 means unlimited. Otherwise the context emits only while
						// its own ElapsedTime is within Duration.
						if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
						{
							if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
							{
								// The emit window is a fraction of the context's LifeTime. For
								// example, LifeTime 2 with percents 0.25 and 0.5 emits only
								// between 0.5 s and 1 s. A skipped frame leaves EmitCount
								// unchanged, so no time accumulates outside the window.
								var emitTimeStart = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								var emitTimeEnd = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < emitTimeStart || emitterContext.ElapsedTime > emitTimeEnd)
								{
									continue;
								}
							}
							// EmitCount carries the unspent time from earlier frames. Example:
							// rate 0.005, carry 0 and a 20 ms frame emit four particles with
							// leftovers 0.015, 0.01, 0.005 and 0, so their deltas are 0.75, 0.5,
							// 0.25 and 0.
							var timeInSecondsRest = emitterContext.EmitCount + timeInSeconds;
							while (timeInSecondsRest >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								timeInSecondsRest -= emissionRate;
								InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, timeInSecondsRest * timeInSecondsInverse);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, timeInSecondsRest);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								// A particle that is not kept leaves ParticlesCount unchanged, and
								// the next emission overwrites its slot.
								if (kept)
								{
									StepParticle(in layer.PhysicsEnvironment, context, particles + layer.ParticlesCount, timeInSecondsRest);
									layer.ParticlesCount++;
								}
							}
							// This happens only when the limit stopped the loop. Dropping whole
							// intervals (for example 0.035 % 0.01 = 0.005) keeps a backlog from
							// bursting out once space frees up.
							if (timeInSecondsRest >= emissionRate)
							{
								timeInSecondsRest %= emissionRate;
							}
							emitterContext.EmitCount = timeInSecondsRest;
						}
					}
				}
			}
		}

		/// <summary>
		/// The boundary is the target keyframe's StartTimePercent times LifeTime. For example, 0.5
		/// of a 2 s life ends the current segment at 1 s of age.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			(*particle).ElapsedTime += timeInSeconds;
			return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
		}

		/// <summary>
		/// Only gravity and wind are scaled, while the magnetic and blend points stay in the
		/// environment's own units.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
		}

		/// <summary>
		/// Attributes change linearly by the per-second deltas set in NextKeyFrame, and the motion
		/// uses explicit per-frame integration of the velocity held in Direction.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context
			, Particle5750856* particle, float timeInSeconds)
		{
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;

			(*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;

			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

			var acceleration = Vector2D.Zero;
			Vector2D magneticVector, resistanceVector;
			float magneticStrength;
			Vector2D normalizedPosition = default;
			// Radial and tangential acceleration use the unit offset from the emit point. They are
			// skipped when the particle sits exactly on that point, where no direction exists.
			if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
			{
				Vector2D.Normalize(in (*particle).Position, out normalizedPosition);
				// (y, -x) is the offset turned a quarter circle, so TangentialAccel swirls the
				// particle around its emit point.
				var tangential = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);

				normalizedPosition.X *= (*particle).RadialAccel;
				normalizedPosition.Y *= (*particle).RadialAccel;

				tangential.X *= (*particle).TangentialAccel;
				tangential.Y *= (*particle).TangentialAccel;

				acceleration.X = normalizedPosition.X + tangential.X;
				acceleration.Y = normalizedPosition.Y + tangential.Y;
			}

			acceleration.X += (*context).Gravity.X;
			acceleration.Y += (*context).Gravity.Y;

			// The magnetic pull grows with the distance from the particle's world position to
			// MagneticPoint, acting like a spring.
			magneticVector.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
			magneticVector.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in acceleration, in magneticVector, out acceleration);

			// Air resistance opposes velocity in proportion to speed. Velocity is updated before
			// position, so the position moves with this frame's new velocity, and wind is added to
			// position directly rather than to velocity.
			resistanceVector.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
			resistanceVector.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in acceleration, in resistanceVector, out acceleration);

			(*particle).Direction.X += acceleration.X * timeInSeconds;
			(*particle).Direction.Y += acceleration.Y * timeInSeconds;

			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

			(*particle).Position.X += (*context).Wind.X * timeInSeconds;
			(*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

			// The blend weight grows with age. For example, 1 s into a 2 s life with multiplier
			// 0.5 gives a weight of 0.25. Only RenderPosition is blended, and because it is
			// rebuilt from Position every step, the blend never feeds back into the physics.
			magneticStrength = ((*particle).ElapsedTime / (*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, magneticStrength, out (*particle).RenderPosition);
		}

		/// <summary>
		/// Moves the particle to its next keyframe segment and returns false when none remains.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
		{
			if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
			{
				// Looping needs Loopback, at least two keyframes and a positive lifetime. A loop
				// restarts the segment count and the age, but keeps the current attribute values
				// as the new starting point.
				if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
				{
					return false;
				}
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0;
			}

			ref var keyFrame = ref keyframes[(*particle).KeyFrameIndex];
			// The flags of the keyframe being left decide which attributes animate over the coming
			// segment, and unflagged attributes hold steady with a delta of 0.
			var flags = keyFrame.UpdateFlags;
			(*particle).KeyFrameIndex++;

			float num, randomCoeff;

			ref var nextKeyframe = ref keyframes[(*particle).KeyFrameIndex];
			// This is the inverse of the time left until the next keyframe. For example, ColorA 1
			// heading to 0 at 0.5 of a 2 s life from age 0 gives 1/(1-0) = 1, a delta of -1 per
			// second, which reaches 0 exactly at the boundary.
			float timeInverse = 1f / (nextKeyframe.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				randomCoeff = 1 - random.NextFloat() * 2;
				num = nextKeyframe.Color.R;
				(*particle).DeltaColorR = (num + nextKeyframe.ColorVariance.R * randomCoeff - (*particle).ColorR) * timeInverse;
			}
			else
			{
				(*particle).DeltaColorR = 0f;
			}
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				randomCoeff = 1 - random.NextFloat() * 2;
				var num2 = nextKeyframe.Color.G;
				(*particle).DeltaColorG = (num2 + nextKeyframe.ColorVariance.G * randomCoeff - (*particle).ColorG) * timeInverse;
			}
			else
			{
				(*particle).DeltaColorG = 0f;
			}
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				randomCoeff = 1 - random.NextFloat() * 2;
				var num3 = nextKeyframe.Color.B;
				(*particle).DeltaColorB = (num3 + nextKeyframe.ColorVariance.B * randomCoeff - (*particle).ColorB) * timeInverse;
			}
			else
			{
				(*particle).DeltaColorB = 0f;
			}
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				randomCoeff = 1 - random.NextFloat() * 2;
				var num4 = nextKeyframe.Color.A;
				(*particle).DeltaColorA = (num4 + nextKeyframe.ColorVariance.A * randomCoeff - (*particle).ColorA) * timeInverse;
			}
			else
			{
				(*particle).DeltaColorA = 0f;
			}
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				randomCoeff = 1 - random.NextFloat() * 2;
				float num6 = nextKeyframe.Size.X;
				(*particle).DeltaSizeX = (num6 + nextKeyframe.SizeVariance.X * randomCoeff - (*particle).SizeX) * timeInverse;
			}
			else
			{
				(*particle).DeltaSizeX = 0f;
			}
			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				randomCoeff = 1 - random.NextFloat() * 2;
				(*particle).DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance * randomCoeff - (*particle).Rotate) * timeInverse;
			}
			else
			{
				(*particle).DeltaRotate = 0f;
			}
			// This draw happens on every call, so the frame path always consumes one random value
			// whether or not the Frame flag is set.
			randomCoeff = 1 - random.NextFloat() * 2;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				(*particle).FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * randomCoeff - (*particle).Frame) * timeInverse;
			}
			else
			{
				(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomCoeff;
			}
			return true;
		}
	}
}
