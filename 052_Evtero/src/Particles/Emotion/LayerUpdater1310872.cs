/*
 * Advances one particle layer by a frame and spawns new particles, each with a size, a rotation
 * and gravity-driven motion. Update first ages every live particle. ProcessLifeTime checks it
 * against the start time of the keyframe it is heading for, StepParticle integrates it while that
 * time lies ahead, and NextKeyFrame retargets it or ends it. Update then runs each emitter
 * context, builds new particles with InitParticle in the slot just past the live count, and counts
 * one only if it survives its first aging. All particles are raw structs inside
 * layer.ParticlesData, which stays pinned for the whole update.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1310872 : LayerUpdater
	{
		#region Properties

		public unsafe override int ParticleSize =>
			sizeof(Particle1310728);

		#endregion

		#region Private methods

		/// <summary>
		/// Fills a fresh particle record. delta is how far back within this frame, as a fraction,
		/// the particle was born. The random draws below come from one generator in a fixed order,
		/// so reordering them changes which value feeds which property.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
			in Vector2D origin, in Matrix2D transform, Particle1310728* particle, float delta)
		{
			Vector2D vsTmp, v;
			ref Emitter emitter = ref layer.Emitter;

			//Particle LifeTime
			float sign = 1 - random.NextFloat() * 2;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * sign;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			// Position
			Vector2D tmp = Vector2D.Zero;
			// Moves the spawn point back along the emitter's path this frame: Position (10, 0),
			// PrevPosition (0, 0) and delta 0.8 give EmitPosition (10, 0) + (-10, 0) × 0.8 = (2,
			// 0).
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
			Vector2D.Multiply(in tmp, delta, out tmp);
			Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out v);

			vsTmp.X = random.NextFloat();
			v.X += (vsTmp.X * 2 - 1.0f) * emitter.PositionVariance.X;
			v.X += emitter.EmitterPosition.X - origin.X;

			vsTmp.Y = random.NextFloat();
			v.Y += (vsTmp.Y * 2 - 1.0f) * emitter.PositionVariance.Y;
			v.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the transform is applied, so Position is an offset from
			// EmitPosition and the render position is their sum.
			particle->Position.X = transform.A * v.X + transform.B * v.Y;
			particle->Position.Y = transform.C * v.X + transform.D * v.Y;

			// Render position
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Direction
			sign = 1 - random.NextFloat() * 2;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * sign), out float cosAngle, out float sinAngle);
			particle->Direction.X = transform.A * cosAngle + transform.B * sinAngle;
			particle->Direction.Y = transform.C * cosAngle + transform.D * sinAngle;

			//size
			sign = 1 - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * sign;

			//rotate
			sign = 1 - random.NextFloat() * 2;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * sign;
		}

		#endregion

		#region LayerUpdater members

		public unsafe override void Update(Layer layer, XorshiftRandom random,
			in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;
			float invFrameTime = 1.0f / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;

			fixed (byte* ps = layer.ParticlesData) {
				Particle1310728* particles = (Particle1310728*)ps;
				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

				//update all particles
				for (int i = 0; i < layer.ParticlesCount; i++) {
					// A particle still short of its target keyframe's start time is just
					// integrated; otherwise it is retargeted or removed and the same index is
					// checked again.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
					else {
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i)) {
							// Removal copies the last live particle into this slot, so order is
							// not kept; the i-- below gives that moved particle its own update
							// this frame.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// ProcessLifeTime already added this frame's time and the retry adds
							// it again, so it is taken off here. After a loopback, ElapsedTime
							// goes 0, then -0.016, then 0, which drops the overshoot.
							particles[i].ElapsedTime -= timeInSeconds;
						}

						i--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// A negative ParticleLimit wraps to a large uint and is then clamped to Capacity,
				// so emission never raises the live count above Capacity.
				uint emitterParticlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

				if (emitterParticlesLimit > layer.Capacity)
					emitterParticlesLimit = layer.Capacity;

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float particlesPerSecond = emitterEnvironment.EmissionRate;

				if (particlesPerSecond > 0) {
					for (int e = 0; e < layer.EmittersCount; e++) {
						ref EmitterContext emitterContext = ref emitterContexts[e];

						float emitTime = emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (emitTime < 0) continue;

						if (emitterEnvironment.Duration == -1.0f || emitTime <= emitterEnvironment.Duration) {
							if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f) {
								float emitterLifeTime = emitterContext.LifeTime;
								float emitterStartEmitTime = emitterEnvironment.StartEmitTimePercent * emitterLifeTime;
								float emitterEndEmitTime = emitterEnvironment.EndEmitTimePercent * emitterLifeTime;

								if (emitterContext.ElapsedTime < emitterStartEmitTime || emitterContext.ElapsedTime > emitterEndEmitTime)
									continue;
							}

							// EmitCount holds seconds, and one particle is made each time it
							// reaches EmissionRate, so the rate acts as the interval. For example,
							// 0.09 carried over plus a 0.05 s frame against a rate of 0.1 emits
							// one particle and leaves 0.04, which becomes delta 0.04 × 20 = 0.8.
							float emitCount = emitterContext.EmitCount + timeInSeconds;

							while (emitCount >= particlesPerSecond && layer.ParticlesCount < emitterParticlesLimit) {
								emitCount -= particlesPerSecond;

								InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * invFrameTime);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept) {
									StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitCount);
									layer.ParticlesCount++;
								}
							}

							// Reached only when the limit stopped emission. The backlog is cut
							// below one interval, so 0.35 against 0.1 becomes about 0.05, and the
							// owed particles are not made later.
							if (emitCount >= particlesPerSecond)
								emitCount %= particlesPerSecond;

							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Adds the time and reports whether the particle is still before its target keyframe,
		/// whose start is StartTimePercent × LifeTime, e.g. 0.5 × 2 s = 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle1310728* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
			PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
		}

		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1310728* particle, float timeInSeconds)
		{
			//Step Uniform Scale
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			// uniform scale affects to center
			particle->RenderSizeX = particle->SizeX;

			//Step Rotate
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			Vector2D accel = Vector2D.Zero;
			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			// Velocity is updated before position, so the move uses the new velocity: with unit
			// scale, gravity (0, 10) for 0.1 s from rest gives velocity (0, 1) and a move of (0,
			// 0.1).
			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Render position
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1310728* particle)
		{
			// At the last keyframe the particle ends unless Loopback is set, there are at least
			// two keyframes and LifeTime is positive; a loop restarts at keyframe 0 with
			// ElapsedTime 0.
			if (particle->KeyFrameIndex >= keyframes.Length - 1) {
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
					return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
			ParticlesFlags prevKeyFrameUpdateFlags = prevKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;

			ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
			// Inverse of the time left until the new keyframe starts, so each delta reaches its
			// target exactly then: SizeX 1, a target of 3 with no variance and 0.8 s left give
			// DeltaSizeX 2 × 1.25 = 2.5 per second.
			float timeScale = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			//Size
			if ((prevKeyFrameUpdateFlags & ParticlesFlags.SizeX) != 0) {
				float sign = 1 - random.NextFloat() * 2;
				particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * sign - particle->SizeX) * timeScale;
			}
			else
				particle->DeltaSizeX = 0;

			//Rotation
			if ((prevKeyFrameUpdateFlags & ParticlesFlags.Rotate) != 0) {
				float sign = 1 - random.NextFloat() * 2;
				particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * sign - particle->Rotate) * timeScale;
			}
			else
				particle->DeltaRotate = 0f;

			return true;
		}

		#endregion
	}
}
