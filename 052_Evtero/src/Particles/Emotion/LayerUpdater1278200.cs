/*
 * Advances one particle layer by a frame: it ages the live particles, moves each one to its next
 * keyframe or removes it, and integrates motion and color, then spawns new particles from every
 * emitter context into the same buffer. Update drives the work. InitParticle sets a new particle's
 * start state, and NextKeyFrame sets per-second rates toward the following keyframe.
 * ProcessLifeTime tells whether the current span is still running, and StepParticle applies those
 * rates together with gravity, radial and tangential acceleration. Particles are Particle1278024
 * structs packed in layer.ParticlesData, and the first layer.ParticlesCount of them are live.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1278200 : LayerUpdater
    {
		public override int ParticleSize
		{
			// Update reads layer.ParticlesData as an array of Particle1278024, so this is the byte
			// stride of one slot.
			get { return sizeof(Particle1278024); }
		}

		protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1278024* particle, float delta)
		{
			Vector2D tmpPosition;

			ref Emitter emitter = ref layer.Emitter;

			// Each 1 - 2 * NextFloat draw is a signed factor on the matching variance. The draws
			// come from the shared generator in a fixed order, so reordering them changes what
			// every later particle gets.
			float rnd = 1.0f - random.NextFloat() * 2.0f;
			
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

            Vector2D vector = default(Vector2D);
			// EmitPosition = Position + (PrevPosition - Position) * delta, where delta is leftover
			// time over frame time. With delta 0.6875 the particle starts about two thirds of the
			// way back to last frame's emitter position, so particles emitted earlier in the frame
			// trail behind.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vector);
			Vector2D.Multiply(in vector, delta, out vector);
			Vector2D.Add(in emitterContext.Position, in vector, out particle->EmitPosition);
			
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out tmpPosition);

			rnd = random.NextFloat();
			tmpPosition.X += ((rnd * 2.0f) - 1.0f) * emitter.PositionVariance.X;
			tmpPosition.X += emitter.EmitterPosition.X - origin.X;

			rnd = random.NextFloat();
			tmpPosition.Y += ((rnd * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
			tmpPosition.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the transform is applied, so Position stays an offset from
			// EmitPosition and RenderPosition is their sum.
			particle->Position.X = transform.A * tmpPosition.X + transform.B * tmpPosition.Y;
			particle->Position.Y = transform.C * tmpPosition.X + transform.D * tmpPosition.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			rnd = 1.0f - random.NextFloat() * 2.0f;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out var y, out var x);

			particle->Direction.X = transform.A * y + transform.B * x;
			particle->Direction.Y = transform.C * y + transform.D * x;
			
			rnd = 1.0f - random.NextFloat() * 2.0f;
			float temp = (emitter.Speed + emitter.SpeedVariance * rnd);
			particle->Direction.X *= temp;
			particle->Direction.Y *= temp;


			rnd = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;
			
			rnd = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
		}

		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
			// frameTime is in milliseconds, while particle times, rates and EmissionRate are in
			// seconds.
			float frameTimeInSeconds = frameTime * 0.001f;
			float invFrameTimeInSeconds = 1.0f / frameTimeInSeconds;

			layer.ElapsedTime += frameTimeInSeconds;

            fixed (byte* p = layer.ParticlesData)
            {
                Particle1278024* particles = (Particle1278024*)p;

                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					if (!ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeInSeconds))
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							// Removal moves the last live particle into slot i, so order is not
							// kept; the i-- below then processes that moved particle.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The revisit through i-- adds the frame time again in
							// ProcessLifeTime, and subtracting it here means the particle is aged
							// once but tested against its new keyframe. After a loopback reset to
							// 0 it goes to -frameTime and back to 0.
							particles[i].ElapsedTime -= frameTimeInSeconds;
						}
						i--;
					}
					else
					{
						StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], frameTimeInSeconds);
					}
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				var emitterContexts = layer.EmitterContexts;
				// A negative ParticleLimit wraps to a large uint in this cast and is then clamped
				// to Capacity.
				uint emitCount = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (emitCount > layer.Capacity)
					emitCount = layer.Capacity;
				
				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				var emissionRate = environment.EmissionRate;
				
				// EmissionRate is compared with accumulated seconds, so it is the interval between
				// emissions; zero or less means no emission this frame.
				if (emissionRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						float elapsedTimeInSeconds = (emitterContext.ElapsedTime += frameTimeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (elapsedTimeInSeconds < 0) continue;
						
						// A Duration of -1 lets the context emit without a time limit.
						if (environment.Duration != -1f)
						{
							if (elapsedTimeInSeconds > environment.Duration)
								continue;
						}
						
						if ((environment.StartEmitTimePercent != 0) || (environment.EndEmitTimePercent != 1))
						{
							float start = environment.StartEmitTimePercent * emitterContext.LifeTime;
							float end = environment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
							{
								continue;
							}
						}
						
						// EmitCount carries leftover seconds between frames. With a 0.016 s frame,
						// rate 0.005 and carry 0, emissions happen at leftover 0.011, 0.006 and
						// 0.001, and 0.001 carries over. Contexts skipped above keep their carry
						// unchanged.
						float t = emitterContext.EmitCount + frameTimeInSeconds;
                        while (t >= emissionRate && layer.ParticlesCount < emitCount)
						{
							t -= emissionRate;
							Particle1278024* particle = &particles[layer.ParticlesCount];
							InitParticle(random, layer, ref emitterContext, in origin, in transform, particle, t * invFrameTimeInSeconds);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particle, layer.KeyFrames, t);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle))
								kept = ProcessLifeTime(particle, layer.KeyFrames, 0);
							// A dropped particle leaves ParticlesCount unchanged, so the next
							// emission reuses its slot.
							if (kept)
							{
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particle, t);
								layer.ParticlesCount++;
							}
						}

						// This is true only when the buffer filled. The modulo drops whole missed
						// intervals instead of emitting them later in a burst, so 0.023 with rate
						// 0.005 becomes 0.003.
						if (t >= emissionRate)
							t %= emissionRate;
						emitterContext.EmitCount = t;
					}
                }
            }
        }

		/// <summary>
		/// KeyFrameIndex names the keyframe being approached, so LifeTime 2 with StartTimePercent
		/// 0.5 makes this false from 1 s on.
		/// </summary>
		protected bool ProcessLifeTime(Particle1278024* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}

		protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
		}

		protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1278024* particle, float timeInSeconds)
		{
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			particle->RenderSizeX = particle->SizeX;

			Vector2D gravity = Vector2D.Zero;
			Vector2D radial = default(Vector2D);
			// At the exact emit point Position has no direction to normalize, so only gravity
			// applies. Otherwise tangential is radial turned by a right angle.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(in particle->Position, out radial);
				Vector2D tangential = new Vector2D(radial.Y, -radial.X);
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				gravity.X = radial.X + tangential.X;
				gravity.Y = radial.Y + tangential.Y;
			}

			gravity.X += context->Gravity.X;
			gravity.Y += context->Gravity.Y;

			particle->Direction.X += gravity.X * timeInSeconds;
			particle->Direction.Y += gravity.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Returns false only at the last keyframe, and only when Loopback is off, there are fewer
		/// than two keyframes or LifeTime is not positive.
		/// </summary>
		protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1278024* particle)
        {
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
			var flags = keyframe.UpdateFlags;
			particle->KeyFrameIndex++;

			ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
			// This is the inverse of the seconds left until the next keyframe starts, so each
			// delta brings its channel to the target exactly then. For ColorA going from 1 toward
			// 0, with a start at 1 s and elapsed 0.2, DeltaColorA is -1.25 per second.
			float timeDelta = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			float rnd;
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;

				var color = next.Color.G;
				particle->DeltaColorG = (color + next.ColorVariance.G * rnd - particle->ColorG) * timeDelta;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;

				var color = next.Color.B;
				particle->DeltaColorB = (color + next.ColorVariance.B * rnd - particle->ColorB) * timeDelta;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;

				var color = next.Color.A;
				particle->DeltaColorA = (color + next.ColorVariance.A * rnd - particle->ColorA) * timeDelta;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;

				particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * rnd - particle->SizeX) * timeDelta;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

            return true;
        }
    }
}
