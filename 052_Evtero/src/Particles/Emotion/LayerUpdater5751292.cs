/*
 * Advances a particle layer whose particles also carry a red channel, rotation, and radial and
 * tangential acceleration, with a magnetic pull in StepParticle. Update pins ParticlesData as
 * Particle5750856 records and ages live particles first, using ProcessLifeTime, StepParticle and
 * NextKeyFrame. It then runs two emission passes. The first pass drains each context's
 * EmitParticleCount as an immediate burst at the current emitter position. The second pass emits
 * particles over time at EmissionRate intervals. InitParticle and then NextKeyFrame run for every
 * spawned particle, so its deltas toward keyframe 1 exist before it is stepped.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater5751292 : LayerUpdater
	{
		/// <summary>
		/// Must equal the byte size of Particle5750856, because ParticlesData is read as a packed
		/// array of that struct.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5750856);

		/// <summary>
		/// delta in [0,1] picks the spawn point between Position (0) and PrevPosition (1) of the
		/// emitter context; the burst pass passes 0.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
			in Vector2D origin, in Matrix2D transform, Particle5750856 *particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;

			float variance = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			Vector2D vector;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vector);
			Vector2D.Multiply(in vector, delta, out vector);
			Vector2D.Add(in emitterContext.Position, in vector, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out vector);

			float rnd = random.NextFloat();
			vector.X += (rnd * 2f - 1f) * emitter.PositionVariance.X;
			vector.X += emitter.EmitterPosition.X - origin.X;

			rnd = random.NextFloat();
			vector.Y += (rnd * 2f - 1f) * emitter.PositionVariance.Y;
			vector.Y += emitter.EmitterPosition.Y - origin.Y;

			particle->Position.X = transform.A * vector.X + transform.B * vector.Y;
			particle->Position.Y = transform.C * vector.X + transform.D * vector.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			variance = 1.0f - random.NextFloat() * 2.0f;

			float dirx, diry;
			MathHelper.CosSin(
				MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance),
				out dirx, out diry
			);

			// The velocity direction is transformed like the position, then scaled by speed; e.g.
			// angle 90°, speed 5 and an identity transform give (0,5) when CosSin returns cos then
			// sin.
			particle->Direction.X = transform.A * dirx + transform.B * diry;
			particle->Direction.Y = transform.C * dirx + transform.D * diry;

			variance = 1.0f - random.NextFloat() * 2.0f;

			float speed = emitter.Speed + emitter.SpeedVariance * variance;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			variance = 1.0f - random.NextFloat() * 2.0f;
			// Radial and tangential acceleration are rolled once per particle and stay fixed;
			// StepParticle applies them along the particle's offset from its emit point.
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
			// RenderSizeX is set here because burst particles are not stepped before they are
			// counted.
			particle->RenderSizeX = particle->SizeX;

			variance = 1.0f - random.NextFloat() * 2.0f;
			// Rotate starts from keyframe 0 and is blended later by DeltaRotate; the other
			// channels follow the same pattern.
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
			in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// Milliseconds to seconds. The reciprocal converts leftover emission time into a
			// fraction of the frame, e.g. 0.004 s × 62.5 = 0.25 at 16 ms.
			float deltaTimeInSeconds = frameTime * 0.001f;
			float deltaTimeInSecondsRec = 1f / deltaTimeInSeconds;
			layer.ElapsedTime += deltaTimeInSeconds;

			fixed (byte *particlesData = layer.ParticlesData)
			{
				Particle5750856 *particles = (Particle5750856 *)particlesData;
				PhysicsEnvironmentContext *physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

				// Dead particles are swap-removed, and a slot is revisited after removal or after
				// a keyframe change, so each live particle is updated once per frame.
				for (int particlesCount = 0; particlesCount < layer.ParticlesCount; particlesCount++)
				{
					if (ProcessLifeTime(&particles[particlesCount], layer.KeyFrames, deltaTimeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[particlesCount],
							deltaTimeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particlesCount]))
						{
							layer.ParticlesCount--;
							// The last particle fills the gap. When the removed particle is itself
							// last, it is copied onto itself and dropped.
							particles[particlesCount] = particles[layer.ParticlesCount];
						}
						else
						{
							// Cancels the time that ProcessLifeTime will add again when the loop
							// re-checks this slot against the new keyframe.
							particles[particlesCount].ElapsedTime -= deltaTimeInSeconds;
						}

						particlesCount--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// Clamped to Capacity so that writing at index ParticlesCount never passes the end
				// of the buffer.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				// The burst pass ignores Duration, the emit window and EmissionRate; it stops only
				// when the count reaches zero or the limit is hit, and any remainder waits for a
				// later frame.
				for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						// Burst particles spawn at the emitter's current position and are not aged
						// or stepped in this frame.
						InitParticle(random, layer, ref emitterContext, origin, transform,
							&particles[layer.ParticlesCount], 0F);
						// The return value is not checked here, so a burst particle is counted
						// even when it has no next keyframe; the lifetime pass of the next Update
						// decides whether it survives.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;

						emitterContext.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnvironment.EmissionRate;

				if (emissionRate > 0)
				{
					for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

						// The context clock advances every frame before any check, including for
						// contexts outside their emit window.
						float elapsedTimeFull = emitterContext.ElapsedTime += deltaTimeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTimeFull < 0)
						{
							continue;
						}

						// A Duration of -1 means unlimited; otherwise emission over time stops
						// after Duration seconds on the context clock.
						if (emitterEnvironment.Duration != -1 && elapsedTimeFull > emitterEnvironment.Duration)
						{
							continue;
						}

						if (emitterEnvironment.StartEmitTimePercent != 0F ||
						    emitterEnvironment.EndEmitTimePercent != 1F)
						{
							// Window bounds are fractions of the context's LifeTime; for example,
							// 0.5 and 1 with LifeTime 4 allow emission only from 2 s to 4 s.
							float localTimeStartEmit =
								emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float localTimeEndEmit = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < localTimeStartEmit ||
							    emitterContext.ElapsedTime > localTimeEndEmit)
							{
								continue;
							}
						}

						// Unspent time from earlier frames plus this frame; each emitted particle
						// costs one EmissionRate interval.
						float timeCount = emitterContext.EmitCount + deltaTimeInSeconds;

						while (timeCount >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							timeCount -= emissionRate;

							// After the subtraction, timeCount is how long ago within this frame
							// the particle was born; it sets both the spawn point and the initial
							// ageing.
							InitParticle(random, layer, ref emitterContext, origin, transform,
								&particles[layer.ParticlesCount], timeCount * deltaTimeInSecondsRec);

							// Sets keyframe 1 as the blend target from an ElapsedTime of 0 before
							// ageing.
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

							// The new particle is advanced by its own age inside the frame. If that
							// time passes a keyframe, the particle moves on to its next keyframe as
							// a live particle does, and it is not counted only when NextKeyFrame
							// ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, timeCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext,
									&particles[layer.ParticlesCount], timeCount);

								layer.ParticlesCount++;
							}
						}

						if (timeCount >= emissionRate)
						{
							// Drops whole intervals that could not be spent because of the
							// particle limit, keeping the remainder below one interval.
							timeCount %= emissionRate;
						}

						emitterContext.EmitCount = timeCount;
					}
				}
			}
		}

		/// <summary>
		/// Adds time to the particle clock and reports whether it is still before its current
		/// keyframe's start time, StartTimePercent × LifeTime.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5750856 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Scales gravity once per Update, so all particles stepped in the frame share one value.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
			PhysicsEnvironmentContext *context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
		}

		/// <summary>
		/// Integrates one particle over timeInSeconds: the blended channels move linearly,
		/// acceleration comes from radial, tangential, gravity and magnetic terms, velocity updates
		/// first, and position then uses the new velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext *context, Particle5750856 *particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero;

			// At an offset of exactly zero there is no direction to normalise, so radial and
			// tangential acceleration are skipped for that step.
			if (particle->Position.X != 0f || particle->Position.Y != 0f)
			{
				Vector2D norm;
				Vector2D.Normalize(particle->Position, out norm);

				// (norm.Y, −norm.X) is the unit offset turned by −90°; an offset of (1,0) gives a
				// tangent of (0,−1).
				Vector2D tangential = new Vector2D(norm.Y, -norm.X);

				// A positive RadialAccel pushes away from the emit point and a negative one pulls
				// toward it.
				norm.X *= particle->RadialAccel;
				norm.Y *= particle->RadialAccel;

				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;

				accel.X = norm.X + tangential.X;
				accel.Y = norm.Y + tangential.Y;
			}

			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			Vector2D magneticForce;

			// The pull grows linearly with distance from the particle's world position to
			// MagneticPoint; for example, point (10,0), particle at (4,0) and force 0.5 give
			// (3,0).
			magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X -
			                   particle->Position.X) * physicsEnvironment.MagneticForce;
			
			magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y -
			                   particle->Position.Y) * physicsEnvironment.MagneticForce;


			Vector2D.Add(in accel, in magneticForce, out accel);

			// Velocity is updated before position, so this step's acceleration already affects
			// this step's movement.
			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Starts the next blend segment: each flagged property gets a per-second delta that
		/// reaches the next keyframe's randomised value at that keyframe's start time. It returns
		/// false only when the particle has no further keyframe and cannot loop.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
			Particle5750856 *particle)
		{
			// On the last keyframe there is no next one to blend toward. With Loopback on, the
			// particle restarts from keyframe 0 with its clock reset. A particle with no lifetime
			// ends even with Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			// Flags are read from the keyframe being left, and values are taken from the following
			// one.
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags keyFlags = keyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			ref KeyFrame2 keyFrameNext = ref keyframes[particle->KeyFrameIndex];

			// 1 / seconds remaining until the next keyframe starts; with LifeTime 3,
			// StartTimePercent 0.5 and elapsed 0.5, the remaining time is 1 s, so each delta
			// equals the full change.
			float rec = 1f / (keyFrameNext.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			// An unflagged channel gets a delta of zero and draws no random value, so the random
			// sequence changes with the flags.
			if ((keyFlags & ParticlesFlags.ColorR) != 0)
			{
				// randomize
				float variance = 1.0f - random.NextFloat() * 2.0f;

				// begin step
				float step = keyFrameNext.Color.R;

				// delta step
				particle->DeltaColorR = (
					step + keyFrameNext.ColorVariance.R * variance -
					particle->ColorR
				) * rec;
			}
			else
			{
				particle->DeltaColorR = 0F;
			}

			if ((keyFlags & ParticlesFlags.ColorG) != 0)
			{
				// randomize
				float variance = 1.0f - random.NextFloat() * 2.0f;

				// begin step
				float step = keyFrameNext.Color.G;

				// delta step
				particle->DeltaColorG = (
					step + keyFrameNext.ColorVariance.G * variance -
					particle->ColorG
				) * rec;
			}
			else
			{
				particle->DeltaColorG = 0F;
			}

			if ((keyFlags & ParticlesFlags.ColorB) != 0)
			{
				// randomize
				float variance = 1.0f - random.NextFloat() * 2.0f;

				// begin step
				float step = keyFrameNext.Color.B;

				// delta step
				particle->DeltaColorB = (
					step + keyFrameNext.ColorVariance.B * variance -
					particle->ColorB
				) * rec;
			}
			else
			{
				particle->DeltaColorB = 0F;
			}

			if ((keyFlags & ParticlesFlags.ColorA) != 0)
			{
				// randomize
				float variance = 1.0f - random.NextFloat() * 2.0f;

				// begin step
				float step = keyFrameNext.Color.A;

				// delta step
				particle->DeltaColorA = (
					step + keyFrameNext.ColorVariance.A * variance -
					particle->ColorA
				) * rec;
			}
			else
			{
				particle->DeltaColorA = 0F;
			}

			if ((keyFlags & ParticlesFlags.SizeX) != 0)
			{
				// randomize
				float variance = 1.0f - random.NextFloat() * 2.0f;

				// delta step
				particle->DeltaSizeX = (
					keyFrameNext.Size.X + keyFrameNext.SizeVariance.X * variance -
					particle->SizeX
				) * rec;
			}
			else
			{
				particle->DeltaSizeX = 0F;
			}

			// Rotation blends the same way as colour; without the flag it stays constant for the
			// segment.
			if ((keyFlags & ParticlesFlags.Rotate) != 0)
			{
				// randomize
				float variance = 1.0f - random.NextFloat() * 2.0f;

				// delta step
				particle->DeltaRotate = (
					keyFrameNext.Rotate + keyFrameNext.RotateVariance * variance -
					particle->Rotate
				) * rec;
			}
			else
			{
				particle->DeltaRotate = 0F;
			}

			// randomize
			float variance_ = 1.0f - random.NextFloat() * 2.0f;

			// variance_ was drawn above, whatever the flag, so one draw is always used for the
			// frame.
			if ((keyFlags & ParticlesFlags.Frame) != 0)
			{
				// delta step
				particle->FrameSpeed = (
					keyFrameNext.Frame + keyFrameNext.FrameVariance * variance_ -
					particle->Frame
				) * rec;
			}
			else
			{
				// Without the flag the animation frame keeps a re-rolled emitter speed and is not
				// aimed at the keyframe's frame.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance_;
			}

			// A true result means KeyFrameIndex points at the new target keyframe and all deltas
			// are set for it.
			return true;
		}
	}
}
