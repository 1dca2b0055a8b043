/*
 * Runs the per-frame particle loop for one layer, storing particles as packed Particle5750792
 * structs that also carry an animation Frame and FrameSpeed. Update ages live particles through
 * ProcessLifeTime, StepParticle and NextKeyFrame, and removes those that run out of keyframes. It
 * then spawns new ones from each emitter context's stored time. InitParticle draws the starting
 * values from keyframe 0 and the emitter. NextKeyFrame computes linear per-second rates toward the
 * next keyframe, which StepParticle applies.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;
using static Evtero.Utils.MathHelper;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater5750840 : LayerUpdater
	{
		public override unsafe int ParticleSize   
		{
			get { return sizeof(Particle5750792); }
		}
		/// <summary>
		/// Sets lifetime, spawn point, velocity, and the starting color, size, rotation and frame,
		/// each jittered by its variance. Update calls NextKeyFrame right after to set the deltas.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, 
			ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750792* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			float rnd = 1.0f - random.NextFloat() * 2.0f;
			Vector2D tmp;
			Vector2D e;
			Vector2D p;

			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0.0f;
			{
				// Interpolates between the current and previous emitter position by delta, the
				// unspent share of the frame, which spreads a frame's spawns along the emitter's
				// path.
				Vector2D.Sub(emitterContext.PrevPosition, emitterContext.Position, out tmp);
				Vector2D.Mul(tmp, delta, out tmp);
				Vector2D.Add(emitterContext.Position, tmp, out (*particle).EmitPosition);
			}

			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out p);
			e.X = random.NextFloat();
			p.X += (e.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			p.X += emitter.EmitterPosition.X - origin.X;

			e.Y = random.NextFloat();
			p.Y += (e.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			p.Y += emitter.EmitterPosition.Y - origin.Y;

			// Position stays relative to EmitPosition; RenderPosition is their sum and
			// StepParticle recomputes it each step.
			ApplyPositionTransform(out (*particle).Position, p, transform);
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

			rnd = 1.0f - random.NextFloat() * 2.0f;
			CosSin(ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out float cos, out float sin);
			ApplyDirTransform(out (*particle).Direction, cos, sin, transform);

			rnd = 1.0f - random.NextFloat() * 2.0f;
			// A speed is drawn within ±SpeedVariance and scales the transformed direction into a
			// velocity.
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

			// The starting frame comes from keyframe 0 with variance, and the frame speed from the
			// emitter; NextKeyFrame may later replace FrameSpeed.
			rnd = 1.0f - random.NextFloat() * 2.0f;
			(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;
			rnd = 1.0f - random.NextFloat() * 2.0f;
			(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random,
			in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float lifeTimeInSeconds = frameTime * 0.001f;
			// The inverse turns leftover spawn time into the 0..1 interpolation fraction.
			float invertedLifeTimeInSeconds = 1.0f / lifeTimeInSeconds;

			layer.ElapsedTime += lifeTimeInSeconds;

			fixed (byte* dataptr = layer.ParticlesData)
			{
				Particle5750792* particles = (Particle5750792*)dataptr;
				PhysicsEnvironmentContext* physicsEnvContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvContext->ElapsedTime = layer.ElapsedTime;

				Particle5750792* particle;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvContext);

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					particle = particles + i;

					// If the particle is still before its target keyframe it is stepped; otherwise
					// it is advanced or removed and its slot is processed again.
					if (ProcessLifeTime(particle, layer.KeyFrames, lifeTimeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, physicsEnvContext, particle, lifeTimeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particle))
						{
							// Removal copies the last live particle into this slot and shrinks the
							// count.
							layer.ParticlesCount--;
							*particle = particles[layer.ParticlesCount];
						}
						else
						{
							// The time is subtracted here because the repeated ProcessLifeTime
							// call adds it back against the next keyframe.
							particle->ElapsedTime -= lifeTimeInSeconds;
						}

						i--;
					}
				}

				// Runs before spawning, since every InitParticle calls Emit with these parameters.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;

				uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particlesLimit > layer.Capacity)
					particlesLimit = layer.Capacity;

				ref EmitterEnvironment emitter = ref layer.EmitterEnvironment;

				float emitRate = emitter.EmissionRate;

				if (emitRate > 0.0f)
				{
					// Each context keeps its own elapsed time and leftover emit time in EmitCount,
					// both updated in place through the ref.
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						float elapsedTime = emitterContext.ElapsedTime += lifeTimeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0)
							continue;

						if (emitter.Duration != -1.0f && elapsedTime > emitter.Duration)
							continue;

						if (emitter.StartEmitTimePercent != 0.0f ||
							emitter.EndEmitTimePercent != 1.0f)
						{
							float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
							float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < startEmitTime ||
								emitterContext.ElapsedTime > endEmitTime)
								continue;
						}

						float emitDelta = emitterContext.EmitCount + lifeTimeInSeconds;

						// Each spawn consumes one EmissionRate of time. The loop also stops at the
						// particle cap, so spawning is limited both by time and by buffer space.
						while (emitDelta >= emitRate && layer.ParticlesCount < particlesLimit)
						{
							emitDelta -= emitRate;
							InitParticle(random, layer, ref emitterContext, origin, transform,
								particles + layer.ParticlesCount, emitDelta * invertedLifeTimeInSeconds);
							// Sets the new particle's deltas toward keyframe 1.
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							// The particle is aged by its leftover time. Only if it is still
							// before its target keyframe is it kept by raising ParticlesCount.
							if (ProcessLifeTime(particles + layer.ParticlesCount,
								layer.KeyFrames, emitDelta))
							{
								StepParticle(layer.PhysicsEnvironment,
									physicsEnvContext, particles + layer.ParticlesCount, emitDelta);
								layer.ParticlesCount++;
							}
						}

						if (emitDelta >= emitRate)
							emitDelta %= emitRate;

						// The leftover is kept for the next frame, so the spawn rate does not
						// depend on frame length.
						emitterContext.EmitCount = emitDelta;
					}
				}
			}
		}

		protected unsafe bool ProcessLifeTime(Particle5750792* particle,
			KeyFrame2[] keyFrames, float timeInSeconds)
		{
			// Time accumulates on the particle, and the test is against the target keyframe's
			// start; e.g. StartTimePercent 0.5 with LifeTime 3 passes until 1.5 s.
			particle->ElapsedTime += timeInSeconds;

			return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment,
			in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}
		/// <summary>
		/// Advances each animated value linearly by its rate, then the position by Direction, and
		/// refreshes RenderPosition.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext* context, Particle5750792* particle, float timeInSeconds)
		{
				particle->ColorR += particle->DeltaColorR * timeInSeconds;

				particle->ColorG += particle->DeltaColorG * timeInSeconds;

				particle->ColorB += particle->DeltaColorB * timeInSeconds;

				particle->ColorA += particle->DeltaColorA * timeInSeconds;

				particle->SizeX += particle->DeltaSizeX * timeInSeconds;
				particle->RenderSizeX = particle->SizeX;

				particle->Rotate += particle->DeltaRotate * timeInSeconds;

				// Frame moves at FrameSpeed units per second; e.g. FrameSpeed 12 over a 0.05 s
				// step adds 0.6.
				particle->Frame += timeInSeconds * particle->FrameSpeed;

			{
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
			KeyFrame2[] keyframes, Particle5750792* particle)
		{
			// Returns false at the last keyframe unless the emitter loops and it has a lifetime;
			// false makes the caller drop the particle.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			// Which channels animate is decided by the current keyframe's UpdateFlags, read before
			// the index moves to the next keyframe.
			ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags flags = frame.UpdateFlags;
			particle->KeyFrameIndex++;

			ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

			float rnd;
			// Dividing by the seconds remaining makes each value reach its jittered target exactly
			// when the next keyframe starts.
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

			// This random value is drawn whether or not the Frame flag is set, so the number of
			// draws per call does not depend on that flag.
			rnd = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				// With the flag set, FrameSpeed becomes the rate that brings Frame to the next
				// keyframe's jittered Frame at that keyframe's start.
				particle->FrameSpeed = (next.Frame + next.FrameVariance * rnd - particle->Frame) * timeDelta;
			}
			else
			{
				// Without the flag, a new frame speed is drawn from the emitter's FrameSpeed and
				// variance.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
			}

            return true;
		}
	}
}
