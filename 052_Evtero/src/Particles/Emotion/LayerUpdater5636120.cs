/*
 * Simulates a particle layer whose records also carry an animation frame and frame speed,
 * alongside alpha, size and rotation. Each Update call ages live records against their keyframes,
 * advances them by velocity and per-second rates, removes those whose keyframes are used up, and
 * then lets every emitter context spawn new records spaced EmissionRate seconds apart.
 * NextKeyFrame computes the rates for each keyframe segment from the segment's start flags,
 * ProcessLifeTime detects the end of a segment, and StepParticle applies rates and velocity. A
 * spawned record is first initialised, then moved to keyframe 1, then aged by its leftover time.
 */
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater5636120 : LayerUpdater
	{
		/// <summary>
		/// Size of a Particle5636104, the stride for indexing ParticlesData.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get { return sizeof(Particle5636104); }
		}

		/// <summary>
		/// Seeds every property of a new record; delta, the leftover time as a share of the frame,
		/// sets how far back along the context's last movement it appears.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5636104* particle, float delta)
		{
			Vector2D random2;
			ref Emitter emitter = ref layer.Emitter;
			// Variances are applied as base + variance·(1 - 2·NextFloat), so the value lands on
			// either side of the base.
			float random1 = (1.0F - (random.NextFloat() * 2.0F));

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random1;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			Vector2D temp = Vector2D.Zero;
			// Interpolating between PrevPosition and Position spaces several spawns in one frame
			// along the emitter's path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
			Vector2D.Multiply(in temp, delta, out temp); 
			Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

			random2.X = random.NextFloat();
			position.X += ((random2.X * 2.0F) - 1.0F) * emitter.PositionVariance.X;
			position.X += (emitter.EmitterPosition.X - origin.X);

			random2.Y = random.NextFloat();
			position.Y += ((random2.Y * 2.0F) - 1.0F) * emitter.PositionVariance.Y;
			position.Y += (emitter.EmitterPosition.Y - origin.Y);

			// Position is the transformed offset from EmitPosition; StepParticle integrates this
			// offset, never EmitPosition.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			// The angle is converted from degrees; Direction is its transformed unit vector and
			// has no speed factor here.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random1), out float cos, out float sin);

			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random1;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random1;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * random1;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			// Frame and FrameSpeed start from keyframe 0 and the emitter, and NextKeyFrame may
			// replace FrameSpeed straight away.
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random1;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			// This is the last of eight draws per spawn here, which fixes the random sequence for
			// each particle.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random1;
		}

		/// <summary>
		/// Converts frameTime from milliseconds to seconds, steps existing particles, then emits.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float delta = frameTime * 0.001F; // converting miliseconds to seconds
			float reciprocalDelta = 1.0F / delta;

			layer.ElapsedTime += delta;

			// The pointer into ParticlesData is valid only inside this block.
			fixed(byte* ptr = layer.ParticlesData)
			{
				Particle5636104* particles = (Particle5636104*)ptr;

				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				// ParticlesCount is re-read on each pass, so removals shorten the loop.
				for(int i = 0; i < layer.ParticlesCount; i++)
				{
					if(ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], delta);
					}
					else
					{
						if(NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]) == false)
						{
							// The last live record fills slot i and the loop visits it next.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// ElapsedTime is set back by delta so that the retry's ProcessLifeTime
							// restores it.
							particles[i].ElapsedTime -= delta;
						}

						i--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The spawn cap is the smaller of ParticleLimit and Capacity.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if(particleLimit > layer.Capacity) particleLimit = layer.Capacity;

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnvironment.EmissionRate;

				if(emissionRate > 0.0F)
				{
					// Every context shares one emission rate and one particle cap.
					for(int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];

						float elapsedTime = emitterContext.ElapsedTime += delta;
						// A context that failed its probability roll never emits over time.
						if(elapsedTime < 0)
						{
							continue;
						}

						// A Duration of -1 is the no-limit case.
						if(emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
						{
							continue;
						}

						if(emitterEnvironment.StartEmitTimePercent != 0.0F || emitterEnvironment.EndEmitTimePercent != 1.0F)
						{
							float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if(emitterContext.ElapsedTime < startEmitTime ||
								emitterContext.ElapsedTime > endEmitTime)
							{
								continue;
							}
						}

						// emitCount is in seconds, not in particles.
						float emitCount = emitterContext.EmitCount + delta;

						// Spawning stops at the cap even if time is still owed.
						while(emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							emitCount -= emissionRate;

							InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * reciprocalDelta);

							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if(kept == true)
							{
								StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);

								layer.ParticlesCount++;
							}
						}

						// The modulo drops whole intervals owed while at the cap and keeps only
						// the fraction.
						if(emitCount >= emissionRate) emitCount %= emissionRate;

						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}

		/// <summary>
		/// Adds the time, then compares it with the current keyframe's start time in seconds.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5636104* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Applies the per-second rates and the velocity for timeInSeconds.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5636104* particle, float timeInSeconds)
		{
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			// Frame grows by FrameSpeed per second and is not rounded here.
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D resultAccel = Vector2D.Zero;

			particle->Direction.X += resultAccel.X * timeInSeconds;
			particle->Direction.Y += resultAccel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Returns false to remove the particle; otherwise it advances to the next keyframe and
		/// sets the rates.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5636104* particle)
		{
			// Reaching the last keyframe ends the particle unless Loopback restarts it at keyframe
			// 0 with zero age. A particle with no lifetime ends even with Loopback.
			if(particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if(emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0) return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 sourceFrame = ref keyframes[particle->KeyFrameIndex];
			// These flags belong to the keyframe being left.
			ParticlesFlags updateFlags = sourceFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			
			float delta, random1;
			
			ref KeyFrame2 destinationFrame = ref keyframes[particle->KeyFrameIndex];

			// The reciprocal of the seconds left until the destination keyframe starts.
			delta = 1.0F / (destinationFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			// Alpha rate: (target alpha with variance - current alpha) × delta.
			if((updateFlags & ParticlesFlags.ColorA) != ParticlesFlags.None)
			{
				random1 = (1.0F - (random.NextFloat() * 2.0F));
				float tempColorA = destinationFrame.Color.A;
				particle->DeltaColorA = (tempColorA + destinationFrame.ColorVariance.A * random1 - particle->ColorA) * delta;
			}
			else
			{
				particle->DeltaColorA = 0.0F;
			}

			if((updateFlags & ParticlesFlags.SizeX) != ParticlesFlags.None)
			{
				random1 = (1.0F - (random.NextFloat() * 2.0F));
				particle->DeltaSizeX = (destinationFrame.Size.X + destinationFrame.SizeVariance.X * random1 - particle->SizeX) * delta;
			}
			else
			{
				particle->DeltaSizeX = 0.0F;
			}

			if((updateFlags & ParticlesFlags.Rotate) != ParticlesFlags.None)
			{
				random1 = (1.0F - (random.NextFloat() * 2.0F));
				particle->DeltaRotate = (destinationFrame.Rotate + destinationFrame.RotateVariance * random1 - particle->Rotate) * delta;
			}
			else
			{
				particle->DeltaRotate = 0.0F;
			}

			// One value is drawn whether or not Frame is flagged, so the random sequence is the
			// same in both cases.
			random1 = (1.0F - (random.NextFloat() * 2.0F));
			if((updateFlags & ParticlesFlags.Frame) != ParticlesFlags.None)
			{
				// With the flag, FrameSpeed aims Frame at the target: frame 2 to 8 over 0.5 s
				// gives 12 per second; without it, FrameSpeed is rolled again from the emitter.
				particle->FrameSpeed = (destinationFrame.Frame + destinationFrame.FrameVariance * random1 - particle->Frame) * delta;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random1;
			}

			return true;
		}
	}
}
