/*
 * Advances one particle layer by a frame and spawns new particles with ColorA, size, rotation, an
 * animation frame, and motion driven by each particle's own radial and tangential acceleration
 * instead of gravity. Update ages live particles with ProcessLifeTime, integrates them with
 * StepParticle, and lets NextKeyFrame retarget or end those that reached their keyframe. It then
 * emits from each emitter context through InitParticle into the slot past the live count.
 * NextKeyFrame writes per-second deltas and StepParticle applies them, so the two must agree on
 * which fields are interpolated.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater5636216 : LayerUpdater
	{
		public unsafe override int ParticleSize =>
			sizeof(Particle5636168);

		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
			in Vector2D origin, in Matrix2D transform, Particle5636168* particle, float delta)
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
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
			Vector2D.Multiply(in tmp, delta, out tmp);
			// Spawn point between the emitter's current and previous positions: delta 0.5 with
			// Position (4, 4) and PrevPosition (0, 0) gives (2, 2).
			Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out v);

			vsTmp.X = random.NextFloat();
			v.X += (vsTmp.X * 2 - 1.0f) * emitter.PositionVariance.X;
			v.X += emitter.EmitterPosition.X - origin.X;

			vsTmp.Y = random.NextFloat();
			v.Y += (vsTmp.Y * 2 - 1.0f) * emitter.PositionVariance.Y;
			v.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the transform is applied; Position is the offset from
			// EmitPosition that radial and tangential acceleration act on.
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
			sign = 1 - random.NextFloat() * 2;
			// Direction here is scaled by Speed ± SpeedVariance, so it is the launch velocity per
			// second rather than a bare unit vector.
			float speed = emitter.Speed + emitter.SpeedVariance * sign;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			//Radial Accel
			sign = 1 - random.NextFloat() * 2;
			// Radial and tangential accelerations are rolled once per particle and stay fixed for
			// its whole life.
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * sign;

			//Tangential Accel
			sign = 1 - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * sign;

			//colors
			sign = 1 - random.NextFloat() * 2;
			// ColorA, size, rotation and frame start from keyframe 0, each with its own variance
			// draw.
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * sign;

			//size
			sign = 1 - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * sign;

			//rotate
			sign = 1 - random.NextFloat() * 2;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * sign;

			//frame
			sign = 1 - random.NextFloat() * 2;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * sign;

			//frame speed
			sign = 1 - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * sign;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random,
			in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;
			float invFrameTime = 1.0f / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;

			fixed (byte* ps = layer.ParticlesData) {
				Particle5636168* particles = (Particle5636168*)ps;
				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

				//update all particles
				for(int i = 0; i < layer.ParticlesCount; i++) {
					// Particles before their target keyframe are stepped; the rest go through
					// NextKeyFrame and the same index is revisited.
					if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
					else {
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i)) {
							layer.ParticlesCount--;
							// Swap-with-last removal: order is lost, and the moved particle is
							// handled by the i-- below.
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The retry re-adds this frame's time, so it is removed here; a looped
							// particle therefore resumes at ElapsedTime 0.
							particles[i].ElapsedTime -= timeInSeconds;
						}

						i--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// ParticleLimit is clamped to Capacity; a negative value wraps to a large uint and
				// so is clamped too.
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

						// Duration -1 disables the end time; the optional window then limits
						// emission to a share of the context's own LifeTime.
						if (emitterEnvironment.Duration == -1.0f || emitTime <= emitterEnvironment.Duration) {
							if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f) {
								float emitterLifeTime = emitterContext.LifeTime;
								float emitterStartEmitTime = emitterEnvironment.StartEmitTimePercent * emitterLifeTime;
								float emitterEndEmitTime = emitterEnvironment.EndEmitTimePercent * emitterLifeTime;

								if (emitterContext.ElapsedTime < emitterStartEmitTime || emitterContext.ElapsedTime > emitterEndEmitTime)
									continue;
							}

							// EmitCount is a time accumulator: EmissionRate 0.5 with 0.3 carried
							// and a 0.4 s frame gives 0.7, so one particle is emitted and 0.2 is
							// carried to the next frame.
							float emitCount = emitterContext.EmitCount + timeInSeconds;

							while (emitCount >= particlesPerSecond && layer.ParticlesCount < emitterParticlesLimit) {
								emitCount -= particlesPerSecond;

								// The particle is 0.2 s old; 0.2 × invFrameTime 2.5 = 0.5 places
								// it halfway back toward PrevPosition.
								InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitCount * invFrameTime);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

								// A particle whose keyframe already ended within the leftover time
								// moves on to its next keyframe as a live particle does, and it is
								// not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
								// Each pass enters a further keyframe, with ProcessLifeTime adding
								// no time, until the particle is short of a keyframe start or
								// NextKeyFrame ends it.
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
									kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept) {
									StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitCount);
									layer.ParticlesCount++;
								}
							}

							// Hit only when the particle limit cut the loop short; the backlog
							// shrinks below one interval.
							if (emitCount >= particlesPerSecond)
								emitCount %= particlesPerSecond;

							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}

		protected unsafe bool ProcessLifeTime(Particle5636168* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			// Compares against StartTimePercent × LifeTime of the keyframe being approached, e.g.
			// 0.25 × 4 s = 1 s.
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Left empty: this updater's StepParticle reads no gravity from the context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
			PhysicsEnvironmentContext* context)
		{
		}

		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5636168* particle, float timeInSeconds)
		{
			//Step color
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			//Step Uniform Scale
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			// uniform scale affects to center
			particle->RenderSizeX = particle->SizeX;

			//Step Rotate
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			//Step FrameTime
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero;
			Vector2D radianDirection = default;

			// The acceleration directions come from the offset from EmitPosition, so a particle
			// exactly at its spawn point gets no acceleration this step.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f) {
				Vector2D.Normalize(in particle->Position, out radianDirection);

				// Perpendicular to the radial direction: offset (3, 4) normalizes to (0.6, 0.8),
				// giving tangent (0.8, -0.6); RadialAccel 10 then contributes (6, 8) to the
				// acceleration.
				Vector2D tmpV = new Vector2D(radianDirection.Y, -radianDirection.X);

				radianDirection.X *= particle->RadialAccel;
				radianDirection.Y *= particle->RadialAccel;

				tmpV.X *= particle->TangentialAccel;
				tmpV.Y *= particle->TangentialAccel;

				accel.X = radianDirection.X + tmpV.X;
				accel.Y = radianDirection.Y + tmpV.Y;
			}

			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5636168* particle)
		{
			// Past the last keyframe, only a looping particle with at least two keyframes and a
			// positive LifeTime continues, restarting at keyframe 0.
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
			// 1 over the time left to the new keyframe, so each delta lands on its target exactly
			// then.
			float timeScale = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			//Colors
			if ((prevKeyFrameUpdateFlags & ParticlesFlags.ColorA) != 0) {
				float sign = 1 - random.NextFloat() * 2;
				float endColorA = keyframe.Color.A;
				// ColorA 1 heading to 0 with no variance and 0.5 s left gives DeltaColorA -1 × 2 =
				// -2 per second.
				particle->DeltaColorA = (endColorA + keyframe.ColorVariance.A * sign - particle->ColorA) * timeScale;
			}
			else
				particle->DeltaColorA = 0;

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

			//Frame
			float s = 1 - random.NextFloat() * 2;
			// s is drawn whether or not the Frame flag is set, which keeps the random sequence the
			// same length. Without the flag, FrameSpeed is re-rolled from the emitter instead of
			// being aimed at the keyframe's frame.
			if ((prevKeyFrameUpdateFlags & ParticlesFlags.Frame) != 0 ) {
				particle->FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * s - particle->Frame) * timeScale;
			}
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * s;

			return true;
		}
	}
}
