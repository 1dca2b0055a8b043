/*
 * Advances a layer of particles that stay where they spawn and change only in size and rotation.
 * Update ages each live particle with ProcessLifeTime and moves it to its next keyframe with
 * NextKeyFrame when it reaches its target time. Particles with no keyframe left are removed, and
 * StepParticle applies the size and rotation rates that NextKeyFrame chose. Each emitter context
 * then spawns particles every EmissionRate seconds up to the particle limit, placing each along
 * the emitter's path by how long ago in the frame it would have spawned. Records are
 * Particle1310720 structs packed in the layer's byte buffer.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
	public unsafe class LayerUpdater1310720 : LayerUpdater
	{
		public override int ParticleSize => sizeof(Particle1310720);

		/// <summary>
		/// Builds a new particle from the emitter and keyframe 0. delta is the share of the frame
		/// since this spawn, used to place EmitPosition between the context's Position (0) and
		/// PrevPosition (1).
		/// </summary>
		protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1310720* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;

			// LifeTime
			float rand = 1f - (random.NextFloat() * 2);
			// A draw r becomes the factor 1 − 2r, so r = 0.75 gives −0.5 and LifeTime 3 with
			// LifeTimeVariance 2 becomes 2 seconds.
			particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * rand);

			// KeyFrame
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			// EmitPosition
			Vector2D emitterDelta;
			Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out emitterDelta);
			Vector2D.Multiply(emitterDelta, delta, out emitterDelta);
			Vector2D.Add(emitterContext.Position, emitterDelta, out particle->EmitPosition);

			// Position
			{
				Vector2D localPosition;
				layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out localPosition);

				// Variance
				float rand2 = random.NextFloat();
				localPosition.X += ((rand2 * 2) - 1) * emitter.PositionVariance.X;
				localPosition.X += emitter.EmitterPosition.X - origin.X;

				rand2 = random.NextFloat();
				localPosition.Y += ((rand2 * 2) - 1) * emitter.PositionVariance.Y;
				// The spread and emitter offset are added in local space, so the transform below
				// also rotates and scales them around origin.
				localPosition.Y += emitter.EmitterPosition.Y - origin.Y;

				// Transform
				particle->Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
				// Position is set only here; StepParticle never changes it, so the particle keeps
				// this offset from EmitPosition for its whole life.
				particle->Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

				// Render
				particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
				particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			}

			// Size
			rand = 1f - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;

			// Rotation
			rand = 1f - random.NextFloat() * 2;
			// Starting size and rotation come from keyframe 0; NextKeyFrame turns them into
			// per-second rates toward keyframe 1.
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;
		}

		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// The millisecond frame time becomes seconds; the inverse converts a spawn's leftover
			// seconds into a share of the frame.
			float deltaTimeInSeconds = frameTime * 0.001f;
			float invDeltaTimeInSeconds = 1 / deltaTimeInSeconds;

			layer.ElapsedTime += deltaTimeInSeconds;

			fixed (byte* particlesDataPtr = layer.ParticlesData)
			{
				Particle1310720* particles = (Particle1310720*)particlesDataPtr;

				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

				// When a particle ends, the last live one moves into its slot and i steps back, so
				// the moved particle is also updated this frame.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTimeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], deltaTimeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							layer.ParticlesCount -= 1;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// This undoes the time just added, because the retry through i-- adds
							// it again while testing against the new target keyframe.
							particles[i].ElapsedTime -= deltaTimeInSeconds;
						}
						i--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// Casting to uint makes a negative limit huge, and the clamp then reduces it to
				// Capacity.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnvironment.EmissionRate;
				if (emissionRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];

						// The increment happens even when the context is past Duration; −1 marks
						// an endless emitter.
						if ((emitterContext.ElapsedTime += deltaTimeInSeconds) > emitterEnvironment.Duration && emitterEnvironment.Duration != -1f)
						{
							continue;
						}
						// A context that failed its probability roll never emits over time.
						if (emitterContext.ElapsedTime < 0) continue;

						// Restrict emitter start and end time
						if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
						{
							// Start and end are fractions of the context's LifeTime; the check is
							// skipped for the full 0 to 1 range.
							float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
							{
								continue;
							}
						}

						// Leftover seconds from earlier frames plus this frame; every full
						// EmissionRate interval yields one spawn, as long as the limit allows.
						float currentEmitCount = emitterContext.EmitCount + deltaTimeInSeconds;
						while (currentEmitCount >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							currentEmitCount -= emissionRate;

							InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, currentEmitCount * invDeltaTimeInSeconds);

							// Sets the size and rotation rates toward keyframe 1 and advances the
							// index before the leftover time is applied.
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, currentEmitCount);
							// The leftover time was added once already, so each retry after a
							// keyframe step adds zero.
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, currentEmitCount);
								layer.ParticlesCount++;
							}
						}

						// When spawning stopped at the limit, only the remainder below one
						// interval is kept; 0.27 with a rate of 0.1 leaves about 0.07.
						if (currentEmitCount >= emissionRate)
						{
							currentEmitCount %= emissionRate;
						}
						emitterContext.EmitCount = currentEmitCount;
					}
				}
			}
		}

		/// <summary>
		/// True while the particle has not reached its current target keyframe's start time, which
		/// is StartTimePercent multiplied by LifeTime.
		/// </summary>
		protected bool ProcessLifeTime(Particle1310720* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// This layer type applies no forces, so nothing is derived from the physics environment or
		/// scale.
		/// </summary>
		protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Only size and rotation move; RenderPosition is recomputed from the fixed EmitPosition
		/// and Position.
		/// </summary>
		protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1310720* particle, float timeInSeconds)
		{
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1310720* particle)
		{
			// Past the last keyframe, the particle ends unless Loopback is set, there are at least
			// two keyframes and LifeTime is positive. In that case, it restarts at keyframe 0 with
			// ElapsedTime 0.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// The keyframe being left decides, through its flags, whether size and rotation change
			// during the next segment.
			ParticlesFlags updateMask = currentKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			float inverseLifeTimeDif;
			float rand;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// Seconds remaining until the next keyframe, inverted. LifeTime 4, StartTimePercent
			// 0.5 and ElapsedTime 1 give 1 / 1 = 1.
			inverseLifeTimeDif = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((updateMask & ParticlesFlags.SizeX) != 0)
			{
				rand = 1f - (random.NextFloat() * 2);
				particle->DeltaSizeX = (nextKeyFrame.Size.X + (nextKeyFrame.SizeVariance.X * rand) - particle->SizeX) * inverseLifeTimeDif;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if ((updateMask & ParticlesFlags.Rotate) != 0)
			{
				rand = 1f - (random.NextFloat() * 2);
				// With rotation at 0, a target of 90 and the 0.5 factor from a 2-second segment,
				// DeltaRotate is 45 per second.
				particle->DeltaRotate = (nextKeyFrame.Rotate + (nextKeyFrame.RotateVariance * rand) - particle->Rotate) * inverseLifeTimeDif;
			}
			else
			{
				particle->DeltaRotate = 0;
			}

			return true;
		}
	}
}
