/*
 * Advances one layer of particles per frame, with each particle stored as a packed Particle1556488
 * inside the layer's byte buffer. Update first ages every live particle. ProcessLifeTime checks
 * the boundary of the particle's target keyframe, StepParticle moves the values along, and
 * NextKeyFrame sets new per-second deltas or reports that the particle should be removed. Each
 * emitter context then turns its stored time into new particles through InitParticle. Each new
 * particle is aged by the part of the frame left after it spawns.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1556536 : LayerUpdater
	{
		public override unsafe int ParticleSize   
		{
			get { return sizeof(Particle1556488); }
		}
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, 
			ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1556488* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			// With NextFloat in [0,1) this gives a factor in (-1,1], so each value spreads by up
			// to ±its variance; e.g. LifeTime 2 with variance 0.5 yields 1.5 to 2.5.
			float rnd = 1.0f - random.NextFloat() * 2.0f;
			Vector2D tmp;
			Vector2D e;
			Vector2D p;

			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0.0f;
			{
				// delta is the share of the frame left after this spawn. Delta 0 gives Position
				// and delta 1 gives PrevPosition, so particles spawned earlier in the frame sit
				// nearer the emitter's old spot.
				Vector2D.Sub(emitterContext.PrevPosition, emitterContext.Position, out tmp);
				Vector2D.Mul(tmp, delta, out tmp);
				Vector2D.Add(emitterContext.Position, tmp, out (*particle).EmitPosition);
			}

			// Local offset is the emitter function's shape sample, plus uniform jitter within
			// ±PositionVariance, shifted by the emitter position relative to origin.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out p);
			e.X = random.NextFloat();
			p.X += (e.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			p.X += emitter.EmitterPosition.X - origin.X;

			e.Y = random.NextFloat();
			p.Y += (e.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			p.Y += emitter.EmitterPosition.Y - origin.Y;

			ApplyPositionTransform(out (*particle).Position, p, transform);
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			// Angle and AngleVariance are in degrees; the direction is transformed before the
			// sampled speed scales it into a velocity.
			CosSin(ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out float cos, out float sin);
			ApplyDirTransform(out (*particle).Direction, cos, sin, transform);

			rnd = 1.0f - random.NextFloat() * 2.0f;
			float farg = emitter.Speed + emitter.SpeedVariance * rnd;
			(*particle).Direction.X *= farg;
			(*particle).Direction.Y *= farg;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorR = layer.KeyFrames[0].Color.R;
			(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorG = layer.KeyFrames[0].Color.G;
			(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorB = layer.KeyFrames[0].Color.B;
			(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			(*particle).ColorA = layer.KeyFrames[0].Color.A;
			(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			(*particle).SizeX = layer.KeyFrames[0].Size.X;
			(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			(*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rnd;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random,
			in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime times 0.001 is the step in seconds; its inverse turns leftover emit time
			// into the 0..1 fraction InitParticle interpolates with.
			float lifeTimeInSeconds = frameTime * 0.001f;
			float invertedLifeTimeInSeconds = 1.0f / lifeTimeInSeconds;

			layer.ElapsedTime += lifeTimeInSeconds;

			fixed (byte* dataptr = layer.ParticlesData)
			{
				Particle1556488* particles = (Particle1556488*)dataptr;
				PhysicsEnvironmentContext* physicsEnvContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvContext->ElapsedTime = layer.ElapsedTime;

				Particle1556488* particle;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvContext);

				// The i-- below repeats the same slot after a keyframe change or a removal. This
				// lets a particle cross several keyframes in one frame, and a particle swapped
				// into the slot is not skipped.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					particle = particles + i;

					if (ProcessLifeTime(particle, layer.KeyFrames, lifeTimeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, physicsEnvContext, particle, lifeTimeInSeconds);
					}
					else
					{
						// On false the particle is removed by copying the last live particle over
						// it, so particle order is not kept.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle))
						{
							layer.ParticlesCount--;
							*particle = particles[layer.ParticlesCount];
						}
						else
						{
							// This frame's time is taken back off because the repeated
							// ProcessLifeTime call adds it again, this time against the new
							// keyframe's boundary.
							particle->ElapsedTime -= lifeTimeInSeconds;
						}

						i--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;

				// The cap is the smaller of the configured limit and Capacity, which keeps writes
				// at particles + ParticlesCount inside the buffer.
				uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particlesLimit > layer.Capacity)
					particlesLimit = layer.Capacity;

				ref EmitterEnvironment emitter = ref layer.EmitterEnvironment;

				float emitRate = emitter.EmissionRate;

				if (emitRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						float elapsedTime = emitterContext.ElapsedTime += lifeTimeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0)
							continue;

						if (emitter.Duration != -1.0f && elapsedTime > emitter.Duration)
							continue;

						// The emission window is given as fractions of the context's LifeTime, and
						// the default 0..1 skips the check. E.g. 0.2..0.5 with LifeTime 4 emits
						// only between 0.8 s and 2 s.
						if (emitter.StartEmitTimePercent != 0.0f ||
							emitter.EndEmitTimePercent != 1.0f)
						{
							float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
							float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < startEmitTime ||
								emitterContext.ElapsedTime > endEmitTime)
								continue;
						}

						// Time not yet spent on particles; EmissionRate is seconds per particle.
						// E.g. EmitCount 0.004 plus step 0.016 gives 0.020 with rate 0.005, which
						// spawns four particles with leftovers 0.015, 0.010, 0.005 and 0.
						float emitDelta = emitterContext.EmitCount + lifeTimeInSeconds;

						while (emitDelta >= emitRate && layer.ParticlesCount < particlesLimit)
						{
							emitDelta -= emitRate;
							// The new particle is written into the first free slot. ParticlesCount
							// grows only if the particle survives its first step; otherwise the
							// next spawn overwrites that slot.
							InitParticle(random, layer, ref emitterContext, origin, transform,
								particles + layer.ParticlesCount, emitDelta * invertedLifeTimeInSeconds);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							if (ProcessLifeTime(particles + layer.ParticlesCount,
								layer.KeyFrames, emitDelta))
							{
								StepParticle(layer.PhysicsEnvironment,
									physicsEnvContext, particles + layer.ParticlesCount, emitDelta);
								layer.ParticlesCount++;
							}
						}

						// Reached only when the particle cap ended the loop; whole intervals are
						// dropped and the remainder kept, e.g. 0.023 with rate 0.005 becomes
						// 0.003.
						if (emitDelta >= emitRate)
							emitDelta %= emitRate;

						emitterContext.EmitCount = emitDelta;
					}
				}
			}
		}

		/// <summary>
		/// True while the particle is still before its target keyframe's start, which is
		/// StartTimePercent times LifeTime. False means NextKeyFrame must run.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1556488* particle,
			KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment,
			in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext* context, Particle1556488* particle, float timeInSeconds)
		{
				particle->ColorR += particle->DeltaColorR * timeInSeconds;

				particle->ColorG += particle->DeltaColorG * timeInSeconds;

				particle->ColorB += particle->DeltaColorB * timeInSeconds;

				particle->ColorA += particle->DeltaColorA * timeInSeconds;

				particle->SizeX += particle->DeltaSizeX * timeInSeconds;
				particle->RenderSizeX = particle->SizeX;

				particle->Rotate += particle->DeltaRotate * timeInSeconds;

			{
				// Gravity is a zero vector, so Direction stays constant and particles travel in
				// straight lines.
				Vector2D gravity = Vector2D.Zero;

				particle->Direction.X += gravity.X * timeInSeconds;
				particle->Direction.Y += gravity.Y * timeInSeconds;
			}
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}


		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter,
			KeyFrame2[] keyframes, Particle1556488* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags flags = frame.UpdateFlags;
			particle->KeyFrameIndex++;

			ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

			float rnd;
			// Reciprocal of the seconds left until the next keyframe starts. E.g. alpha going from
			// 1 to a target of 0, with StartTimePercent 0.5, LifeTime 2 and elapsed 0, gives 1/1,
			// so DeltaColorA is -1 per second.
			float timeDelta = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float alpha, red, green, blue, sx;

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;
				red = next.Color.R;
				particle->DeltaColorR = (red + next.ColorVariance.R * rnd - particle->ColorR) * timeDelta;
			}
			else
				particle->DeltaColorR = 0.0f;

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;
				green = next.Color.G;
				particle->DeltaColorG = (green + next.ColorVariance.G * rnd - particle->ColorG) * timeDelta;
			}
			else
				particle->DeltaColorG = 0.0f;

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;
				blue = next.Color.B;
				particle->DeltaColorB = (blue + next.ColorVariance.B * rnd - particle->ColorB) * timeDelta;
			}
			else
				particle->DeltaColorB = 0.0f;

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;
				alpha = next.Color.A;
				particle->DeltaColorA = (alpha + next.ColorVariance.A * rnd - particle->ColorA) * timeDelta;
			}
			else
				particle->DeltaColorA = 0.0f;

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;
				sx = next.Size.X;
				particle->DeltaSizeX = (sx + next.SizeVariance.X * rnd - particle->SizeX) * timeDelta;
			}
			else
				particle->DeltaSizeX = 0.0f;

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				rnd = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (next.Rotate + next.RotateVariance * rnd - particle->Rotate) * timeDelta;
			}
			else
				particle->DeltaRotate = 0.0f;

            return true;
		}
	}
}
