/*
 * Advances one particle layer per frame and spawns its new particles, while keeping a child birth
 * layer's emitter contexts in step with the particles so each live particle can act as an emitter
 * itself. Update first ages every particle with ProcessLifeTime and moves it with StepParticle.
 * When a particle reaches its current keyframe, NextKeyFrame takes over, and a particle with no
 * further keyframe is removed by swapping the last particle into its slot. Update then emits burst
 * and time-rate particles from this layer's emitter contexts through InitParticle, and each new
 * particle gets a new birth-layer context. Particles are raw structs in the layer's pinned byte
 * buffer, and the code keeps particle i paired with birth context i.
 */
using System;
using Evtero;
using Evtero.Particles;
using Evtero.Particles.Emotion;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2119419389 : LayerUpdater
	{
		/// <summary>
		/// Reports the byte size of one particle struct, because Update reads ParticlesData as an
		/// array of these.
		/// </summary>
		public override unsafe Int32 ParticleSize
		{
			get
			{
				return sizeof(Particle5488712);
			}
		}

		/// <summary>
		/// Fills a new particle from the emitter settings, keyframe 0 and the parent emitter
		/// context. Each `1 - NextFloat() * 2` draw gives a factor of about -1 to 1 that scales a
		/// variance around a base value. delta is the fraction of the frame between the particle's
		/// birth and the frame's end: 0 puts EmitPosition at the context's current position, 1 at
		/// its previous one, and 0.25 a quarter of the way back.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, Single delta)
		{
			Vector2D v2d = default, pos;
			ref var emitter = ref layer.Emitter;
			Single startAngle = 1.0f - random.NextFloat() * 2;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * startAngle;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			Vector2D tempVec = default;
			// EmitPosition = Position + (PrevPosition - Position) * delta, which interpolates back
			// along the parent's path over the last frame.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tempVec);
			Vector2D.Multiply(in tempVec, delta, out tempVec);
			Vector2D.Add(in emitterContext.Position, in tempVec, out particle->EmitPosition);

			// The emitter function gives a shape offset; jitter and the emitter position relative
			// to origin are added to it before the transform.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out pos);

			v2d.X = random.NextFloat();
			// Uniform jitter within plus or minus PositionVariance on each axis.
			pos.X += (v2d.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			pos.X += emitter.EmitterPosition.X - origin.X;

			v2d.Y = random.NextFloat();
			pos.Y += (v2d.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the transform is applied. Position stays an offset from
			// EmitPosition, and RenderPosition is their sum.
			particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
			particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			startAngle = 1.0f - random.NextFloat() * 2;
			// The first output becomes the X part and the second the Y part of the unit direction,
			// before it is transformed and scaled by speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * startAngle), out var y, out var x);

			particle->Direction.X = transform.A * y + transform.B * x;
			particle->Direction.Y = transform.C * y + transform.D * x;

			startAngle = 1.0f - random.NextFloat() * 2;
			var speed = emitter.Speed + emitter.SpeedVariance * startAngle;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			startAngle = 1.0f - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * startAngle;
			startAngle = 1.0f - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * startAngle;

			// Inherited parent velocity is added after the transform, so it is not rotated.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			startAngle = 1.0f - random.NextFloat() * 2;
			// Each colour channel blends keyframe 0 with the parent colour by ColorInheritance and
			// then adds variance; inheritance 0.25, keyframe R 1 and parent R 0 give 0.75 before
			// variance.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * startAngle;

			startAngle = 1.0f - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * startAngle;

			startAngle = 1.0f - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * startAngle;

			startAngle = 1.0f - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * startAngle;

			startAngle = 1.0f - random.NextFloat() * 2;
			// Size uses the same blend with SizeInheritance, and RenderSizeX starts equal to it.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * startAngle;
			particle->RenderSizeX = particle->SizeX;

			startAngle = 1.0f - random.NextFloat() * 2;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * startAngle;

			startAngle = 1.0f - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * startAngle;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, Single frameTime)
		{
			// frameTime is in milliseconds: 16 ms gives 0.016 s and a frameRateInverse of 62.5,
			// which turns leftover emission time into a fraction of this frame.
			Single timeInSeconds = frameTime * 0.001f;
			Single frameRateInverse = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			// Pins the byte buffer so it can be read as particle structs for the rest of the
			// method.
			fixed (Byte* buffer = layer.ParticlesData)
			{
				var particles = (Particle5488712*)buffer;
				var birthLayer = layer.BirthLayer;
				// Gravity and wind, scaled by scale, are computed once per frame and shared by
				// every StepParticle call.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);
				for (Int32 i = 0; i < layer.ParticlesCount; i++)
				{
					// A particle is stepped only while it is still before the start time of the
					// keyframe it is heading to; otherwise it moves to its next keyframe or is
					// removed.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
						StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							// Birth context i is removed together with particle i, and that slot
							// then takes the last particle.
							birthLayer.RemoveEmitter(i);
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes this frame's aging, because running the slot again adds
							// timeInSeconds again, so the particle keeps its age across the
							// keyframe change. After a loopback reset to 0, this gives
							// -timeInSeconds, and the rerun ages the particle back to 0.
							particles[i].ElapsedTime -= timeInSeconds;
						}
						// Steps back so the same slot runs again: either the particle just moved
						// to its next keyframe and must be checked again this frame, or another particle
						// was swapped in.
						i--;
						continue;
					}
					// Copies the stepped state into the particle's birth context and keeps last
					// frame's position as PrevPosition for InitParticle's interpolation.
					ref var birthParticleVel = ref birthLayer.EmitterContexts[i];
					birthParticleVel.PrevPosition = birthParticleVel.Position;
					birthParticleVel.Position = particles[i].RenderPosition;
					birthParticleVel.Direction = particles[i].Direction;
					birthParticleVel.Color.R = particles[i].ColorR;
					birthParticleVel.Color.G = particles[i].ColorG;
					birthParticleVel.Color.B = particles[i].ColorB;
					birthParticleVel.Color.A = particles[i].ColorA;
					birthParticleVel.Size.X = particles[i].RenderSizeX;
				}
				// Prepare runs once before any Emit call of this frame.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				var emitters = layer.EmitterContexts;
				// The cap is the smaller of ParticleLimit and Capacity, so it is never above
				// Capacity.
				UInt32 particleLimit = (UInt32)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = (UInt32)layer.Capacity;
				// Burst emission: each context spends its EmitParticleCount at its current
				// position (delta 0), and any particles the limit blocks stay pending for later
				// frames.
				for (Int32 i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitter = ref emitters[i];
					while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0);
						// Sets the rates toward keyframe 1; its result is not checked here.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

						ref EmitterContext p = ref birthLayer.AddEmitter();
						p.Position = particles[layer.ParticlesCount].RenderPosition;
						p.PrevPosition = p.Position;
						p.Direction = particles[layer.ParticlesCount].Direction;
						p.Color.R = particles[layer.ParticlesCount].ColorR;
						p.Color.G = particles[layer.ParticlesCount].ColorG;
						p.Color.B = particles[layer.ParticlesCount].ColorB;
						p.Color.A = particles[layer.ParticlesCount].ColorA;
						p.Size.X = particles[layer.ParticlesCount].RenderSizeX;
						// The child context starts with the birth layer's own burst count and no
						// carried time.
						p.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						p.EmitCount = 0;
						p.LifeTime = particles[layer.ParticlesCount].LifeTime;
						// Single.MinValue marks a failed EmitProbability roll: adding frame times
						// keeps ElapsedTime negative, so a rate loop like the one below skips that
						// context.
						p.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : Single.MinValue;
						layer.ParticlesCount++;
						emitter.EmitParticleCount--;
					}
				}
				ref var environment = ref layer.EmitterEnvironment;
				// EmissionRate is the number of seconds between particles, and a value of zero or
				// less turns rate emission off.
				Single rate = environment.EmissionRate;
				if (rate > 0.0f)
				{
					for (Int32 i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitter = ref emitters[i];
						Single emitterTimeInSeconds = emitter.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (emitterTimeInSeconds < 0)
							continue;
						// A Duration of -1 puts no limit on how long the context emits by rate.
						if (environment.Duration != -1 && emitterTimeInSeconds > environment.Duration)
							continue;
						// The window check is skipped for the default 0 to 1. Otherwise emission
						// runs only between the given fractions of the context's LifeTime: 0.2 and
						// 0.5 of 2 s allow emission from 0.4 s to 1 s.
						if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
						{
							Single startEmitTime = environment.StartEmitTimePercent * emitter.LifeTime;
							Single endEmitTime = environment.EndEmitTimePercent * emitter.LifeTime;
							if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime)
								continue;
						}
						// EmitCount holds leftover time from earlier frames, not a count. Each
						// particle takes one rate interval, and what remains after subtracting it
						// is that particle's age at the frame's end. A carry of 0.002, a frame of
						// 0.016 and a rate of 0.005 give ages 0.013, 0.008 and 0.003, with 0.003
						// carried.
						Single startUpdateTime = emitter.EmitCount + timeInSeconds;
						while (startUpdateTime >= rate && layer.ParticlesCount < particleLimit)
						{
							startUpdateTime -= rate;
							// delta = age / frame time, so 0.013 / 0.016 = 0.8125 places the
							// particle near the parent's previous position.
							InitParticle(random, layer, ref emitter, origin, transform, &particles[layer.ParticlesCount], startUpdateTime * frameRateInverse);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
							// Ages the new particle by its own leftover time. If that time passes a
							// keyframe, the particle moves on to its next keyframe as a live
							// particle does, and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, startUpdateTime);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							// A particle that is not kept stays in the slot uncounted and is
							// overwritten by the next one.
							if (kept)
							{
								ref EmitterContext p = ref birthLayer.AddEmitter();

								// PrevPosition is the spawn position, taken before the particle is
								// stepped by its age.
								p.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

								StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], startUpdateTime);
								p.Position = particles[layer.ParticlesCount].RenderPosition;
								p.Direction = particles[layer.ParticlesCount].Direction;
								p.Color.R = particles[layer.ParticlesCount].ColorR;
								p.Color.G = particles[layer.ParticlesCount].ColorG;
								p.Color.B = particles[layer.ParticlesCount].ColorB;
								p.Color.A = particles[layer.ParticlesCount].ColorA;
								p.Size.X = particles[layer.ParticlesCount].RenderSizeX;
								p.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								// The carry is age minus frame time, so adding one frame time of
								// timeInSeconds gives the particle's age: 0.003 - 0.016 = -0.013.
								p.EmitCount = startUpdateTime - timeInSeconds;
								p.LifeTime = particles[layer.ParticlesCount].LifeTime;
								p.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : Single.MinValue;
								layer.ParticlesCount++;
							}
						}
						// When the particle limit stops the loop, whole unspent intervals are
						// dropped and only the fraction carries over, so 0.018 with a rate of
						// 0.005 becomes 0.003.
						if (startUpdateTime >= rate)
							startUpdateTime %= rate;
						emitter.EmitCount = startUpdateTime;
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and reports whether it is still before the start of the keyframe at
		/// KeyFrameIndex, which is the one it is heading to; LifeTime 2 and StartTimePercent 0.5
		/// give true while the age is under 1.
		/// </summary>
		protected unsafe Boolean ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, Single timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Scales gravity and wind by scale into the per-frame context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds. Colour, size and frame change linearly by the
		/// rates NextKeyFrame set, then velocity is updated, then position, so the new velocity
		/// moves the particle in the same step.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, Single timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D acceleration = Vector2D.Zero;
			Vector2D v2d = default;
			Vector2D magneticForce = default;
			Vector2D frictionForce = default;
			// Radial and tangential acceleration need a direction from EmitPosition, so they are
			// skipped when the offset is zero and cannot be normalized. Radial acceleration acts
			// along the offset and tangential acceleration along its perpendicular (y, -x).
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D.Normalize(in particle->Position, out frictionForce);
				Vector2D perpForce = new Vector2D(frictionForce.Y, -frictionForce.X);
				frictionForce.X *= particle->RadialAccel;
				frictionForce.Y *= particle->RadialAccel;
				perpForce.X *= particle->TangentialAccel;
				perpForce.Y *= particle->TangentialAccel;
				acceleration.X = frictionForce.X + perpForce.X;
				acceleration.Y = frictionForce.Y + perpForce.Y;
			}
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;
			// The pull toward MagneticPoint grows with the distance from the unblended position.
			magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in acceleration, in magneticForce, out acceleration);
			// Air resistance opposes the current velocity in proportion to it.
			frictionForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			frictionForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in acceleration, in frictionForce, out acceleration);
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the position directly and never changes velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The render position is mixed toward BlendPosition with a weight of age fraction
			// times BlendAlphaMultiplier, and then a cubic Bezier offset at the age fraction is
			// added. Neither is stored in Position, so neither feeds back into the physics.
			Single n = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, physicsEnvironment.BlendPosition, n, out particle->RenderPosition);

			n = particle->ElapsedTime / particle->LifeTime;
			Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, n, out v2d);
			Vector2D.Add(in particle->RenderPosition, in v2d, out particle->RenderPosition);
		}

		/// <summary>
		/// Moves the particle's target to the next keyframe and sets per-second rates so each
		/// flagged channel reaches the target value, with fresh variance, at that keyframe's start
		/// time. Returns false only when the particle has no further keyframe.
		/// </summary>
		protected unsafe Boolean NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
		{
			// At the last keyframe, loopback restarts from keyframe 0 with the age reset to zero.
			// A particle with no lifetime ends even with Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}
			ref var lastKeyFrame = ref keyframes[particle->KeyFrameIndex];
			// Which channels change is decided by the flags of the keyframe being left, not the
			// one being entered.
			var flags = lastKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			ref var keyFrame = ref keyframes[particle->KeyFrameIndex];
			// Reciprocal of the time left until the target keyframe: ColorR 0.2 heading for 1.0
			// with 0.4 s left gives a DeltaColorR of 2 per second. Unflagged channels get a rate
			// of 0 and hold their value.
			var oneByTime = 1.0f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			Single p, pv;
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				p = 1.0f - random.NextFloat() * 2;
				Single f = keyFrame.Color.R;
				particle->DeltaColorR = (f + keyFrame.ColorVariance.R * p - particle->ColorR) * oneByTime;
			}
			else
				particle->DeltaColorR = 0;
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				p = 1.0f - random.NextFloat() * 2;
				pv = keyFrame.Color.G;
				particle->DeltaColorG = (pv + keyFrame.ColorVariance.G * p - particle->ColorG) * oneByTime;
			}
			else
				particle->DeltaColorG = 0;
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				p = 1.0f - random.NextFloat() * 2;
				pv = keyFrame.Color.B;
				particle->DeltaColorB = (pv + keyFrame.ColorVariance.B * p - particle->ColorB) * oneByTime;
			}
			else
				particle->DeltaColorB = 0;
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				p = 1.0f - random.NextFloat() * 2;
				pv = keyFrame.Color.A;
				particle->DeltaColorA = (pv + keyFrame.ColorVariance.A * p - particle->ColorA) * oneByTime;
			}
			else
				particle->DeltaColorA = 0;
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				p = 1.0f - random.NextFloat() * 2;
				particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * p - particle->SizeX) * oneByTime;
			}
			else
				particle->DeltaSizeX = 0;
			// This draw happens whether or not the Frame flag is set. Without the flag, FrameSpeed
			// is drawn again from the emitter instead of being aimed at the keyframe's frame.
			p = 1.0f - random.NextFloat() * 2;
			if ((flags & ParticlesFlags.Frame) != 0)
				particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * p - particle->Frame) * oneByTime;
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * p;
			return true;
		}
	}
}
