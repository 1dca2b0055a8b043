/*
 * Advances one particle layer by a frame and spawns new particles that carry an animation frame
 * and a frame speed besides size, rotation and gravity motion. Update ages live particles through
 * ProcessLifeTime, StepParticle and NextKeyFrame. It then emits from each emitter context via
 * InitParticle into the slot past the live count, keeping a new particle only if it survives its
 * first aging. FrameSpeed is the frame animation rate, and when a keyframe's flags ask for it, it
 * is the rate toward that keyframe's frame.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion {
	public class LayerUpdater5505176 : LayerUpdater
	{
		#region Properties

		public unsafe override int ParticleSize =>
			sizeof(Particle5505032);

		#endregion

		#region Private methods

		protected unsafe void InitParticle(
			XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, 
			in Vector2D origin, in Matrix2D transform, Particle5505032* particle, float delta)
		{
			Vector2D vsTmp, v;
			ref Emitter emitter = ref layer.Emitter;

			//Particle LifeTime
			float sign = 1 - random.NextFloat() * 2;
			// sign is 1 - 2r, so r running from 0 to 1 maps to +1 down to -1; LifeTime 2 with
			// variance 0.5 lands between 1.5 and 2.5 s.
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * sign;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			// Position
			Vector2D tmp = Vector2D.Zero;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
			Vector2D.Multiply(in tmp, delta, out tmp);
			Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);

			// The emitter shape gives a local offset, which is jittered by up to ±PositionVariance
			// per axis and shifted by EmitterPosition - origin before the matrix is applied.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out v);

			vsTmp.X = random.NextFloat();
			v.X += (vsTmp.X * 2 - 1.0f) * emitter.PositionVariance.X;
			v.X += emitter.EmitterPosition.X - origin.X;

			vsTmp.Y = random.NextFloat();
			v.Y += (vsTmp.Y * 2 - 1.0f) * emitter.PositionVariance.Y;
			v.Y += emitter.EmitterPosition.Y - origin.Y;

			particle->Position.X = transform.A * v.X + transform.B * v.Y;
			particle->Position.Y = transform.C * v.X + transform.D * v.Y;

			// Render position
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Direction
			sign = 1 - random.NextFloat() * 2;
			// Angle plus or minus AngleVariance, in degrees, becomes a unit vector put through the
			// 2x2 matrix; that vector is the initial velocity, with no speed factor.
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

			//frame
			sign = 1 - random.NextFloat() * 2;
			// Frame starts from keyframe 0 and FrameSpeed from the emitter; an empty KeyFrames
			// array throws at these keyframe 0 reads.
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * sign;

			//frame speed
			sign = 1 - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * sign;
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
				Particle5505032* particles = (Particle5505032*)ps;
				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

				//update all particles
				for(int i = 0; i < layer.ParticlesCount; i++) {
					if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
						StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, particles + i, timeInSeconds);
					else {
						if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i)) {
							layer.ParticlesCount--;
							// The last live particle is copied over the ended one and the count
							// drops; the i-- then processes the moved particle, or ends the loop
							// if the ended one was last.
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Cancels the time ProcessLifeTime added, since the retry through i--
							// adds it again and may pass through several keyframes in one frame.
							particles[i].ElapsedTime -= timeInSeconds;
						}

						i--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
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

						// Duration -1 means no end; otherwise emission stops once the context's
						// elapsed time passes Duration. That elapsed time keeps growing even when
						// the window check below skips the context.
						if (emitterEnvironment.Duration == -1.0f || emitTime <= emitterEnvironment.Duration) {
							// The window check is skipped for the full 0 to 1 range. Otherwise,
							// 0.2 and 0.5 of a 4 s context lifetime allow emission from 0.8 s to 2
							// s, and EmitCount does not accumulate outside that window.
							if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f) {
								float emitterLifeTime = emitterContext.LifeTime;
								float emitterStartEmitTime = emitterEnvironment.StartEmitTimePercent * emitterLifeTime;
								float emitterEndEmitTime = emitterEnvironment.EndEmitTimePercent * emitterLifeTime;

								if (emitterContext.ElapsedTime < emitterStartEmitTime || emitterContext.ElapsedTime > emitterEndEmitTime)
									continue;
							}

							float emitCount = emitterContext.EmitCount + timeInSeconds;

							// EmissionRate 0.25 with 0.1 carried and a 0.5 s frame gives 0.6, so
							// two particles are emitted, aged 0.35 and 0.1 s, and 0.1 is carried
							// to the next frame.
							while (emitCount >= particlesPerSecond && layer.ParticlesCount < emitterParticlesLimit) {
								emitCount -= particlesPerSecond;

								// Leftover time times invFrameTime is the birth point as a
								// fraction of the frame: 0.35 s in a 0.5 s frame gives 0.7,
								// placing the particle 70% of the way back toward PrevPosition.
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

							// Only true when the limit stopped the loop; the surplus is cut below
							// one interval instead of being emitted later.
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

		protected unsafe bool ProcessLifeTime(Particle5505032* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
			PhysicsEnvironmentContext* context)
		{
			// Gravity is combined with scale once per frame into the stack-allocated context that
			// StepParticle reads for every particle.
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
		}

		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5505032* particle, float timeInSeconds)
		{
			//Step Uniform Scale
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			// uniform scale affects to center
			particle->RenderSizeX = particle->SizeX;

			//Step Rotate
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			//Step FrameTime
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero;
			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Render position
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5505032* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1) {
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
					return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// Flags come from the keyframe being left and choose which properties are interpolated
			// toward the keyframe being entered.
			ParticlesFlags prevKeyFrameUpdateFlags = prevKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;

			ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
			// Inverse of the time left until the new keyframe: StartTimePercent 0.5 of a 2 s
			// lifetime with 0.2 s elapsed leaves 0.8 s, so timeScale is 1.25.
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

			//Frame
			float s = 1 - random.NextFloat() * 2;
			// s is drawn before the flag test, so the same number of random values is used either
			// way. With the flag, FrameSpeed becomes the rate that carries Frame to the keyframe's
			// frame; otherwise it is rolled again from the emitter.
			if ((prevKeyFrameUpdateFlags & ParticlesFlags.Frame) != 0) {
				particle->FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * s - particle->Frame) * timeScale;
			}
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * s;

			return true;
		}

		#endregion
	}
}
