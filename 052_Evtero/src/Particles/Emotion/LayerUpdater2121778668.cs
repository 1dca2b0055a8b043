/*
 * Runs a keyframed 2D particle layer whose particles are Particle7848008 records packed in a raw
 * byte buffer. Update converts the frame time to seconds and ages each live particle with
 * ProcessLifeTime. While a particle is short of its target keyframe, StepParticle integrates it;
 * once it reaches that keyframe, NextKeyFrame aims it at the following one or the particle is
 * removed. Update then spawns new particles, first the pending burst of each emitter context and
 * then a timed stream, up to the smaller of ParticleLimit and Capacity. Each spawn runs
 * InitParticle and then NextKeyFrame, in that order, because NextKeyFrame derives its per-second
 * rates from the values InitParticle has just set.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2121778668 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one record, matching the cast of layer.ParticlesData to Particle7848008* in
		/// Update.
		/// </summary>
		public override unsafe int ParticleSize { get => sizeof(Particle7848008); }
		/// <summary>
		/// Fills a fresh record from the emitter, keyframe 0 and the emitter context, and leaves
		/// every Delta field for NextKeyFrame to set. The delta argument is the fraction of the
		/// frame that has passed since the spawn moment: 0 puts the particle at the emitter's
		/// current position, and 1 puts it at the previous position.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
		{
			Vector2D cVector2;
			Vector2D cVector1;
			ref Emitter emitter = ref layer.Emitter;
			// Each property takes its own signed factor, 1 - 2*NextFloat, so a draw of 0.25 gives
			// +0.5 and a draw of 0.75 gives -0.5 times the variance.
			float cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * cValue;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			Vector2D vEmitPositionOffset = new Vector2D();
			// EmitPosition = Position + (PrevPosition - Position) * delta, which spreads the
			// particles of one frame along the emitter's path. EmitPosition then stays fixed, so
			// after spawning a particle does not follow the emitter.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vEmitPositionOffset);
			Vector2D.Multiply(in vEmitPositionOffset, delta, out vEmitPositionOffset);
			Vector2D.Add(in emitterContext.Position, in vEmitPositionOffset, out particle->EmitPosition);
			// The offset from the emit point starts as the emitter function's sample, gets a
			// per-axis jitter, and is shifted by the emitter position relative to origin.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out cVector1);
			cVector2.X = random.NextFloat();
			cVector1.X += (cVector2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			cVector1.X += emitter.EmitterPosition.X - origin.X;
			cVector2.Y = random.NextFloat();
			cVector1.Y += (cVector2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			cVector1.Y += emitter.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part of transform is applied, so the offset is rotated and scaled but
			// not translated. Position always holds the offset from EmitPosition.
			particle->Position.X = transform.A * cVector1.X + transform.B * cVector1.Y;
			particle->Position.Y = transform.C * cVector1.X + transform.D * cVector1.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The launch direction uses the untransformed offset plus DirectionOrigin, so
			// particles head away from the point -DirectionOrigin in emitter space.
			cVector1.X += emitter.DirectionOrigin.X;
			cVector1.Y += emitter.DirectionOrigin.Y;
			// A zero vector is left unnormalized and unscaled by speed, which leaves only the
			// inherited emitter motion as initial velocity.
			if (cVector1.X != 0.0f || cVector1.Y != 0.0f)
			{
				Vector2D.Normalize(in cVector1, out cVector1);
			}
			particle->Direction.X = transform.A * cVector1.X + transform.B * cVector1.Y;
			particle->Direction.Y = transform.C * cVector1.X + transform.D * cVector1.Y;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			float cSpeed = emitter.Speed + emitter.SpeedVariance * cValue;
			particle->Direction.X *= cSpeed;
			particle->Direction.Y *= cSpeed;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * cValue;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * cValue;
			// This is added after the speed scaling, so the inherited emitter velocity is not
			// affected by Speed or its variance.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// This blends linearly toward the context color: with ColorInheritance 0.25, a
			// keyframe R of 1.0 and a context R of 0.0, R becomes 0.75 before the variance is
			// added.
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * cValue;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * cValue;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * cValue;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * cValue;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * cValue;
			// The Render sizes mirror the sizes, and StepParticle copies them again after each
			// change.
			particle->RenderSizeX = particle->SizeX;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * cValue;
			particle->RenderSizeY = particle->SizeY;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * cValue;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * cValue;
			cValue = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * cValue;
		}
		/// <summary>
		/// Checking a particle's keyframe bound relies on KeyFrameIndex pointing at the target
		/// keyframe, so every live particle must have passed through NextKeyFrame at least once.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is scaled by 0.001, so 16 gives 0.016 s. The reciprocal turns the time
			// left over from a spawn into the delta fraction passed to InitParticle.
			float cTimeInSeconds = frameTime * 0.001f;
			float cRTimeInSeconds = 1.0f / cTimeInSeconds;
			layer.ElapsedTime += cTimeInSeconds;
			// The buffer is pinned for the whole update, because all particle access goes through
			// the raw pointer.
			fixed (byte* data = layer.ParticlesData)
			{
				Particle7848008* particles = (Particle7848008*)data;
				PhysicsEnvironmentContext* vPhysicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				vPhysicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				// Gravity and wind are scaled by scale once per frame and shared by every
				// StepParticle call below.
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, vPhysicsEnvironmentContext);
				for (int p = 0; p < layer.ParticlesCount; p++)
				{
					if (ProcessLifeTime(particles + p, layer.KeyFrames, cTimeInSeconds))
					{
						StepParticle(in layer.PhysicsEnvironment, vPhysicsEnvironmentContext, particles + p, cTimeInSeconds);
					}
					else
					{
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + p))
						{
							// Removal copies the last record into slot p, so particle order is not
							// preserved.
							layer.ParticlesCount--;
							particles[p] = particles[layer.ParticlesCount];
						}
						else
						{
							// This undoes the time ProcessLifeTime added, because the retry of
							// slot p adds it again. After a loopback, ElapsedTime is reset to 0
							// first, so the retry leaves the particle at exactly this frame's
							// time.
							particles[p].ElapsedTime -= cTimeInSeconds;
						}
						// Slot p is processed again. It holds either the swapped-in particle or
						// the same particle aimed at its new keyframe, and that pass adds the
						// frame time taken back above, so it is counted once.
						p--;
					}
				}
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] vEmitterContexts = layer.EmitterContexts;
				uint cParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				// The effective cap is min(ParticleLimit, Capacity), which keeps writes inside the
				// buffer.
				if (cParticleLimit > layer.Capacity) cParticleLimit = layer.Capacity;
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext cEmitterContext = ref vEmitterContexts[i];
					// Burst particles spawn at the current emitter position with delta 0. They are
					// neither aged nor stepped this frame, and any count beyond the cap stays
					// pending in EmitParticleCount.
					while (cEmitterContext.EmitParticleCount > 0 && layer.ParticlesCount < cParticleLimit)
					{
						InitParticle(random, layer, ref cEmitterContext, in origin, in transform, particles + layer.ParticlesCount, 0.0f);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
						layer.ParticlesCount++;
						cEmitterContext.EmitParticleCount--;
					}
				}
				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				// EmissionRate is treated as seconds between particles, because accumulated time
				// is compared against it: a rate of 0.004 with 0.016 s of time yields four
				// particles.
				float cRate = environment.EmissionRate;
				if (cRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext cEmitterContext = ref vEmitterContexts[i];
						float cElapsedTime = (cEmitterContext.ElapsedTime += cTimeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (cElapsedTime < 0) continue;
						// A Duration of -1 means emission never stops by elapsed time.
						if (environment.Duration != -1.0f && cElapsedTime > environment.Duration) continue;
						if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
						{
							// The start and end percents limit emission to a window of the
							// context's lifetime. For example, with a LifeTime of 2, a start of
							// 0.25 and an end of 0.5, particles emit only between 0.5 s and 1.0 s.
							float vBeginTime = environment.StartEmitTimePercent * cEmitterContext.LifeTime;
							float vEndTime = environment.EndEmitTimePercent * cEmitterContext.LifeTime;
							if (cEmitterContext.ElapsedTime < vBeginTime || cEmitterContext.ElapsedTime > vEndTime) continue;
						}
						// EmitCount carries unspent time between frames, so emission stays steady
						// when frame times do not divide evenly by the rate.
						float cRCounter = cEmitterContext.EmitCount + cTimeInSeconds;
						while (cRCounter >= cRate && layer.ParticlesCount < cParticleLimit)
						{
							cRCounter -= cRate;
							// After each subtraction cRCounter is the time since this particle's
							// spawn moment. With a 0.016 s frame and a rate of 0.004, the first
							// spawn has 0.012 s left, giving delta 0.75 and an age of 0.012 s.
							InitParticle(random, layer, ref cEmitterContext, in origin, in transform, particles + layer.ParticlesCount, cRCounter * cRTimeInSeconds);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
							// The new particle is aged by the time since its spawn. If that time
							// passes a keyframe, the particle moves on to its next keyframe as a
							// live particle does, and it is not counted only when NextKeyFrame ends
							// it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, cRCounter);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(in layer.PhysicsEnvironment, vPhysicsEnvironmentContext, particles + layer.ParticlesCount, cRCounter);
								layer.ParticlesCount++;
							}
						}
						// When the cap stops the loop early, only the remainder is kept, so the
						// backlog does not grow: a counter of 0.35 with a rate of 0.1 becomes
						// 0.05.
						if (cRCounter >= cRate) cRCounter %= cRate;
						cEmitterContext.EmitCount = cRCounter;
					}
				}
			}
		}

		/// <summary>
		/// Adds time to the particle's age and reports whether it is still before its target
		/// keyframe's start. With a LifeTime of 2 and a StartTimePercent of 0.5, this stays true
		/// while ElapsedTime is below 1.0.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}
		/// <summary>
		/// Advances one particle by timeInSeconds using explicit steps. The velocity in Direction
		/// is updated first, and Position then moves with the new velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			// Radial and tangential acceleration act along the unit offset from EmitPosition and
			// its perpendicular (y, -x). They are skipped at the emit point itself, where no
			// direction exists.
			Vector2D cForce = Vector2D.Zero;
			Vector2D.Add(in cForce, in context->Gravity, out cForce);

			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D.Normalize(in particle->Position, out Vector2D cDirection);
				Vector2D cTangential = new Vector2D(cDirection.Y, -cDirection.X);
				cDirection.X *= particle->RadialAccel;
				cDirection.Y *= particle->RadialAccel;
				cTangential.X *= particle->TangentialAccel;
				cTangential.Y *= particle->TangentialAccel;
				Vector2D.Add(in cDirection, in cTangential, out cTangential);
				Vector2D.Add(in cForce, in cTangential, out cForce);
			}

			// The magnetic term pulls toward MagneticPoint in proportion to the distance, taken
			// from the particle's absolute position EmitPosition + Position.
			Vector2D.Subtract(in physicsEnvironment.MagneticPoint, in particle->EmitPosition, out Vector2D cDStart);
			cDStart.X -= particle->Position.X;
			cDStart.Y -= particle->Position.Y;
			Vector2D.Multiply(in cDStart, physicsEnvironment.MagneticForce, out cDStart);

			Vector2D.Add(in cForce, in cDStart, out cForce);

			// Drag is proportional to the current velocity. Wind below moves Position directly
			// rather than through velocity, so drag never reduces it.
			Vector2D.Multiply(in particle->Direction, -physicsEnvironment.AirResistance, out Vector2D cFrictionForce);
			Vector2D.Add(in cForce, in cFrictionForce, out cForce);

			particle->Direction.X += cForce.X * timeInSeconds;
			particle->Direction.Y += cForce.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Both effects are sampled at the life fraction ElapsedTime / LifeTime, which restarts
			// at 0 when a looping particle wraps. They change only RenderPosition, so the
			// simulated Position is not affected.
			float cBlendPositionFarctor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, cBlendPositionFarctor, out particle->RenderPosition);

			float cCTPF = particle->ElapsedTime / particle->LifeTime;

			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, cCTPF, out Vector2D vPosition);

			Vector2D.Add(in particle->RenderPosition, in vPosition, out particle->RenderPosition);
		}
		/// <summary>
		/// Aims the particle at the next keyframe by giving each flagged property a per-second rate
		/// that reaches a randomized target at that keyframe's start. It returns false only at the
		/// last keyframe when looping is off, there are fewer than two keyframes, or LifeTime is
		/// not positive.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
		{
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				else
				{
					particle->KeyFrameIndex = 0;
					particle->ElapsedTime = 0.0f;
				}
			}
			ref KeyFrame2 currentFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left, not the target, decide which properties
			// animate. Unflagged properties get a zero rate and hold their value.
			ParticlesFlags updateFlags = currentFrame.UpdateFlags;
			particle->KeyFrameIndex++;

			ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];
			// This is the reciprocal of the time remaining until the target keyframe's start. For
			// example, with a LifeTime of 2, a next StartTimePercent of 0.5 and an ElapsedTime of
			// 0.2, it is 1.25, so R going from 1 to 0 gets a rate of -1.25 per second.
			float vOneTimeHold = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				float vOneRandom = 1.0f - random.NextFloat() * 2.0f;
				float vColor = nextFrame.Color.R;
				particle->DeltaColorR = (vColor + nextFrame.ColorVariance.R * vOneRandom - particle->ColorR) * vOneTimeHold;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				float vOneRandom = 1.0f - random.NextFloat() * 2.0f;
				float vColor = nextFrame.Color.G;
				particle->DeltaColorG = (vColor + nextFrame.ColorVariance.G * vOneRandom - particle->ColorG) * vOneTimeHold;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				float vOneRandom = 1.0f - random.NextFloat() * 2.0f;
				float vColor = nextFrame.Color.B;
				particle->DeltaColorB = (vColor + nextFrame.ColorVariance.B * vOneRandom - particle->ColorB) * vOneTimeHold;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				float vOneRandom = 1.0f - random.NextFloat() * 2.0f;
				float vColor = nextFrame.Color.A;
				particle->DeltaColorA = (vColor + nextFrame.ColorVariance.A * vOneRandom - particle->ColorA) * vOneTimeHold;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				float vOneRandom = 1.0f - random.NextFloat() * 2.0f;
				float vTarget = (nextFrame.Size.X + nextFrame.SizeVariance.X * vOneRandom);
				particle->DeltaSizeX = (vTarget - particle->SizeX) * vOneTimeHold;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.SizeY) != 0)
			{
				float vOneRandom = 1.0f - random.NextFloat() * 2.0f;
				float vTarget = (nextFrame.Size.Y + nextFrame.SizeVariance.Y * vOneRandom);
				particle->DeltaSizeY = (vTarget - particle->SizeY) * vOneTimeHold;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}
			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				float vOneRandom = 1.0f - random.NextFloat() * 2.0f;
				float vTarget = (nextFrame.Rotate + nextFrame.RotateVariance * vOneRandom);
				particle->DeltaRotate = (vTarget - particle->Rotate) * vOneTimeHold;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}
			{
				// The random value is drawn before the flag test, so this block uses exactly one
				// draw whether or not Frame is flagged.
				float vOneRandom = 1.0f - random.NextFloat() * 2.0f;
				if ((updateFlags & ParticlesFlags.Frame) != 0)
				{
					float vTarget = (nextFrame.Frame + nextFrame.FrameVariance * vOneRandom);
					particle->FrameSpeed = (vTarget - particle->Frame) * vOneTimeHold;
				}
				else
				{
					// Without the Frame flag, FrameSpeed is re-rolled from the emitter each
					// keyframe instead of being aimed at a target frame.
					particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * vOneRandom;
				}
			}
			return true;
		}
	}
}
