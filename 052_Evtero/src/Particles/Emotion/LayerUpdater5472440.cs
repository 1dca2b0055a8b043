/*
 * Simulates one particle layer per frame by ageing the particles in the packed ParticlesData
 * buffer and then spawning new ones. Update pins that buffer as an array of Particle5472264. It
 * first runs ProcessLifeTime on each live particle, then either moves it with StepParticle or
 * passes it to NextKeyFrame, which blends toward the next keyframe, loops back, or ends the
 * particle. After that, each emitter context accumulates time and emits particles at EmissionRate
 * intervals. InitParticle seeds each new particle from the emitter and keyframe 0, and
 * NextKeyFrame must follow it so the per-second deltas toward keyframe 1 are set before the first
 * step.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater5472440 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; ParticlesData is read as a packed array of
		/// Particle5472264, so this must match that struct exactly.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5472264);

		/// <summary>
		/// Fills a fresh particle slot. delta is the fraction of the frame between this particle's
		/// spawn time and the end of the frame, and it places the spawn point along the emitter's
		/// path during that frame.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
			in Vector2D origin, in Matrix2D transform, Particle5472264 *particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;

			// Maps a random r to 1 − 2r, so r = 0 gives +1 and r = 0.5 gives 0. Every variance
			// below is scaled by a value drawn this way.
			float variance = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			Vector2D vector;
			// EmitPosition = Position + (PrevPosition − Position) · delta, so delta 0 spawns at
			// the current emitter position and delta 1 at the previous one; e.g. Prev (0,0), Pos
			// (10,0), delta 0.25 gives (7.5,0).
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vector);
			Vector2D.Multiply(in vector, delta, out vector);
			Vector2D.Add(in emitterContext.Position, in vector, out particle->EmitPosition);

			// The emitter function gives a shape-local offset, which is jittered by
			// PositionVariance and shifted by EmitterPosition − origin before transform is
			// applied.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out vector);

			float rnd = random.NextFloat();
			vector.X += (rnd * 2f - 1f) * emitter.PositionVariance.X;
			vector.X += emitter.EmitterPosition.X - origin.X;

			rnd = random.NextFloat();
			vector.Y += (rnd * 2f - 1f) * emitter.PositionVariance.Y;
			vector.Y += emitter.EmitterPosition.Y - origin.Y;

			// Applies the 2×2 part of transform (A B / C D) to the offset. Position stays relative
			// to EmitPosition, and RenderPosition is their sum.
			particle->Position.X = transform.A * vector.X + transform.B * vector.Y;
			particle->Position.Y = transform.C * vector.X + transform.D * vector.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			variance = 1.0f - random.NextFloat() * 2.0f;

			float dirx, diry;
			// Angle is in degrees; the unit direction goes through the same matrix as the position
			// offset, so rotation and scale of the layer affect velocity too.
			MathHelper.CosSin(
				MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance),
				out dirx, out diry
			);

			particle->Direction.X = transform.A * dirx + transform.B * diry;
			particle->Direction.Y = transform.C * dirx + transform.D * diry;

			variance = 1.0f - random.NextFloat() * 2.0f;

			float speed = emitter.Speed + emitter.SpeedVariance * variance;

			// Direction holds the velocity, a unit direction times speed, and StepParticle
			// integrates it in units per second.
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			variance = 1.0f - random.NextFloat() * 2.0f;
			// Initial colour and size come from keyframe 0 plus its variance; the KeyFrames array
			// must not be empty.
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

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
			in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds; 16 ms gives 0.016 s and a reciprocal of 62.5, which
			// later turns leftover emission time into a frame fraction.
			float deltaTimeInSeconds = frameTime * 0.001f;
			float deltaTimeInSecondsRec = 1f / deltaTimeInSeconds;
			layer.ElapsedTime += deltaTimeInSeconds;

			// Pins the byte buffer so the particle pointers stay valid for the whole update.
			fixed (byte *particlesData = layer.ParticlesData)
			{
				Particle5472264 *particles = (Particle5472264 *)particlesData;
				PhysicsEnvironmentContext *physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

				for (int particlesCount = 0; particlesCount < layer.ParticlesCount; particlesCount++)
				{
					// A particle still before its current keyframe's start time just moves; one
					// that reached it is handed to NextKeyFrame.
					if (ProcessLifeTime(&particles[particlesCount], layer.KeyFrames, deltaTimeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[particlesCount],
							deltaTimeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[particlesCount]))
						{
							// Swap-remove: the last live particle is copied into this slot and the
							// count shrinks; particlesCount-- below makes the loop revisit the
							// slot so the moved particle is still updated this frame.
							layer.ParticlesCount--;
							particles[particlesCount] = particles[layer.ParticlesCount];
						}
						else
						{
							// The slot is revisited after the keyframe change, and ProcessLifeTime
							// adds deltaTimeInSeconds again, so this subtraction keeps the frame
							// time from being counted twice.
							particles[particlesCount].ElapsedTime -= deltaTimeInSeconds;
						}

						particlesCount--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The configured limit is clamped to the buffer capacity, so writes at index
				// ParticlesCount stay inside ParticlesData.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnvironment.EmissionRate;

				if (emissionRate > 0)
				{
					for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

						float elapsedTimeFull = emitterContext.ElapsedTime += deltaTimeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTimeFull < 0)
						{
							continue;
						}

						// A Duration of -1 means the context emits with no time limit; otherwise
						// it stops once its clock passes Duration.
						if (emitterEnvironment.Duration != -1 && elapsedTimeFull > emitterEnvironment.Duration)
						{
							continue;
						}

						// The emit window is a fraction of the context's LifeTime, e.g. 0.2–0.8 of
						// 5 s allows emission from 1 s to 4 s; the default 0–1 skips the check.
						if (emitterEnvironment.StartEmitTimePercent != 0F ||
						    emitterEnvironment.EndEmitTimePercent != 1F)
						{
							float localTimeStartEmit =
								emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float localTimeEndEmit = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < localTimeStartEmit ||
							    emitterContext.ElapsedTime > localTimeEndEmit)
							{
								continue;
							}
						}

						// EmitCount carries unspent time between frames, and EmissionRate is the
						// interval per particle. For example, 0.004 carried over plus 0.016 with a
						// rate of 0.01 emits two particles, aged 0.010 and about 0.
						float timeCount = emitterContext.EmitCount + deltaTimeInSeconds;

						while (timeCount >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							timeCount -= emissionRate;

							// timeCount is now the time left in the frame after this particle's
							// spawn, so an earlier spawn gets a larger frame fraction and sits
							// nearer PrevPosition.
							InitParticle(random, layer, ref emitterContext, origin, transform,
								&particles[layer.ParticlesCount], timeCount * deltaTimeInSecondsRec);

							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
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

						// When the limit stops emission early, the backlog is cut below one
						// interval, e.g. 0.035 % 0.01 = 0.005, so many particles don't all appear
						// on a later frame.
						if (timeCount >= emissionRate)
						{
							timeCount %= emissionRate;
						}

						emitterContext.EmitCount = timeCount;
					}
				}
			}
		}

		/// <summary>
		/// Adds time to the particle clock and returns whether it is still before the current
		/// keyframe's start (StartTimePercent × LifeTime), which is when the next blend segment
		/// must be set up.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5472264 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Gravity is multiplied by the layer scale once per Update, and every particle stepped in
		/// the frame shares the result.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
			PhysicsEnvironmentContext *context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
		}

		/// <summary>
		/// Explicit per-second integration: colour, size and frame move by their deltas, velocity
		/// gains gravity first, and position then uses the updated velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext *context, Particle5472264 *particle, float timeInSeconds)
		{
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero;

			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Moves a particle to its next keyframe segment and sets the per-second deltas that carry
		/// each flagged property to the next keyframe's value exactly when that keyframe starts. It
		/// returns false when the particle should be removed.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
			Particle5472264 *particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// A particle with no lifetime, or one with fewer than two keyframes, has no
				// segment to loop into, so Loopback is ignored and the particle ends.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			// The flags come from the keyframe being left, while the target values come from the
			// one after it.
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags keyFlags = keyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			ref KeyFrame2 keyFrameNext = ref keyframes[particle->KeyFrameIndex];

			// Reciprocal of the time remaining until the next keyframe: LifeTime 2,
			// StartTimePercent 0.5 and elapsed 0.2 give 1/0.8 = 1.25, so a colour going 0 → 1 gets
			// a delta of 1.25 per second.
			float rec = 1f / (keyFrameNext.StartTimePercent * particle->LifeTime - particle->ElapsedTime);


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
				// Without the flag the channel holds still for this segment; no random value is
				// drawn, so the order of random draws depends on the flags.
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

			// randomize
			float variance_ = 1.0f - random.NextFloat() * 2.0f;

			// variance_ is drawn before the branch, so exactly one draw happens here either way.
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
				// Without the Frame flag the frame keeps running at a freshly rolled emitter speed
				// instead of aiming for the keyframe's frame.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance_;
			}

			return true;
		}
	}
}
