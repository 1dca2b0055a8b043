/*
 * Simulates one particle layer whose particles carry an emit point, an offset and velocity, colour
 * channels R and G, a width and a Rotate value, each blended between keyframes. Each Update first
 * writes the per-frame gravity into a context shared by all particles. It then ages and moves the
 * live particles and spawns new ones from each emitter context's time accumulator. Gravity is the
 * only acceleration applied to motion. Particle records sit packed in the layer's byte buffer and
 * are addressed as Particle1359880 through a pinned pointer.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1360056 : LayerUpdater
	{
		public override unsafe int ParticleSize => sizeof(Particle1359880);

		/// <summary>
		/// Seeds lifetime, emit point, transformed offset, velocity, R, G, width and Rotate from
		/// the layer's first keyframe plus variance. The rates are left for NextKeyFrame to write.
		/// </summary>
		protected unsafe void InitParticle(
			XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1359880* particle, float delta
		)
		{
			Vector2D p0, position;
			ref var emitter = ref layer.Emitter;

			float n1 = 1f - random.NextFloat() * 2;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * n1;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			var velocity = Vector2D.Zero;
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
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * n1),
				out var vx, out var vy);
			particle->Direction.X = transform.A * vx + transform.B * vy;
			particle->Direction.Y = transform.C * vx + transform.D * vy;

			n1 = 1f - random.NextFloat() * 2;
			var speed = emitter.Speed + emitter.SpeedVariance * n1;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			n1 = 1f - random.NextFloat() * 2;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * n1;

			n1 = 1f - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * n1;

			n1 = 1f - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * n1;

			n1 = 1f - random.NextFloat() * 2;
			// Rotate starts at keyframe 0's value ± its variance. It only changes later through
			// DeltaRotate.
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * n1;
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
				var particle = (Particle1359880*)data;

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
							// Count first, copy second: the last live record fills this slot, so
							// the live records stay packed at the front.
							layer.ParticlesCount--;
							particle[index] = particle[layer.ParticlesCount];
						}
						else
						{
							particle[index].ElapsedTime -= timeInSeconds;
						}
						index--;
					}
				}

				// Create New Particles
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				// Clamped to Capacity, so a new record is never written at or beyond slot
				// Capacity.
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

						// The context is taken by ref, so its ElapsedTime and EmitCount persist
						// across frames.
						var elapsedTime = emitterCtx.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// A Duration of −1 means no time limit. Past any other Duration, emission
						// stops and EmitCount is left untouched.
						if (emitterEnv.Duration == -1 || elapsedTime <= emitterEnv.Duration)
						{
							if (emitterEnv.StartEmitTimePercent != 0 || emitterEnv.EndEmitTimePercent != 1)
							{
								var tStart = emitterEnv.StartEmitTimePercent * emitterCtx.LifeTime;
								var tEnd = emitterEnv.EndEmitTimePercent * emitterCtx.LifeTime;
								// The window is a fraction of the context's LifeTime. For LifeTime
								// 4 and a window of 0.25..0.5, particles come only between 1 s and
								// 2 s, and skipped time adds nothing to EmitCount.
								if (emitterCtx.ElapsedTime < tStart || emitterCtx.ElapsedTime > tEnd)
									continue;
							}

							var emitStep = emitterCtx.EmitCount + timeInSeconds;
							while (emitStep >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								emitStep -= emissionRate;

								InitParticle(random, layer, ref emitterCtx, in origin, in transform, particle + layer.ParticlesCount, emitStep * inverseStepTime);

								// This call must follow InitParticle. It is what writes the Delta
								// rates, and a reused slot still holds a removed particle's bytes.
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount);

								// If the leftover time already passes the first target, the
								// particle advances keyframes. Each recheck adds 0 because that
								// time was counted once. A particle whose keyframes end is
								// dropped, and its slot is overwritten next.
								bool kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, emitStep);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle + layer.ParticlesCount))
									kept = ProcessLifeTime(particle + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(in layer.PhysicsEnvironment, physics, particle + layer.ParticlesCount, emitStep);
									layer.ParticlesCount++;
								}
							}

							// Only a full layer leaves emitStep at or above the rate; the
							// remainder keeps the phase for the next frame.
							if (emitStep >= emissionRate)
								emitStep %= emissionRate;

							emitterCtx.EmitCount = emitStep;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the time and reports whether the particle is still before its target keyframe's
		/// start time.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1359880* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Computed once per frame from scale and gravity through Vector2D.Multiply. Every
		/// StepParticle call reads this same context value.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			var scaleValue = scale;
			var gravity = environment.Gravity;
			Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
		}

		/// <summary>
		/// Velocity takes gravity first and then moves Position, so a step of 0.5 s with gravity
		/// (0, −10) from rest moves the particle by (0, −2.5).
		/// </summary>
		protected unsafe void StepParticle(
			in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1359880* particle, float timeInSeconds
		)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			particle->Rotate += particle->DeltaRotate * timeInSeconds;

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

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1359880* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Without Loopback, a particle on its last keyframe returns false and is removed
				// by the caller.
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
			// One over the time left to the target, so each rate lands its property on the drawn
			// value exactly at that keyframe.
			delta = 1f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((flag & ParticlesFlags.ColorR) != 0)
			{
				n1 = 1f - random.NextFloat() * 2;
				i0 = nextKeyframe.Color.R;
				particle->DeltaColorR = (i0 + nextKeyframe.ColorVariance.R * n1 - particle->ColorR) * delta;
			}
			else
				particle->DeltaColorR = 0f;

			if ((flag & ParticlesFlags.ColorG) != 0)
			{
				n1 = 1f - random.NextFloat() * 2;
				i0 = nextKeyframe.Color.G;
				particle->DeltaColorG = (i0 + nextKeyframe.ColorVariance.G * n1 - particle->ColorG) * delta;
			}
			else
				particle->DeltaColorG = 0f;

			if ((flag & ParticlesFlags.SizeX) != 0)
			{
				n1 = 1f - random.NextFloat() * 2;
				particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * n1 - particle->SizeX) * delta;
			}
			else
				particle->DeltaSizeX = 0f;

			// DeltaRotate follows the same rule as colour and width: zero unless the keyframe
			// being left sets Rotate.
			if ((flag & ParticlesFlags.Rotate) != 0)
			{
				n1 = 1f - random.NextFloat() * 2;
				particle->DeltaRotate = (nextKeyframe.Rotate + nextKeyframe.RotateVariance * n1 - particle->Rotate) * delta;
			}
			else
				particle->DeltaRotate = 0f;

			return true;
		}
	}
}
