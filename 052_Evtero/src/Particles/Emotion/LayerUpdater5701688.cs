/*
 * Runs a particle layer whose particles carry ColorB, ColorA, SizeX, Rotate and an animation Frame
 * as well as position and velocity. Each Update first ages live particles in the packed buffer,
 * advancing, looping or swap-removing them at keyframe boundaries, and then emits new ones from
 * each emitter context in proportion to elapsed time. NextKeyFrame sets per-second rates toward
 * the next keyframe and, for Frame, either a rate toward the next keyframe's Frame or a fresh
 * speed from the emitter. StepParticle applies those rates and moves the particle along its
 * velocity. InitParticle samples the starting values, and each new particle passes through
 * NextKeyFrame before its first step.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater5701688 : LayerUpdater
	{
		/// <summary>
		/// This is the stride for reading ParticlesData as Particle5701640 slots; live particles
		/// occupy slots 0 to ParticlesCount - 1.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle5701640);

		#region CS 方法

		/// <summary>
		/// delta, the fraction of the frame left after this particle's birth, sets how far
		/// EmitPosition is pulled from Position back toward PrevPosition; 1 would place it at
		/// PrevPosition.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5701640* particle, float delta)
		{
			ref var emitter = ref layer.Emitter;

			// Values are sampled as base + variance * r with r = 1 - 2 * NextFloat(); a NextFloat
			// of 0.5 gives r = 0 and the base value exactly.
			var r = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;

			var posdiff = new Vector2D();
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out posdiff);
			Vector2D.Multiply(in posdiff, delta, out posdiff);

			// EmitPosition is fixed, and the moving offset Position is added to it to give
			// RenderPosition.
			Vector2D.Add(in emitterContext.Position, in posdiff, out particle->EmitPosition);

			// Emitter Function.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var pos);

			// Position
			var r1 = random.NextFloat();
			pos.X += (r1 * 2f - 1f) * emitter.PositionVariance.X;
			// Measuring the offset from origin makes the matrix below act about origin.
			pos.X += emitter.EmitterPosition.X - origin.X;

			var r2 = random.NextFloat();
			pos.Y += (r2 * 2f - 1f) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the matrix is used; the world position comes from EmitPosition.
			particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
			particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Angle
			r = 1f - random.NextFloat() * 2f;
			// The angle is in degrees; the direction goes through the same matrix as the offset.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out var cosVal, out var sinVal);

			particle->Direction.X = transform.A * cosVal + transform.B * sinVal;
			particle->Direction.Y = transform.C * cosVal + transform.D * sinVal;

			// Speed
			r = 1f - random.NextFloat() * 2f;
			// Scaling the unit direction by speed gives the velocity. A speed of 50 with variance
			// 10 and r = 1 gives 60.
			var speed = emitter.Speed + emitter.SpeedVariance * r;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			// Color B
			r = 1f - random.NextFloat() * 2f;
			// Start values are taken from keyframe 0, so the layer needs at least one keyframe;
			// rates toward keyframe 1 come from NextKeyFrame afterwards.
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r;

			// Color A
			r = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;

			// Size X
			r = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;

			// Rotate
			r = 1f - random.NextFloat() * 2f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * r;

			// Frame
			r = 1f - random.NextFloat() * 2f;
			// Frame starts from keyframe 0 and then advances by FrameSpeed each step; NextKeyFrame
			// may later replace FrameSpeed.
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * r;

			// Frame Speed
			r = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
		}

		/// <summary>
		/// frameTime is in milliseconds, so 20 gives dt = 0.02 s. Existing particles are handled
		/// before new ones are emitted, so a newborn is stepped only by its leftover time.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			var dt = frameTime * 0.001f;
			var odt = 1f / dt;
			layer.ElapsedTime += dt;

			fixed (byte* pp = layer.ParticlesData)
			{
				var ptr = (Particle5701640*)pp;

				var physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				// When a particle reaches its keyframe time, it either moves to the next keyframe
				// or is removed by swapping in the last particle. Either way, i is decremented so
				// the same slot is processed again. This reruns ProcessLifeTime on it, after dt
				// is taken back, so dt is added once.
				for (var i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(&ptr[i], layer.KeyFrames, dt))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, &ptr[i], dt);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr[i]))
						{
							layer.ParticlesCount--;

							ptr[i] = ptr[layer.ParticlesCount];
						}
						else
						{
							ptr[i].ElapsedTime -= dt;
						}

						i--;
					}
				}

				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitters = layer.EmitterContexts;
				// The limit is the smaller of ParticleLimit and Capacity; through the uint cast, a
				// negative limit becomes large and so yields Capacity.
				var particlesCount = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (particlesCount > layer.Capacity)
				{
					particlesCount = layer.Capacity;
				}

				ref var emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is the spacing in seconds between emitted particles, and zero or
				// less disables emission.
				var emitFrequency = emitterEnvironment.EmissionRate;

				if (emitFrequency > 0)
				{
					for (var i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitters[i];
						var emitElapsedTime = emitterContext.ElapsedTime += dt;
						// A context that failed its probability roll never emits over time.
						if (emitElapsedTime < 0) continue;

						// A Duration of -1 never stops emission; otherwise emission ends after the
						// context's elapsed time passes Duration.
						if (emitterEnvironment.Duration == -1f || emitElapsedTime <= emitterEnvironment.Duration)
						{
							// The window is tested only when it is narrower than the defaults 0
							// and 1. A skipped context keeps its EmitCount, so no time is saved up
							// outside the window.
							if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
							{
								var rangeStart = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								var rangeEnd = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

								if (emitterContext.ElapsedTime < rangeStart || emitterContext.ElapsedTime > rangeEnd)
								{
									continue;
								}
							}

							// Example: stored 0.004 plus dt 0.02 gives 0.024. With an EmissionRate
							// of 0.01, two particles are emitted with leftovers 0.014 and 0.004,
							// and 0.004 is stored.
							var emitCount = emitterContext.EmitCount + dt;

							while (emitCount >= emitFrequency && layer.ParticlesCount < particlesCount)
							{
								emitCount -= emitFrequency;

								// The first of those gets 0.014 / 0.02 = 0.7 as delta, so it is
								// placed 70 percent of the way back toward PrevPosition, in line
								// with its age.
								InitParticle(random, layer, ref emitterContext, origin, transform, &ptr[layer.ParticlesCount], emitCount * odt);
								// This sets the rates from keyframe 0 toward keyframe 1, including
								// FrameSpeed, before the leftover aging below.
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]);

								// The particle is stepped by its leftover time. If that time passes
								// a keyframe, the particle moves on to its next keyframe as a live
								// particle does, and it is not counted only when NextKeyFrame ends
								// it.
								bool kept = ProcessLifeTime(&ptr[layer.ParticlesCount], layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]))
									kept = ProcessLifeTime(&ptr[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(layer.PhysicsEnvironment, physicsContext, &ptr[layer.ParticlesCount], emitCount);
									layer.ParticlesCount++;
								}
							}

							// Only true when the particle limit cut the loop short; keeping the
							// remainder stops unemitted periods from piling up.
							if (emitCount >= emitFrequency)
							{
								emitCount %= emitFrequency;
							}

							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// With a LifeTime of 1.5 and a current StartTimePercent of 0.4, this returns true until
		/// ElapsedTime reaches 0.6 s. The time is added even when false is returned, and Update
		/// subtracts it back before retrying.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5701640* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// no update now.
		}

		/// <summary>
		/// Each tracked value moves linearly by its rate; Frame uses FrameSpeed as its rate.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5701640* particle, float timeInSeconds)
		{
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			var resulting = Vector2D.Zero;

			particle->Direction.X += resulting.X * timeInSeconds;
			particle->Direction.Y += resulting.Y * timeInSeconds;
			// Direction gains nothing from the zero vector, so the offset moves in a straight line
			// at the emitted velocity.
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// It returns false, ending the particle, only on the last keyframe when looping is off,
		/// fewer than two keyframes exist, or LifeTime is not positive.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5701640* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					// No more loopback.
					return false;
				}

				// On loop, the cycle restarts at keyframe 0 with ElapsedTime 0 and is advanced to
				// keyframe 1 below.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			// Skip current keyframe.

			ref var currKeyframe = ref keyframes[particle->KeyFrameIndex];

			// The flags of the keyframe being left choose which values animate in the next
			// segment; unflagged colour, size and rotation rates become 0.
			var flags = currKeyframe.UpdateFlags;

			particle->KeyFrameIndex++;

			// Next keyframe.

			float r;

			ref var nextKeyframe = ref keyframes[particle->KeyFrameIndex];

			// invStep is one over the seconds left until the next keyframe starts. A LifeTime of 1
			// with StartTimePercent 0.5 and ElapsedTime 0.1 leaves 0.4 s, so ColorB going from 0
			// to 1 gets 2.5 per second.
			var invStep = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			// Color B
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				r = 1f - random.NextFloat() * 2f;
				var tV = nextKeyframe.Color.B;
				particle->DeltaColorB = ((tV + nextKeyframe.ColorVariance.B * r) - particle->ColorB) * invStep;
			}
			else
				particle->DeltaColorB = 0f;

			// Color A
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				r = 1f - random.NextFloat() * 2f;
				var tV = nextKeyframe.Color.A;
				particle->DeltaColorA = ((tV + nextKeyframe.ColorVariance.A * r) - particle->ColorA) * invStep;
			}
			else
				particle->DeltaColorA = 0f;

			// Size X
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				r = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = ((nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * r) - particle->SizeX) * invStep;
			}
			else
				particle->DeltaSizeX = 0f;

			// Rotate
			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				r = 1f - random.NextFloat() * 2f;
				particle->DeltaRotate = ((nextKeyframe.Rotate + nextKeyframe.RotateVariance * r) - particle->Rotate) * invStep;
			}
			else
				particle->DeltaRotate = 0f;

			// Frame Speed
			r = 1f - random.NextFloat() * 2f;
			// r is drawn whether or not the Frame flag is set. When the flag is set, FrameSpeed
			// becomes the rate that reaches the next keyframe's Frame, with variance, by its
			// start; Frame 2 to 10 over 0.5 s gives 16 per second. Otherwise FrameSpeed is sampled
			// again from the emitter.
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = ((nextKeyframe.Frame + nextKeyframe.FrameVariance * r) - particle->Frame) * invStep;
			}
			else
				particle->FrameSpeed = (emitter.FrameSpeed + emitter.FrameSpeedVariance * r);

			return true;
		}

		#endregion
	}
}
