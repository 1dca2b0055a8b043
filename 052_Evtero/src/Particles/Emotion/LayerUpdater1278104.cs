/*
 * Advances one particle layer by a frame: live particles age, move through their keyframes and are
 * dropped when their keyframes run out, then each emitter context spawns new particles at a fixed
 * interval. Update drives the work. ProcessLifeTime adds time and tests whether a particle has
 * reached its target keyframe, NextKeyFrame sets the colour and size rates toward the following
 * keyframe, and StepParticle applies those rates plus gravity and velocity. Particles are
 * Particle1277960 records packed in the layer's byte buffer, with the live ones in the first
 * ParticlesCount slots. A spawned particle is placed and aged by its leftover share of the frame,
 * so several spawns in one frame spread out along the emitter's path.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
	public unsafe class LayerUpdater1278104 : LayerUpdater
	{
		public override int ParticleSize => sizeof(Particle1277960);

		/// <summary>
		/// Fills a fresh particle from the emitter settings and keyframe 0. delta is the share of
		/// the frame that has passed since this spawn moment. At 0, EmitPosition is the context's
		/// current Position; at 1 it is PrevPosition; at 0.25 it lies a quarter of the way back
		/// toward PrevPosition.
		/// </summary>
		protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1277960* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;

			// LifeTime
			float rand = 1f - (random.NextFloat() * 2);
			// Each 1 − 2r turns a random draw r into a signed factor. For example, r = 0.25 gives
			// 0.5, so LifeTime 2 with LifeTimeVariance 1 yields 2.5 seconds.
			particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * rand);

			// KeyFrame
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			// EmitPosition
			Vector2D emitterDelta;
			Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out emitterDelta);
			Vector2D.Multiply(emitterDelta, delta, out emitterDelta);
			// EmitPosition stays fixed for the particle's life; all later motion builds up in
			// Position, which is an offset from it.
			Vector2D.Add(emitterContext.Position, emitterDelta, out particle->EmitPosition);

			// Position
			{
				Vector2D localPosition;
				layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out localPosition);

				// Variance
				float rand2 = random.NextFloat();
				localPosition.X += ((rand2 * 2) - 1) * emitter.PositionVariance.X;
				// The emitter function's offset and the random spread are shifted by the emitter's
				// position relative to origin before the transform, so the transform acts around
				// origin.
				localPosition.X += emitter.EmitterPosition.X - origin.X;

				rand2 = random.NextFloat();
				localPosition.Y += ((rand2 * 2) - 1) * emitter.PositionVariance.Y;
				localPosition.Y += emitter.EmitterPosition.Y - origin.Y;

				// Transform
				particle->Position.X = transform.A * localPosition.X + transform.B * localPosition.Y;
				// Only the 2×2 part of transform is applied, with no translation, so the local
				// offset is rotated and scaled; placement in space comes from EmitPosition.
				particle->Position.Y = transform.C * localPosition.X + transform.D * localPosition.Y;

				// Render
				particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
				particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			}

			// Rotation
			rand = 1f - random.NextFloat() * 2;
			float cos, sin;
			// Angle is in degrees. The unit vector built from it is rotated by transform and then
			// multiplied by speed, so Direction holds a velocity and any scale in transform also
			// scales the speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out cos, out sin);

			// Direction
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;

			// Speed
			rand = 1f - random.NextFloat() * 2;
			float speed = emitter.Speed + (emitter.SpeedVariance * rand);
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;


			// Color
			rand = 1f - random.NextFloat() * 2;
			// The starting colour channels and size come from keyframe 0 plus signed variance;
			// NextKeyFrame derives its per-second rates from these values.
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += rand * layer.KeyFrames[0].ColorVariance.G;

			rand = 1f - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += rand * layer.KeyFrames[0].ColorVariance.B;

			rand = 1f - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += rand * layer.KeyFrames[0].ColorVariance.A;

			// Size
			rand = 1f - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
		}

		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds: 16 gives 0.016 seconds and an inverse of 62.5, which
			// converts leftover seconds into the share of the frame passed to InitParticle.
			float deltaTimeInSeconds = frameTime * 0.001f;
			float invDeltaTimeInSeconds = 1 / deltaTimeInSeconds;

			layer.ElapsedTime += deltaTimeInSeconds;

			fixed (byte* particlesDataPtr = layer.ParticlesData)
			{
				Particle1277960* particles = (Particle1277960*)particlesDataPtr;

				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

				// This is a swap-remove loop. When a particle ends, the last live particle is
				// copied into its slot and i steps back, so that slot is processed again this
				// frame.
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
							// The frame's time is taken back off because the revisit through i--
							// adds it again in ProcessLifeTime, which now tests against the new
							// keyframe. After a Loopback reset, ElapsedTime goes 0 → −0.016 → 0.
							particles[i].ElapsedTime -= deltaTimeInSeconds;
						}
						i--;
					}
				}

				// Called once before any Emit this frame, ahead of all spawns from every context.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// A negative ParticleLimit wraps to a large unsigned value here and is then
				// clamped to Capacity.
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

						// The context's ElapsedTime grows every frame, even after Duration has
						// passed; a Duration of −1 means emission never ends.
						if ((emitterContext.ElapsedTime += deltaTimeInSeconds) > emitterEnvironment.Duration && emitterEnvironment.Duration != -1f)
						{
							continue;
						}
						// A context that failed its probability roll never emits over time.
						if (emitterContext.ElapsedTime < 0) continue;

						// Restrict emitter start and end time
						if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
						{
							// The window is a share of the context's LifeTime. With LifeTime 4,
							// start 0.25 and end 0.5, the context emits only between 1 and 2
							// seconds.
							float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
							{
								continue;
							}
						}

						// EmitCount accumulates seconds, and emissionRate is the number of seconds
						// between spawns. With a rate of 0.1, a stored 0.05 and a 0.25-second
						// frame, the total is 0.3; spawns then happen with leftovers of about 0.2,
						// 0.1 and 0, and roughly nothing carries over.
						float currentEmitCount = emitterContext.EmitCount + deltaTimeInSeconds;
						while (currentEmitCount >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							currentEmitCount -= emissionRate;

							InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, currentEmitCount * invDeltaTimeInSeconds);

							// This aims the new particle at keyframe 1 before it is aged. The
							// result is not checked, so with a single keyframe the index stays at
							// 0.
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, currentEmitCount);
							// Zero is passed because the leftover time was already added by the
							// first ProcessLifeTime; only the new target is tested.
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, currentEmitCount);
								layer.ParticlesCount++;
							}
						}

						// When the particle limit stops the loop, the backlog is cut below one
						// interval, so freed space does not bring a burst. For example, 0.35 with
						// a rate of 0.1 keeps 0.05.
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
		/// Reports whether the particle is still before the start of its current keyframe index,
		/// which after NextKeyFrame is the keyframe it is heading to. LifeTime 2 with
		/// StartTimePercent 0.5 puts that boundary at 1 second.
		/// </summary>
		protected bool ProcessLifeTime(Particle1277960* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// Gravity is scaled once per frame into the shared context that every StepParticle
			// call reads.
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
		}

		/// <summary>
		/// Applies the rates set by NextKeyFrame, then gravity to velocity and velocity to
		/// position. Velocity is updated first, so the position step already uses the new velocity.
		/// </summary>
		protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1277960* particle, float timeInSeconds)
		{
			// Interpolation
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			// Gravity
			Vector2D forces;
			forces = Vector2D.Zero;
			forces.X += context->Gravity.X;
			forces.Y += context->Gravity.Y;

			// Update position and direction
			particle->Direction.X += forces.X * timeInSeconds;
			particle->Direction.Y += forces.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Update render position
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1277960* particle)
		{
			// Returns false past the last keyframe unless Loopback restarts at keyframe 0 with the
			// elapsed time reset. A particle with no lifetime ends even with Loopback.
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
			// The flags of the keyframe being left decide which properties change over the coming
			// segment; properties without a flag get a rate of zero and hold their value.
			ParticlesFlags updateMask = currentKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			float inverseLifeTimeDif;
			float rand;
			float value;
			ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// This is the reciprocal of the seconds left until the next keyframe starts. LifeTime
			// 2, StartTimePercent 0.5 and ElapsedTime 0.2 give 1 / 0.8 = 1.25.
			inverseLifeTimeDif = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((updateMask & ParticlesFlags.ColorG) != 0)
			{
				rand = 1f - (random.NextFloat() * 2);
				value = nextKeyFrame.Color.G;
				// The rate reaches the randomised target exactly when the segment ends. ColorG 1
				// heading to 0, with the 1.25 above, gives −1.25 per second.
				particle->DeltaColorG = (value + (nextKeyFrame.ColorVariance.G * rand) - particle->ColorG) * inverseLifeTimeDif;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((updateMask & ParticlesFlags.ColorB) != 0)
			{
				rand = 1f - (random.NextFloat() * 2);
				value = nextKeyFrame.Color.B;
				particle->DeltaColorB = (value + (nextKeyFrame.ColorVariance.B * rand) - particle->ColorB) * inverseLifeTimeDif;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((updateMask & ParticlesFlags.ColorA) != 0)
			{
				rand = 1f - (random.NextFloat() * 2);
				value = nextKeyFrame.Color.A;
				particle->DeltaColorA = (value + (nextKeyFrame.ColorVariance.A * rand) - particle->ColorA) * inverseLifeTimeDif;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((updateMask & ParticlesFlags.SizeX) != 0)
			{
				rand = 1f - (random.NextFloat() * 2);
				particle->DeltaSizeX = (nextKeyFrame.Size.X + (nextKeyFrame.SizeVariance.X * rand) - particle->SizeX) * inverseLifeTimeDif;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			return true;
		}
	}
}
