/*
 * Updates one particle layer per frame. Live particles are aged, moved and animated toward their
 * next keyframe, and those past their last keyframe are swapped out. Emitter contexts then spawn
 * new particles from accumulated time. Particles animate ColorB, ColorA and SizeX. StepParticle
 * applies no force, so each particle keeps the Direction set in InitParticle and moves in a
 * straight line. InitParticle seeds a particle from the Emitter and keyframe 0, and NextKeyFrame
 * must run right after it to set the deltas.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1245208 : LayerUpdater
	{
		/// <summary>
		/// Size of a particle record; ParticlesData is reinterpreted as an array of this struct.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle1245192);

		/// <summary>
		/// Prepares a newly spawned particle in a free slot. delta is the leftover time as a
		/// fraction of the frame and places the particle between the emitter's previous and current
		/// positions. NextKeyFrame fills in the animation deltas afterwards.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1245192* particle, float delta)
		{
			Vector2D tmp, offset;
			ref Emitter emitter = ref layer.Emitter;

			// vr = 1 - 2x for a NextFloat sample x, so a variance can shift its value either way.
			float vr = (1f - (random.NextFloat() * 2f));

			// lifetime
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * vr;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			// position
			Vector2D lerpPosition;
			// EmitPosition lies delta of the way from Position back toward PrevPosition.
			Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out lerpPosition);
			Vector2D.Multiply(lerpPosition, delta, out lerpPosition);
			Vector2D.Add(emitterContext.Position, lerpPosition, out particle->EmitPosition);

			// The local offset is the shape's sample, plus jitter in ±PositionVariance, plus the
			// emitter position relative to origin.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out offset);

			tmp.X = random.NextFloat();
			offset.X += ((tmp.X * 2) - 1) * emitter.PositionVariance.X;
			offset.X += emitter.EmitterPosition.X - origin.X;

			tmp.Y = random.NextFloat();
			offset.Y += ((tmp.Y * 2) - 1) * emitter.PositionVariance.Y;
			offset.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of transform applies; Position remains an offset from
			// EmitPosition.
			particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
			particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// direction
			vr = (1f - (random.NextFloat() * 2f));
			float sin, cos;
			// The angle with variance is in degrees. The transformed unit vector is stored as is,
			// with no speed factor, so its length sets how far the particle moves per second.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * vr), out cos, out sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			// setup update flag fields
			vr = (1f - (random.NextFloat() * 2f));
			// Starting animated values are keyframe 0's values plus variance.
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * vr;

			vr = (1f - (random.NextFloat() * 2f));
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * vr;

			vr = (1f - (random.NextFloat() * 2f));
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * vr;
		}

		/// <summary>
		/// Existing particles are stepped before any spawn, so new particles are aged only by their
		/// leftover time.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// Milliseconds to seconds; a 16 ms frame gives 0.016 s.
			float timeInSeconds = frameTime * 0.001f;
			float inverseDelta = 1f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			fixed (byte* ptr = layer.ParticlesData)
			{
				Particle1245192* currentParticle = (Particle1245192*)ptr;
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				// update particles

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// Before the target keyframe's start the particle is just stepped.
					if (ProcessLifeTime(currentParticle + i, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsContext, currentParticle + i, timeInSeconds);
					}
					else
					{
						// A particle that NextKeyFrame ends is replaced by the last particle and
						// the count drops, so order is not kept.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, currentParticle + i))
						{
							layer.ParticlesCount--;
							*(currentParticle + i) = *(currentParticle + layer.ParticlesCount);
						}
						else
						{
							// Takes back the time just added, since the retry adds it again; the
							// unchanged age is then tested against the new target.
							currentParticle[i].ElapsedTime -= timeInSeconds;
						}

						// Processes slot i again for its new occupant or new target; the loop
						// stops if i was the last slot.
						i--;
					}
				}

				// emitter

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The particle cap is ParticleLimit, reduced to Capacity when larger.
				uint particleCount = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particleCount > layer.Capacity)
					particleCount = (uint)layer.Capacity;

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// Seconds per particle; each spawn consumes this much accumulated time.
				float emissionRate = emitterEnvironment.EmissionRate;

				// Emission needs a positive rate; otherwise the spawn loop could not make
				// progress.
				if (emissionRate > 0f)
				{
					for (int e = 0; e < layer.EmittersCount; e++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[e];
						float currentDuration = (emitterContext.ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (currentDuration < 0)
							continue;
						// Duration -1 means no end to emission.
						if (emitterEnvironment.Duration != -1f && currentDuration > emitterEnvironment.Duration)
							continue;

						// The window is relative to the context's LifeTime and is skipped at the
						// defaults 0 and 1.
						if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
						{
							float x1 = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float x2 = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < x1 || emitterContext.ElapsedTime > x2)
								continue;
						}

						// Accumulated time; with 0.004 carried, a 0.016 frame and a rate of 0.008,
						// two particles spawn and 0.004 remains.
						float blend = emitterContext.EmitCount + timeInSeconds;
						while (blend >= emissionRate && layer.ParticlesCount < particleCount)
						{
							blend -= emissionRate;
							// The leftover blend times inverseDelta places particles emitted
							// earlier in the frame nearer PrevPosition.
							InitParticle(random, layer, ref emitterContext, origin, transform, currentParticle + layer.ParticlesCount, blend * inverseDelta);

							// Targets keyframe 1 and sets the deltas; a single keyframe makes it
							// return false with the index left at 0.
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, currentParticle + layer.ParticlesCount);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(currentParticle + layer.ParticlesCount, layer.KeyFrames, blend);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, currentParticle + layer.ParticlesCount))
								kept = ProcessLifeTime(currentParticle + layer.ParticlesCount, layer.KeyFrames, 0);
							// Only a kept particle counts; otherwise its slot is reused by the
							// next spawn.
							if (kept)
							{
								StepParticle(in layer.PhysicsEnvironment, physicsContext, currentParticle + layer.ParticlesCount, blend);

								layer.ParticlesCount++;
							}
						}

						// Trims a backlog left by the particle cap to under one interval, so no
						// burst follows when room frees up.
						if (blend >= emissionRate)
							blend %= emissionRate;

						emitterContext.EmitCount = blend;
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and tells whether it is still before the target keyframe's start time.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1245192* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// This particle type needs no per-frame physics values.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Animated values move linearly by their deltas, and position advances by Direction.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1245192* particle, float timeInSeconds)
		{
			particle->ColorB += particle->DeltaColorB * timeInSeconds;

			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			particle->RenderSizeX = particle->SizeX;

			// The force stays zero, so Direction never changes and the motion is linear at
			// constant velocity.
			Vector2D force = Vector2D.Zero;

			particle->Direction.X += force.X * timeInSeconds;
			particle->Direction.Y += force.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second deltas so flagged values
		/// reach the target, with variance, at its start time.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1245192* particle)
		{
			// Last keyframe: the particle dies, or restarts at keyframe 0 when Loopback is set. A
			// particle with no lifetime dies even with Loopback.
			if (particle->KeyFrameIndex + 1 > keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
			// The keyframe being left supplies the flags for this segment; current values carry
			// over after a loop reset.
			ParticlesFlags updateFlags = keyframe.UpdateFlags;

			particle->KeyFrameIndex++;
			float invDelta, vr;
			ref KeyFrame2 keyframe2 = ref keyframes[particle->KeyFrameIndex];

			// Inverse of the time left: LifeTime 4, StartTimePercent 0.25 and age 0 leave 1 s, so
			// ColorB going from 0 to 0.5 gains 0.5 per second.
			invDelta = 1f / ((keyframe2.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				vr = (1f - (random.NextFloat() * 2f));
				float endColorB;

				endColorB = keyframe2.Color.B;
				particle->DeltaColorB = (endColorB + keyframe2.ColorVariance.B * vr - particle->ColorB) * invDelta;
			}
			else
			{
				// Without its flag, ColorB stays constant until the next keyframe.
				particle->DeltaColorB = 0;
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
