/*
 * Advances one particle layer per frame. Update first ages and moves the live particles and
 * removes expired ones, then lets the emitter contexts spawn new particles from their time
 * accumulators. ProcessLifeTime ages a particle. NextKeyFrame runs when that age passes the
 * current target keyframe and retargets the particle or ends it. StepParticle integrates ColorR,
 * ColorA, SizeX and the motion under radial and tangential acceleration. InitParticle seeds a
 * particle from the layer's Emitter and keyframe 0, and NextKeyFrame must follow it to set the
 * per-second deltas. All particles are packed in the layer's ParticlesData bytes, which stay
 * pinned for the whole update.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1196152 : LayerUpdater
	{
		/// <summary>
		/// Size of one packed particle record; Update reads ParticlesData as a contiguous array of
		/// these.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle1196104);

		/// <summary>
		/// Fills the particle in a free slot. delta is the fraction of the frame by which this
		/// particle precedes the frame's end, used to place it between the emitter's previous and
		/// current positions. The ColorR, ColorA and SizeX deltas are left for NextKeyFrame, which
		/// Update calls right after.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1196104* particle, float delta)
		{
			Vector2D tmp, offset;
			ref Emitter emitter = ref layer.Emitter;

			// vr is 1 - 2x for a NextFloat sample x, so each variance below can shift a value by
			// up to its full amount in either direction.
			float vr = (1f - (random.NextFloat() * 2f));

			// lifetime
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * vr;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			// position
			Vector2D lerpPosition;
			// EmitPosition = Position + (PrevPosition - Position) * delta, so 0 gives the current
			// position and 1 the previous one; a 0.016 s frame with 0.004 s left over gives delta
			// 0.25, a quarter of the way back.
			Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out lerpPosition);
			Vector2D.Multiply(lerpPosition, delta, out lerpPosition);
			Vector2D.Add(emitterContext.Position, lerpPosition, out particle->EmitPosition);

			// The shape offset, the uniform jitter in -PositionVariance..+PositionVariance and the
			// emitter position relative to origin are summed before the transform.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out offset);

			tmp.X = random.NextFloat();
			offset.X += ((tmp.X * 2) - 1) * emitter.PositionVariance.X;
			offset.X += emitter.EmitterPosition.X - origin.X;

			tmp.Y = random.NextFloat();
			offset.Y += ((tmp.Y * 2) - 1) * emitter.PositionVariance.Y;
			offset.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of transform is applied, so Position is an offset from
			// EmitPosition rather than an absolute point.
			particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
			particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// direction
			vr = (1f - (random.NextFloat() * 2f));
			float sin, cos;
			// Angle and AngleVariance are in degrees; the unit vector (cos, sin) goes through the
			// same 2x2 transform as the offset and is then scaled by speed, so Direction serves as
			// the velocity per second.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * vr), out cos, out sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			vr = (1f - (random.NextFloat() * 2f));
			float speed = emitter.Speed + emitter.SpeedVariance * vr;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			// radial acceleration
			vr = (1f - (random.NextFloat() * 2f));
			// Sampled once and kept for the particle's life; StepParticle applies them along and
			// across Position.
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * vr;

			// tangential acceleration
			vr = (1f - (random.NextFloat() * 2f));
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * vr;
			
			// setup update flag fields
			vr = (1f - (random.NextFloat() * 2f));
			// Starting values come from keyframe 0 plus variance; NextKeyFrame later sets how fast
			// they move toward keyframe 1.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * vr;

			vr = (1f - (random.NextFloat() * 2f));
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * vr;

			vr = (1f - (random.NextFloat() * 2f));
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * vr;
		}

		/// <summary>
		/// Live particles are updated before emission, so particles spawned this frame are aged
		/// only by their own leftover time.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds: 16 ms gives 0.016 s and an inverseDelta of 62.5.
			float timeInSeconds = frameTime * 0.001f;
			float inverseDelta = 1f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			fixed (byte* ptr = layer.ParticlesData)
			{
				Particle1196104* currentParticle = (Particle1196104*)ptr;
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				// update particles

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// While the age is short of the target keyframe's start, the particle is only
					// integrated.
					if (ProcessLifeTime(currentParticle + i, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsContext, currentParticle + i, timeInSeconds);
					}
					else
					{
						// A particle that NextKeyFrame ends is overwritten by the last particle
						// and the count drops, so particle order is not preserved.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, currentParticle + i))
						{
							layer.ParticlesCount--;
							*(currentParticle + i) = *(currentParticle + layer.ParticlesCount);
						}
						else
						{
							// Removes this frame's time again, because the retry adds
							// timeInSeconds once more; the age stays the same but is checked
							// against the new target, so one frame can cross several keyframes.
							currentParticle[i].ElapsedTime -= timeInSeconds;
						}

						// Revisits slot i, which now holds either the particle moved in from the
						// end, not yet processed this frame, or the same particle with a new
						// target; if i was the last slot, the loop ends.
						i--;
					}
				}

				// emitter

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The cap is the smaller of ParticleLimit and Capacity.
				uint particleCount = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particleCount > layer.Capacity)
					particleCount = (uint)layer.Capacity;

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate acts as seconds between particles, since each spawn removes that
				// much from the accumulated time.
				float emissionRate = emitterEnvironment.EmissionRate;

				// A rate of zero or less turns emission off, which also keeps the spawn loop from
				// running without end.
				if (emissionRate > 0f)
				{
					for (int e = 0; e < layer.EmittersCount; e++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[e];
						float currentDuration = (emitterContext.ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (currentDuration < 0)
							continue;
						// A Duration of -1 means the context has no emission time limit.
						if (emitterEnvironment.Duration != -1f && currentDuration > emitterEnvironment.Duration)
							continue;

						// The window is a fraction of the context's LifeTime, and the defaults 0
						// and 1 skip the check; LifeTime 4 with 0.25 and 0.5 allows emission only
						// from 1 s to 2 s.
						if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
						{
							float x1 = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float x2 = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < x1 || emitterContext.ElapsedTime > x2)
								continue;
						}

						// Example: EmitCount 0.003 plus a 0.016 frame gives 0.019; with a rate of
						// 0.01, one particle spawns and 0.009 carries over.
						float blend = emitterContext.EmitCount + timeInSeconds;
						while (blend >= emissionRate && layer.ParticlesCount < particleCount)
						{
							blend -= emissionRate;
							// After the subtraction, blend is how long ago within this frame the
							// particle was emitted, so particles emitted earlier get a larger
							// delta and sit nearer PrevPosition.
							InitParticle(random, layer, ref emitterContext, origin, transform, currentParticle + layer.ParticlesCount, blend * inverseDelta);

							// Moves the particle to keyframe 1 and sets its deltas; with a single
							// keyframe it returns false and leaves the index at 0.
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, currentParticle + layer.ParticlesCount);

							// Ages the new particle by its leftover time. If that time passes a
							// keyframe, the particle moves on to its next keyframe as a live
							// particle does, and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(currentParticle + layer.ParticlesCount, layer.KeyFrames, blend);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, currentParticle + layer.ParticlesCount))
								kept = ProcessLifeTime(currentParticle + layer.ParticlesCount, layer.KeyFrames, 0);
							// Only a kept particle claims the slot; otherwise the next spawn
							// reuses it.
							if (kept)
							{
								StepParticle(in layer.PhysicsEnvironment, physicsContext, currentParticle + layer.ParticlesCount, blend);

								layer.ParticlesCount++;
							}
						}

						// This is reached only when the cap stopped the loop, and it cuts the
						// backlog below one interval so no burst follows later; 0.035 with a rate
						// of 0.01 becomes about 0.005.
						if (blend >= emissionRate)
							blend %= emissionRate;

						emitterContext.EmitCount = blend;
					}
				}
			}
		}

		/// <summary>
		/// Adds time to the age and reports whether it is still before the target keyframe's start;
		/// with StartTimePercent 0.5 and LifeTime 2, it returns false from 1 s on.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1196104* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// No per-frame physics values are derived for this particle type.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Animated values change linearly by their deltas; velocity then takes the force, and
		/// position takes the new velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1196104* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;

			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			particle->RenderSizeX = particle->SizeX;

			Vector2D force = Vector2D.Zero;

			// At the emit point Position is zero and has no direction to normalize, so no force
			// applies there.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D radial, tangential;
				// Radial points outward from EmitPosition along Position, so a positive
				// RadialAccel pushes away and a negative one pulls back.
				Vector2D.Normalize(particle->Position, out radial);
				tangential = Vector2D.Orthogonal(radial);

				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;

				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;

				force.X = radial.X + tangential.X;
				force.Y = radial.Y + tangential.Y;
			}

			// Velocity is updated before position, so this step's force already moves the particle
			// in this step.
			particle->Direction.X += force.X * timeInSeconds;
			particle->Direction.Y += force.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Retargets the particle to the next keyframe and sets each flagged value's per-second
		/// delta so that the value, with variance, arrives exactly when the age reaches that
		/// keyframe's start.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1196104* particle)
		{
			// True when the particle sits on the last keyframe. Without Loopback, or with no
			// lifetime, the particle dies; with it, the particle restarts at keyframe 0 and its
			// age resets.
			if (particle->KeyFrameIndex + 1 > keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			// On loopback the current values are kept, so the new cycle starts from where the
			// particle left off.
			ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which values animate during the segment
			// toward keyframe2.
			ParticlesFlags updateFlags = keyframe.UpdateFlags;

			particle->KeyFrameIndex++;
			float invDelta, vr;
			ref KeyFrame2 keyframe2 = ref keyframes[particle->KeyFrameIndex];

			// Seconds left until the target starts: LifeTime 2, StartTimePercent 0.5 and age 0.2
			// leave 0.8 s, so ColorR going from 0.2 to 1.0 gets a delta of 1.0 per second.
			invDelta = 1f / ((keyframe2.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);

			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				vr = (1f - (random.NextFloat() * 2f));
				float endColorR;

				endColorR = keyframe2.Color.R;
				particle->DeltaColorR = (endColorR + keyframe2.ColorVariance.R * vr - particle->ColorR) * invDelta;
			}
			else
			{
				// Without the flag the value holds steady for this segment.
				particle->DeltaColorR = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				vr = (1f - (random.NextFloat() * 2f));
				float endColorA;

				endColorA = keyframe2.Color.A;
				particle->DeltaColorA = (endColorA + keyframe2.ColorVariance.A * vr - particle->ColorA) * invDelta;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				vr = (1f - (random.NextFloat() * 2f));

				particle->DeltaSizeX = (keyframe2.Size.X + keyframe2.SizeVariance.X * vr - particle->SizeX) * invDelta;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			return true;
		}
	}
}
