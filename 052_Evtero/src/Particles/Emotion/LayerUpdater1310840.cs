/*
 * Advances one particle layer by one frame: live particles, stored as raw records in the layer's
 * byte buffer, are aged and moved, and then each emitter context spawns new ones at a fixed time
 * spacing. Each record carries a lifetime, the index of the keyframe it is heading to, and
 * per-second rates for size and rotation. NextKeyFrame sets those rates so values reach the next
 * keyframe's targets on time, ProcessLifeTime reports when that time has passed, and StepParticle
 * applies the rates plus radial and tangential acceleration. InitParticle leaves the rates unset,
 * so NextKeyFrame must run on a new record before it is stepped.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1310840 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one record, which is also the stride at which Update reads ParticlesData
		/// once it is cast to a Particle1310792 pointer.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get { return sizeof(Particle1310792); }
		}

		/// <summary>
		/// Fills a fresh record from the emitter's base values plus random variance; delta is the
		/// leftover spawn time divided by the frame time, that is, a share of the frame.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1310792* particle, float delta)
		{
			Vector2D random2;
			ref Emitter emitter = ref layer.Emitter;
			// Each variance draw maps NextFloat r to 1 - 2r, so r = 0.25 gives 0.5, and LifeTime 2
			// with LifeTimeVariance 0.4 then yields 2.2. The order of draws fixes which random
			// value feeds which property, so reordering them changes results for a given seed.
			float random1 = (1.0F - (random.NextFloat() * 2.0F));

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random1;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			Vector2D temp = Vector2D.Zero;
			// EmitPosition = Position + (PrevPosition - Position)·delta. With a 16 ms frame and 8
			// ms leftover, delta is 0.5 and the particle starts halfway back along the context's
			// motion, which spreads spawns along a moving emitter's path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
			Vector2D.Multiply(in temp, delta, out temp); 
			Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

			random2.X = random.NextFloat();
			position.X += ((random2.X * 2.0F) - 1.0F) * emitter.PositionVariance.X;
			// The emitter offset is made relative to origin before the transform is applied.
			position.X += (emitter.EmitterPosition.X - origin.X);

			random2.Y = random.NextFloat();
			position.Y += ((random2.Y * 2.0F) - 1.0F) * emitter.PositionVariance.Y;
			position.Y += (emitter.EmitterPosition.Y - origin.Y);

			// Position holds only the offset from EmitPosition, mapped as A·x + B·y and C·x + D·y;
			// RenderPosition adds it back.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			// Angle is given in degrees; the unit direction goes through the same transform and is
			// then scaled by speed, so Direction holds a velocity in units per second.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random1), out float cos, out float sin);

			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			float speed = emitter.Speed + emitter.SpeedVariance * random1;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random1;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random1;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			// Only keyframe 0 seeds size and rotation, so KeyFrames needs at least one entry.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random1;

			random1 = (1.0F - (random.NextFloat() * 2.0F));
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * random1;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float delta = frameTime * 0.001F; // converting miliseconds to seconds
			float reciprocalDelta = 1.0F / delta;

			layer.ElapsedTime += delta;

			// fixed pins ParticlesData so the raw pointers stay valid for the whole update.
			fixed(byte* ptr = layer.ParticlesData)
			{
				Particle1310792* particles = (Particle1310792*)ptr;

				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				for(int i = 0; i < layer.ParticlesCount; i++)
				{
					// When the current keyframe is passed, the record is either removed by copying
					// the last record over it and dropping the count, or moved to its next
					// keyframe; either way i-- makes slot i be processed again.
					if(ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], delta);
					}
					else
					{
						if(NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]) == false)
						{
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The retry adds delta again, so it is taken off here; after a
							// Loopback reset ElapsedTime goes 0, then -delta, then back to 0.
							particles[i].ElapsedTime -= delta;
						}

						i--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The cap never exceeds Capacity, so writing particles[ParticlesCount] stays
				// inside the buffer.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if(particleLimit > layer.Capacity) particleLimit = layer.Capacity;

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate works as seconds between spawns: EmitCount collects elapsed seconds
				// and one particle is made per whole EmissionRate. Zero or less turns spawning
				// off.
				float emissionRate = emitterEnvironment.EmissionRate;

				if(emissionRate > 0.0F)
				{
					for(int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];

						float elapsedTime = emitterContext.ElapsedTime += delta;
						// A context that failed its probability roll never emits over time.
						if(elapsedTime < 0)
						{
							continue;
						}

						// A Duration of -1 lets the context emit with no time limit.
						if(emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
						{
							continue;
						}

						if(emitterEnvironment.StartEmitTimePercent != 0.0F || emitterEnvironment.EndEmitTimePercent != 1.0F)
						{
							// The window is a share of the context's own LifeTime: 0.2 and 0.8 of
							// 5 s allow emission only from 1 s to 4 s.
							float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if(emitterContext.ElapsedTime < startEmitTime ||
								emitterContext.ElapsedTime > endEmitTime)
							{
								continue;
							}
						}

						float emitCount = emitterContext.EmitCount + delta;

						// EmissionRate 0.005, stored EmitCount 0.002 and delta 0.016 give 0.018,
						// so three particles spawn with leftovers 0.013, 0.008 and 0.003, and
						// 0.003 is kept.
						while(emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							emitCount -= emissionRate;

							// The record is written at slot ParticlesCount but counted only if it
							// is kept, so a dropped one is overwritten by the next spawn.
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

						// When the particle limit stops the loop, the backlog is cut below one
						// EmissionRate so the emitter does not burst once room frees up.
						if(emitCount >= emissionRate) emitCount %= emissionRate;

						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}

		/// <summary>
		/// The target time is StartTimePercent of LifeTime, so 0.5 of 2 s means the particle stays
		/// on this keyframe until it is 1 s old.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1310792* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Rates move size and rotation first; acceleration then updates velocity before velocity
		/// updates position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1310792* particle, float timeInSeconds)
		{
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			Vector2D resultAccel = Vector2D.Zero;
			Vector2D radialAccel = default;

			// Radial acceleration runs along the offset and tangential acceleration at right
			// angles to it; offset (3, 4) gives radial (0.6, 0.8) and tangential (0.8, -0.6). A
			// zero offset has no direction, so no acceleration is added.
			if(particle->Position.X != 0.0F || particle->Position.Y != 0.0F)
			{
				Vector2D.Normalize(in particle->Position, out radialAccel);
				Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

				radialAccel.X *= particle->RadialAccel;
				radialAccel.Y *= particle->RadialAccel;

				tangentialAccel.X *= particle->TangentialAccel;
				tangentialAccel.Y *= particle->TangentialAccel;

				resultAccel.X = radialAccel.X + tangentialAccel.X;
				resultAccel.Y = radialAccel.Y + tangentialAccel.Y;
			}

			particle->Direction.X += resultAccel.X * timeInSeconds;
			particle->Direction.Y += resultAccel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Rates are chosen so each flagged value arrives at its target exactly when ElapsedTime
		/// reaches the destination keyframe's start.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1310792* particle)
		{
			// At the last keyframe the particle ends, unless Loopback sends it back to keyframe 0.
			// A particle with no lifetime ends even with Loopback.
			if(particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if(emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0) return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 sourceFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left, not the one entered, decide what animates.
			ParticlesFlags updateFlags = sourceFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			
			float delta, random1;
			
			ref KeyFrame2 destinationFrame = ref keyframes[particle->KeyFrameIndex];

			// delta is one over the seconds left, so size 10 to target 30 with 0.5 s left gives
			// DeltaSizeX of 20 times 2, which is 40 per second.
			delta = 1.0F / (destinationFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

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

			return true;
		}
	}
}
