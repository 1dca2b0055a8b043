/*
 * Runs one frame of a particle layer whose particles change their RGB color, SizeX and Rotate
 * between keyframes. Live particles are aged first, advancing to their next keyframe or leaving
 * the buffer, and only then do the emitter contexts spawn new ones into free slots up to the
 * particle limit. InitParticle seeds a newborn from keyframe 0 and the emitter, NextKeyFrame sets
 * per-second deltas toward the next keyframe, and StepParticle applies them. Per-frame aging and
 * per-spawn leftover time go through the same ProcessLifeTime and NextKeyFrame steps, so newborns
 * and live particles follow one keyframe rule.
 */
#pragma warning disable 0660, 0661
using System.Runtime.CompilerServices;
using Evtero.Utils;
namespace Evtero.Particles.Emotion
{
	using Evtero.Components;
	public class LayerUpdater1425408 : LayerUpdater
	{
		public  override unsafe int ParticleSize
		{
			get
			{
				return sizeof(Particle1425408);
			}
		}
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1425408 *particle, float delta)
		{
			Vector2D Temp0, Temp1;
			ref Emitter emitter = ref layer.Emitter;
			// 1 - 2t turns a draw t into a signed factor: t = 0.25 gives 0.5, so a LifeTime of 2
			// with variance 1 becomes 2.5 seconds.
			float Temp2 = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * Temp2;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			Vector2D Temp3 = new Vector2D();
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Temp3);
			Vector2D.Multiply(in Temp3, delta, out Temp3);
			Vector2D.Add(in emitterContext.Position, in Temp3, out particle->EmitPosition);
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Temp1);
			Temp0.X = random.NextFloat();
			Temp1.X += (Temp0.X * 2f - 1f) * emitter.PositionVariance.X;
			Temp1.X += emitter.EmitterPosition.X - origin.X;
			Temp0.Y = random.NextFloat();
			Temp1.Y += (Temp0.Y * 2f - 1f) * emitter.PositionVariance.Y;
			Temp1.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * Temp1.X + transform.B * Temp1.Y;
			particle->Position.Y = transform.C * Temp1.X + transform.D * Temp1.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * Temp2;
			Temp2 = 1f - random.NextFloat() * 2f;
	
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * Temp2;
			
			Temp2 = 1f - random.NextFloat() * 2f;
			// Rotate starts at keyframe 0's value plus a signed variance; it is drawn after size,
			// so the draw order here fixes which random value each property gets.
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * Temp2;
		}
		public override unsafe void Update(
			Layer layer,
			XorshiftRandom random,
			in Vector2D origin,
			in Matrix2D transform,
			in Vector2D scale,
			float frameTime)
		{
			float timeInSeconds = frameTime * .001f;
			float invTimeInSeconds = 1f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			fixed (byte* PFirstByte = layer.ParticlesData)
			{
			 Particle1425408 *particles = (Particle1425408 *)PFirstByte;
				PhysicsEnvironmentContext* Context = stackalloc PhysicsEnvironmentContext[1];
				// ElapsedTime is the layer's total seconds; the context lives on the stack for
				// this call only.
				Context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, Context);
				// update particles
				for (int n = 0; n < layer.ParticlesCount; n++)
				{
					if (ProcessLifeTime(particles + n, layer.KeyFrames, timeInSeconds))
						StepParticle(layer.PhysicsEnvironment, Context, particles + n, timeInSeconds);
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + n))
						{
							layer.ParticlesCount--;
							particles[n] = particles[layer.ParticlesCount];
						}
						else
						{
							particles[n].ElapsedTime -= timeInSeconds;
						}
							n--;
					}
				}
				// prepare emitter
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				// The limit is capped at Capacity, so the spawn loop never writes past the buffer.
				uint emitterParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (emitterParticleLimit > layer.Capacity)
					emitterParticleLimit = layer.Capacity;
				ref EmitterEnvironment emitterEnv = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnv.EmissionRate;
				if (emissionRate > 0f)
				{
					// emit new particles
					for (int n = 0; n < layer.EmittersCount; n++)
					{
						 ref EmitterContext emitterContext = ref emitterContexts[n];
						 float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
						 // A context that failed its probability roll never emits over time.
						 if (elapsedTime < 0) continue;
						// With a Duration of -1, the context emits with no time cap; otherwise
						// emission stops once its elapsed time passes Duration.
						if (emitterEnv.Duration == -1f || elapsedTime <= emitterEnv.Duration)
						{
							// check emit time percent
							if (emitterEnv.StartEmitTimePercent != 0f || emitterEnv.EndEmitTimePercent != 1f)
							{
								float start = emitterEnv.StartEmitTimePercent * emitterContext.LifeTime;
								float end = emitterEnv.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
									continue;
							}
							var emitCount = emitterContext.EmitCount + timeInSeconds;
							while (emitCount >= emissionRate && layer.ParticlesCount < emitterParticleLimit)
							{
								emitCount -= emissionRate;
								InitParticle(random, layer, ref emitterContext, origin, transform,
									particles + layer.ParticlesCount, emitCount * invTimeInSeconds);
								// Sets deltas toward keyframe 1 before the newborn is aged.
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								// A particle that is not kept leaves ParticlesCount unchanged, so
								// its slot is overwritten by the next spawn.
								if (kept)
								{
									// Steps by the leftover seconds, so color, size and rotation
									// match the particle's age at the end of the frame.
									StepParticle(layer.PhysicsEnvironment, Context, particles + layer.ParticlesCount, emitCount);
									layer.ParticlesCount++;
								}
							}
							// True only when the particle limit ended the loop; the backlog is cut
							// below one interval, so 0.35 with a rate of 0.1 keeps about 0.05
							// rather than bursting once slots free up.
							if (emitCount >= emissionRate)
								emitCount %= emissionRate;
							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}
		/// <summary>
		/// Adds the time and reports whether the particle is still before its current keyframe:
		/// with LifeTime 2 and StartTimePercent 0.5, it returns true until ElapsedTime reaches 1
		/// second.
		/// </summary>
		unsafe protected bool ProcessLifeTime(Particle1425408* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}
		unsafe protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}
		unsafe protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1425408* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			// Rotate changes linearly like color and size; it plays no part in the render
			// position, which is still the emit point plus the offset.
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}
		/// <summary>
		/// Moves the particle to the next keyframe and returns false only when it is on the last
		/// one and loopback is off, there are fewer than two keyframes, or LifeTime is not
		/// positive; a loopback restarts at keyframe 0 and advances to 1.
		/// </summary>
		unsafe protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1425408* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// check if we can loop back
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
					return false;
				else
				{
					// restart lifecycle
					particle->KeyFrameIndex = 0;
					particle->ElapsedTime = 0f;
				}
			}
			ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
			
			var flags = prevKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			float invDelta, rand, color;
			
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			invDelta = 1f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime); // convert lifetime to seconds
			
			// update color.R
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				color = keyFrame.Color.R;
				particle->DeltaColorR = (color + keyFrame.ColorVariance.R * rand - particle->ColorR) * invDelta;
			}
			else
				particle->DeltaColorR = 0f;

			// update color.G
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				color = keyFrame.Color.G;
				particle->DeltaColorG = (color + keyFrame.ColorVariance.G * rand - particle->ColorG) * invDelta;
			}
			else
				particle->DeltaColorG = 0f;

			// update color.B
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				color = keyFrame.Color.B;
				particle->DeltaColorB = (color + keyFrame.ColorVariance.B * rand - particle->ColorB) * invDelta;
			}
			else
				particle->DeltaColorB = 0f;
				
			// update size
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * rand - particle->SizeX) * invDelta;
			}
			else
				particle->DeltaSizeX = 0f;

			// update rotate
			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				rand = 1f - random.NextFloat() * 2f;
				// The target is the keyframe's Rotate plus a signed variance, reached at the
				// keyframe's start: Rotate 0 heading for 90 over 2 seconds gives a delta of 45 per
				// second.
				particle->DeltaRotate = (keyFrame.Rotate + keyFrame.RotateVariance * rand - particle->Rotate) * invDelta;
			}
			else
				particle->DeltaRotate = 0f;
			return true;
		}
	}
}
