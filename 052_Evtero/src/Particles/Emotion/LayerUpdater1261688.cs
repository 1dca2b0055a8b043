/*
 * Simulates one particle layer whose particles have a lifetime, an offset and velocity relative to
 * an emit point, colour channels R, B and A, and a width, with those properties moving between
 * keyframes. Update first ages every live particle and then, for each, steps its motion, moves it
 * to its next keyframe or removes it. It then lets each emitter context spawn new particles from a
 * time accumulator. A new particle goes through InitParticle, NextKeyFrame and ProcessLifeTime,
 * then StepParticle if it survives. InitParticle sets the start values, and NextKeyFrame sets the
 * per-second rates that StepParticle applies.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1261688 : LayerUpdater
	{
		public override unsafe int ParticleSize => sizeof(Particle1261640);

		/// <summary>
		/// Writes a particle's start state into its slot from random draws, but not its Delta
		/// rates. delta is the fraction of the frame by which the particle was emitted early.
		/// </summary>
		protected unsafe void InitParticle(
			XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1261640* particle, float delta
		)
		{
			Vector2D p0, position;
			ref var emitter = ref layer.Emitter;

			// Each n1 is 1 minus twice a random draw, so a draw of 0.75 gives −0.5. A lifetime of
			// 2 with variance 0.5 then becomes 1.75.
			float n1 = 1f - random.NextFloat() * 2;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * n1;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			var velocity = Vector2D.Zero;
			// EmitPosition = Position + (PrevPosition − Position) × delta. For a 0.016 s frame
			// with 0.004 s left over, delta is 0.25, so the particle starts a quarter of the way
			// back toward the emitter's previous position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out velocity);
			Vector2D.Multiply(in velocity, delta, out velocity);
			Vector2D.Add(in emitterContext.Position, in velocity, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);

			p0.X = random.NextFloat();
			position.X += (p0.X * 2 - 1) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;

			p0.Y = random.NextFloat();
			position.Y += (p0.Y * 2 - 1) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2×2 part of transform is applied: x' = A·x + B·y, y' = C·x + D·y. Position
			// stays relative to EmitPosition, and RenderPosition is their sum.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			n1 = 1f - random.NextFloat() * 2;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * n1),
				out var vx, out var vy);
			particle->Direction.X = transform.A * vx + transform.B * vy;
			particle->Direction.Y = transform.C * vx + transform.D * vy;

			n1 = 1f - random.NextFloat() * 2;
			var speed = emitter.Speed + emitter.SpeedVariance * n1;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			n1 = 1f - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * n1;

			n1 = 1f - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * n1;

			n1 = 1f - random.NextFloat() * 2;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * n1;

			n1 = 1f - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * n1;

			n1 = 1f - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * n1;

			n1 = 1f - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * n1;
		}

		public override unsafe void Update(
			Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime
		)
		{
			float timeInSeconds = frameTime * 0.001f;
			float inverseStepTime = 1 / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;

			fixed (byte* data = layer.ParticlesData)
			{
				var particle = (Particle1261640*)data;

				// Particles Step
				var physics = stackalloc PhysicsEnvironmentContext[1];
				physics->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physics);

				for (int index = 0; index < layer.ParticlesCount; index++)
				{
					if (ProcessLifeTime(particle + index, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, physics, particle + index, timeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + index))
						{
							layer.ParticlesCount--;
							particle[index] = particle[layer.ParticlesCount];
						}
						else
						{
							// The same index is processed again. Taking this frame's time off
							// first stops ProcessLifeTime from adding it twice. After a loop-back
							// reset to 0, ElapsedTime is briefly negative and then returns to 0.
							particle[index].ElapsedTime -= timeInSeconds;
						}
						// Revisits the slot. It now holds either the record just moved in from the
						// end, which has not yet been aged this frame, or the same particle aimed
						// at its new keyframe.
						index--;
					}
				}

				// Create New Particles
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;

				ref var emitterEnv = ref layer.EmitterEnvironment;
				var emissionRate = emitterEnv.EmissionRate;
				if (emissionRate > 0)
				{
					for (int eIndex = 0; eIndex < layer.EmittersCount; eIndex++)
					{
						ref var emitterCtx = ref emitterContexts[eIndex];

						var elapsedTime = emitterCtx.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						if (emitterEnv.Duration == -1 || elapsedTime <= emitterEnv.Duration)
						{
							if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
							{
								var tStart = emitterEnv.StartEmitTimePercent * emitterCtx.LifeTime;
								var tEnd = emitterEnv.EndEmitTimePercent * emitterCtx.LifeTime;
								if (emitterCtx.ElapsedTime < tStart || emitterCtx.ElapsedTime > tEnd)
									continue;
							}

							// EmissionRate is the time between particles. With rate 0.005, a
							// carried EmitCount of 0.002 and a 0.016 s frame, emitStep is 0.018.
							// That yields three particles with leftovers 0.013, 0.008 and 0.003,
							// and 0.003 is carried forward.
							var emitStep = emitterCtx.EmitCount + timeInSeconds;
							while (emitStep >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								emitStep -= emissionRate;

								// The leftover is how early in the frame the particle was born.
								// The first particle above gets delta 0.013 × 62.5 = 0.8125.
								InitParticle(random, layer, ref emitterCtx, in origin, in transform, particle + layer.ParticlesCount, emitStep * inverseStepTime);

								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);

								// The new particle is aged by its leftover time. If that time
								// passes a keyframe, the particle moves on to its next keyframe as
								// a live particle does, and it is not counted only when
								// NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, emitStep);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount))
									kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(in layer.PhysicsEnvironment, physics, particle + layer.ParticlesCount, emitStep);
									layer.ParticlesCount++;
								}
							}

							// Reached only when the particle limit stopped the loop. Whole
							// intervals are dropped, so 0.018 becomes 0.003 instead of a backlog.
							if (emitStep >= emissionRate)
								emitStep %= emissionRate;

							emitterCtx.EmitCount = emitStep;
						}
					}
				}
			}
		}

		/// <summary>
		/// Compares against the start of the target keyframe, StartTimePercent × LifeTime. With
		/// LifeTime 2 and a target at 0.5, a particle at 0.99 s plus 0.016 s reaches 1.006 and
		/// returns false.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1261640* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		protected unsafe void StepParticle(
			in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1261640* particle, float timeInSeconds
		)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			Vector2D accel = Vector2D.Zero;
			Vector2D radial = default;

			// A zero offset has no direction, so it gets no acceleration. For Position (3, 4), the
			// radial unit is (0.6, 0.8) and the tangential unit is (0.8, −0.6).
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(in particle->Position, out radial);
				Vector2D tangential = new Vector2D(radial.Y, -radial.X);
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;

				accel.X = (radial.X + tangential.X);
				accel.Y = (radial.Y + tangential.Y);
			}

			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1261640* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Looping needs Loopback, at least two keyframes and a positive LifeTime. The
				// colour and width are kept, so the next segment blends from their current values
				// toward keyframe 1.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			var keyframe = keyframes[particle->KeyFrameIndex];
			// The flags come from the keyframe being left, not the target. A property with no flag
			// gets a zero rate and holds its value.
			var flag = keyframe.UpdateFlags;

			particle->KeyFrameIndex++;

			float delta, n1, i0;
			var nextKeyframe = keyframes[particle->KeyFrameIndex];
			// delta is 1 over the time left to the target. With LifeTime 2, a target at 0.5 and
			// ElapsedTime 0, that is 1 s, so ColorR going from 0.2 to 1.0 gets a rate of 0.8 per
			// second.
			delta = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((flag & ParticlesFlags.ColorR) != 0)
			{
				n1 = 1f - random.NextFloat() * 2;
				i0 = nextKeyframe.Color.R;
				particle->DeltaColorR = (i0 + nextKeyframe.ColorVariance.R * n1 - particle->ColorR) * delta;
			}
			else
				particle->DeltaColorR = 0f;

			if ((flag & ParticlesFlags.ColorB) != 0)
			{
				n1 = 1f - random.NextFloat() * 2;
				i0 = nextKeyframe.Color.B;
				particle->DeltaColorB = (i0 + nextKeyframe.ColorVariance.B * n1 - particle->ColorB) * delta;
			}
			else
				particle->DeltaColorB = 0f;

			if ((flag & ParticlesFlags.ColorA) != 0)
			{
				n1 = 1f - random.NextFloat() * 2;
				i0 = nextKeyframe.Color.A;
				particle->DeltaColorA = (i0 + nextKeyframe.ColorVariance.A * n1 - particle->ColorA) * delta;
			}
			else
				particle->DeltaColorA = 0f;

			if ((flag & ParticlesFlags.SizeX) != 0)
			{
				n1 = 1f - random.NextFloat() * 2;
				particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * n1 - particle->SizeX) * delta;
			}
			else
				particle->DeltaSizeX = 0f;

			return true;
		}
	}
}
