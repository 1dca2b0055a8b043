/*
 * Simulates one particle layer whose particles do not move once placed: each keeps its emit point
 * and transformed offset. Meanwhile alpha, width and an animation Frame value change over the
 * particle's life. Update ages the live particles, steps their properties, moves them between
 * keyframes or removes them, and then spawns new particles from each emitter context's time
 * accumulator. FrameSpeed has two roles. It is either a speed rolled from the emitter or, when the
 * keyframe being left has the Frame flag, the rate that carries Frame to the next keyframe's
 * value.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater5373952 : LayerUpdater
	{
		public override unsafe int ParticleSize => sizeof(Particle5373952);

		/// <summary>
		/// Sets lifetime, emit point and offset, alpha, width, Frame and FrameSpeed. No velocity is
		/// set, since StepParticle never moves the particle.
		/// </summary>
		protected unsafe void InitParticle(
			XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5373952* particle, float delta
		)
		{
			Vector2D p0, position;
			ref var emitter = ref layer.Emitter;

			float n1 = 1f - random.NextFloat() * 2;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * n1;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			var velocity = Vector2D.Zero;
			// The emit point is placed between the emitter's current and previous positions by
			// delta, the early fraction of the frame.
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

			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			n1 = 1f - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * n1;

			n1 = 1f - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * n1;

			n1 = 1f - random.NextFloat() * 2;
			// Frame starts at keyframe 0's Frame ± its variance, and FrameSpeed at the emitter's
			// speed ± its variance.
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * n1;

			n1 = 1f - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * n1;
		}

		public override unsafe void Update(
			Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime
		)
		{
			// frameTime is in milliseconds, so 20 becomes 0.02 s and inverseStepTime becomes 50.
			float timeInSeconds = frameTime * 0.001f;
			float inverseStepTime = 1 / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;

			fixed (byte* data = layer.ParticlesData)
			{
				var particle = (Particle5373952*)data;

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
							// Undoes this frame's time so the re-run of the same index does not
							// age the particle twice.
							particle[index].ElapsedTime -= timeInSeconds;
						}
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
							// Returning through continue leaves EmitCount unchanged, so time
							// outside the window is never turned into particles.
							if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
							{
								var tStart = emitterEnv.StartEmitTimePercent * emitterCtx.LifeTime;
								var tEnd = emitterEnv.EndEmitTimePercent * emitterCtx.LifeTime;
								if (emitterCtx.ElapsedTime < tStart || emitterCtx.ElapsedTime > tEnd)
									continue;
							}

							// With a rate of 0.01, EmitCount 0.004 and 0.02 s, emitStep is 0.024.
							// That makes two particles, aged 0.014 and 0.004, and 0.004 is
							// carried.
							var emitStep = emitterCtx.EmitCount + timeInSeconds;
							while (emitStep >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								emitStep -= emissionRate;

								InitParticle(random, layer, ref emitterCtx, in origin, in transform, particle + layer.ParticlesCount, emitStep * inverseStepTime);

								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);

								// Ages the new particle by its leftover time and, if that crosses
								// keyframes, advances it. The particle is counted only if it is
								// still alive.
								bool kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, emitStep);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount))
									kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(in layer.PhysicsEnvironment, physics, particle + layer.ParticlesCount, emitStep);
									layer.ParticlesCount++;
								}
							}

							if (emitStep >= emissionRate)
								emitStep %= emissionRate;

							emitterCtx.EmitCount = emitStep;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false once ElapsedTime reaches StartTimePercent × LifeTime of the keyframe the
		/// particle is heading toward.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5373952* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
		}

		/// <summary>
		/// Alpha and width follow their rates, and Frame advances by FrameSpeed per second.
		/// Position and EmitPosition are left unchanged.
		/// </summary>
		protected unsafe void StepParticle(
			in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5373952* particle, float timeInSeconds
		)
		{
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5373952* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Looping resets KeyFrameIndex and ElapsedTime only; alpha, width and Frame carry
				// over into the new pass.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			var keyframe = keyframes[particle->KeyFrameIndex];
			var flag = keyframe.UpdateFlags;

			particle->KeyFrameIndex++;

			float delta, n1, i0;
			var nextKeyframe = keyframes[particle->KeyFrameIndex];
			// One over the seconds left before the target keyframe's start.
			delta = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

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

			// This draw happens on every successful call, whichever branch below uses it.
			n1 = 1f - random.NextFloat() * 2;

			// With the flag set, FrameSpeed becomes a rate: Frame 2 heading to 10 with 0.5 s left
			// gives 16 per second. Without it, a fresh emitter speed is rolled.
			if ((flag & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * n1 - particle->Frame) * delta;
			}
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * n1;

			return true;
		}
	}
}
