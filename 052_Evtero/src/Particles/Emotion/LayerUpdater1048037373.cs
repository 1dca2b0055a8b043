/*
 * Advances one particle layer by a frame, keeping each particle in step with a matching emitter
 * context in the layer's birth layer so that particles can themselves act as emitters for that
 * layer. Update first ages, animates and moves live particles through StepParticle and
 * swap-removes finished ones, copying each survivor's position, velocity, colour and size into its
 * birth-layer context. It then spawns the initial burst and the rate-based particles from this
 * layer's own emitter contexts, capped by the particle limit. InitParticle sets a new particle's
 * starting values, and NextKeyFrame must follow it to set the per-second deltas that StepParticle
 * and ProcessLifeTime rely on.
 */
using System;
using Evtero.Utils;
using Evtero.Components;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1048037373 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one Particle7848008; Update reads layer.ParticlesData as a packed array of
		/// this struct.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle7848008);

		/// <summary>
		/// Fills a fresh particle from the emitter's base values plus random variance. Each "1 -
		/// NextFloat * 2" turns a draw r into 1 - 2r, so r from 0 to 1 scales the variance from +1
		/// to -1. The delta argument places EmitPosition between the context's current and previous
		/// positions: 0 gives Position, 1 gives PrevPosition, and 0.5 gives the midpoint.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
		{
			Vector2D pos = default, dir;
			float v = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out pos);
			Vector2D.Multiply(in pos, delta, out pos);
			Vector2D.Add(in emitterContext.Position, in pos, out particle->EmitPosition);
			// The emitter's shape function supplies the spawn offset. Position variance and the
			// emitter's offset from origin are added, and the sum is then rotated or scaled by
			// transform's rows (A, B) and (C, D).
			emitter.Function.Function(random, emitter, out dir);
			pos.X = random.NextFloat();
			dir.X += (pos.X * 2f - 1f) * emitter.PositionVariance.X;
			dir.X += emitter.EmitterPosition.X - origin.X;
			pos.Y = random.NextFloat();
			dir.Y += (pos.Y * 2f - 1f) * emitter.PositionVariance.Y;
			dir.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * dir.X + transform.B * dir.Y;
			particle->Position.Y = transform.C * dir.X + transform.D * dir.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			v = 1f - random.NextFloat() * 2f;
			// The launch angle is in degrees, passed through the same transform, and then scaled
			// by the randomized speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out float c, out float s);
			particle->Direction.X = transform.A * c + transform.B * s;
			particle->Direction.Y = transform.C * c + transform.D * s;
			v = 1f - random.NextFloat() * 2f;
			float spd = emitter.Speed + emitter.SpeedVariance * v;
			particle->Direction.X *= spd;
			particle->Direction.Y *= spd;
			v = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v;
			v = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v;
			// SpeedInheritance adds a share of the parent context's velocity; 0 ignores the parent
			// and 1 adds its full velocity.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			v = 1f - random.NextFloat() * 2f;
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			// Each colour and size channel blends keyframe 0's value with the parent's value by
			// the inheritance factor before variance is added, so an inheritance of 0.25 gives 75%
			// keyframe and 25% parent.
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * v;
			v = 1f - random.NextFloat() * 2f;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * v;
			v = 1f - random.NextFloat() * 2f;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * v;
			v = 1f - random.NextFloat() * 2f;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * v;
			v = 1f - random.NextFloat() * 2f;
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * v;
			particle->RenderSizeX = particle->SizeX;
			v = 1f - random.NextFloat() * 2f;
			particle->SizeY = emitter.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * v;
			particle->RenderSizeY = particle->SizeY;
			v = 1f - random.NextFloat() * 2f;
			particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * v;
			v = 1f - random.NextFloat() * 2f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * v;
			v = 1f - random.NextFloat() * 2f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// frameTime is in milliseconds, so 16 becomes 0.016 s. invTimeInSeconds turns leftover
			// emission time into the 0..1 fraction InitParticle expects.
			float timeInSeconds = frameTime * 0.001f;
			float invTimeInSeconds = 1f / timeInSeconds;
			fixed (byte* particlesDataPtr = layer.ParticlesData)
			{
				Particle7848008* particles = (Particle7848008*)particlesDataPtr;
				Layer bLayer = layer.BirthLayer;
				Emitter desc = layer.Emitter;
				// The loop relies on particle i matching bLayer.EmitterContexts[i]. That pairing
				// is kept by calling AddEmitter on every spawn and RemoveEmitter at every removal.
				for (int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++)
				{
					// If the particle is still short of its target keyframe's time, it is stepped.
					// Otherwise it either dies or moves on to the next keyframe segment.
					if (ProcessLifeTime(&particles[particleIndex], desc.KeyFrames, timeInSeconds))
						StepParticle(desc, &particles[particleIndex], timeInSeconds);
					else if (!NextKeyFrame(random, desc, &particles[particleIndex]))
					{
						// Swap-remove: the last particle moves into this slot, and the index is
						// stepped back so the moved particle is processed in this same pass.
						bLayer.RemoveEmitter(particleIndex);
						layer.ParticlesCount--;
						particles[particleIndex] = particles[layer.ParticlesCount];
						particleIndex--;
						continue;
					}
					else
					{
						// The time ProcessLifeTime just added is taken back, and the same particle
						// is retried against the new target keyframe, so one frame can cross
						// several keyframes. After a loop restart, ElapsedTime is 0, this makes it
						// -timeInSeconds, and the retry brings it back to 0.
						particles[particleIndex].ElapsedTime -= timeInSeconds;
						particleIndex--;
						continue;
					}
					ref EmitterContext ec = ref bLayer.EmitterContexts[particleIndex];
					// PrevPosition keeps last frame's position so that emissions from this context
					// can interpolate spawn points along the particle's path.
					ec.PrevPosition = ec.Position;
					ec.Position = particles[particleIndex].RenderPosition;
					ec.Direction = particles[particleIndex].Direction;
					ec.Color.R = particles[particleIndex].ColorR;
					ec.Color.G = particles[particleIndex].ColorG;
					ec.Color.B = particles[particleIndex].ColorB;
					ec.Color.A = particles[particleIndex].ColorA;
					ec.Size.X = particles[particleIndex].SizeX;
					ec.Size.Y = particles[particleIndex].SizeY;
				}
				EmitterContext[] ecs = layer.EmitterContexts;
				// A negative ParticleLimit cast to uint becomes very large and is then capped at
				// Capacity.
				uint pLimit = (uint)desc.ParticleLimit;
				if (pLimit > layer.Capacity)
					pLimit = layer.Capacity;
				for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
				{
					ref EmitterContext ec = ref ecs[emitterIndex];
					// This is the initial burst. A context keeps emitting until its
					// EmitParticleCount reaches 0 or the limit is hit, and whatever count remains
					// is spent in later frames. Delta 0 spawns at the context's current position.
					while (ec.EmitParticleCount > 0 && layer.ParticlesCount < pLimit)
					{
						InitParticle(random, desc, ref ec, origin, transform, &particles[layer.ParticlesCount], 0f);
						NextKeyFrame(random, desc, &particles[layer.ParticlesCount]);
						ref EmitterContext pec = ref bLayer.AddEmitter();
						pec.Position = particles[layer.ParticlesCount].RenderPosition;
						pec.PrevPosition = pec.Position;
						pec.Direction = particles[layer.ParticlesCount].Direction;
						pec.Color.R = particles[layer.ParticlesCount].ColorR;
						pec.Color.G = particles[layer.ParticlesCount].ColorG;
						pec.Color.B = particles[layer.ParticlesCount].ColorB;
						pec.Color.A = particles[layer.ParticlesCount].ColorA;
						pec.Size.X = particles[layer.ParticlesCount].SizeX;
						pec.Size.Y = particles[layer.ParticlesCount].SizeY;
						// Each new child context gets its own burst count. It loses the
						// EmitProbability roll with ElapsedTime set to float.MinValue, which stays
						// below any start time, so the emission loop never lets that context emit.
						pec.EmitParticleCount = bLayer.Emitter.InitialParticleCount;
						pec.EmitCount = 0f;
						pec.LifeTime = particles[layer.ParticlesCount].LifeTime;
						pec.ElapsedTime = random.NextFloat() <= bLayer.Emitter.EmitProbability ? 0f : float.MinValue;
						layer.ParticlesCount++;
						ec.EmitParticleCount--;
					}
				}
				float eRate = desc.EmissionRate;
				if (eRate > 0f)
				{
					for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
					{
						ref EmitterContext ec = ref ecs[emitterIndex];
						float elapsedTime = (ec.ElapsedTime += timeInSeconds);
						// A Duration of -1 means emission never times out.
						if (desc.Duration != -1f && elapsedTime > desc.Duration)
							continue;
						float eStartTime = desc.StartEmitTimePercent * ec.LifeTime;
						float eEndTime = desc.EndEmitTimePercent * ec.LifeTime;
						// Emission only happens inside the window from StartEmitTimePercent to
						// EndEmitTimePercent of the context's lifetime.
						if (ec.ElapsedTime < eStartTime || ec.ElapsedTime >= eEndTime)
							continue;
						// EmitCount accumulates time, and eRate is the time between particles.
						// With 0.016 s, eRate 0.005 and EmitCount 0, spawns happen at leftovers
						// 0.011, 0.006 and 0.001, with deltas 0.6875, 0.375 and 0.0625, and 0.001
						// carries over.
						float emitCount = ec.EmitCount + timeInSeconds;
						while (emitCount >= eRate && layer.ParticlesCount < pLimit)
						{
							emitCount -= eRate;
							InitParticle(random, desc, ref ec, origin, transform, &particles[layer.ParticlesCount], emitCount * invTimeInSeconds);
							NextKeyFrame(random, desc, &particles[layer.ParticlesCount]);
							// The new particle is aged by its leftover time. If that already
							// passes its first target keyframe, ParticlesCount is not incremented
							// and the slot is reused by the next spawn.
							if (ProcessLifeTime(&particles[layer.ParticlesCount], desc.KeyFrames, emitCount))
							{
								ref EmitterContext pec = ref bLayer.AddEmitter();
								pec.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
								StepParticle(desc, &particles[layer.ParticlesCount], emitCount);
								pec.Position = particles[layer.ParticlesCount].RenderPosition;
								pec.Direction = particles[layer.ParticlesCount].Direction;
								pec.Color.R = particles[layer.ParticlesCount].ColorR;
								pec.Color.G = particles[layer.ParticlesCount].ColorG;
								pec.Color.B = particles[layer.ParticlesCount].ColorB;
								pec.Color.A = particles[layer.ParticlesCount].ColorA;
								pec.Size.X = particles[layer.ParticlesCount].SizeX;
								pec.Size.Y = particles[layer.ParticlesCount].SizeY;
								pec.EmitParticleCount = bLayer.Emitter.InitialParticleCount;
								// The leftover is stored minus the frame time, so it is negative.
								pec.EmitCount = emitCount - timeInSeconds;
								pec.LifeTime = particles[layer.ParticlesCount].LifeTime;
								pec.ElapsedTime = random.NextFloat() <= bLayer.Emitter.EmitProbability ? 0f : float.MinValue;
								layer.ParticlesCount++;
							}
						}
						// This runs only when the limit stopped the loop, and it drops whole
						// periods of backlog. For example, 0.05 with eRate 0.02 keeps 0.01.
						if (emitCount >= eRate)
							emitCount %= eRate;
						ec.EmitCount = emitCount;
					}
				}
			}
		}

		/// <summary>
		/// Adds the frame time and reports whether the particle is still before the start of the
		/// keyframe it is heading to. For example, a 2 s lifetime with StartTimePercent 0.5 gives a
		/// boundary at 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Colour, size and rotation move linearly by the per-second deltas NextKeyFrame set. Frame
		/// advances by FrameSpeed.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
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
			Vector2D accel = Vector2D.Zero;
			// Radial acceleration points along the offset from EmitPosition, and tangential
			// acceleration points along its perpendicular (y, -x). The zero offset is skipped
			// because it has no direction to normalize.
			if (particle->Position.X != 0f || particle->Position.Y != 0f)
			{
				Vector2D norm = default;
				Vector2D.Normalize(in particle->Position, out norm);
				Vector2D tan = new Vector2D(norm.Y, -norm.X);
				norm.X *= particle->RadialAccel;
				norm.Y *= particle->RadialAccel;
				tan.X *= particle->TangentialAccel;
				tan.Y *= particle->TangentialAccel;
				accel.X = norm.X + tan.X;
				accel.Y = norm.Y + tan.Y;
			}
			accel.X += description.Gravity.X;
			accel.Y += description.Gravity.Y;
			Vector2D magnetic;
			// The magnetic pull grows with the particle's distance from MagneticPoint. Air
			// resistance opposes the current velocity.
			magnetic.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
			magnetic.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
			Vector2D.Add(in accel, in magnetic, out accel);
			Vector2D air;
			air.X = -particle->Direction.X * description.AirResistance;
			air.Y = -particle->Direction.Y * description.AirResistance;
			Vector2D.Add(in accel, in air, out accel);
			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;
			// Viscosity is applied once per whole elapsed millisecond. A 16.7 ms step gives
			// exponent 16, so a viscosity of 0.99 scales velocity by about 0.851.
			float vis = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
			particle->Direction.X *= vis;
			particle->Direction.Y *= vis;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind shifts position directly and never enters the velocity.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The blend weight grows with the particle's age fraction. At half its lifetime with a
			// multiplier of 1, the weight is 0.5.
			float blend = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blend, out particle->RenderPosition);
		}

		protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7848008* particle)
		{
			// On the last keyframe, a non-looping emitter reports the end of life. A looping
			// emitter restarts the keyframes and the clock from zero. A particle with no lifetime
			// ends even with Loopback.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}
			// Flags come from the keyframe being left and decide which channels animate toward the
			// next keyframe. Channels whose flag is clear get a delta of 0 and hold their value.
			ref KeyFrame2 kf = ref emitter.KeyFrames[particle->KeyFrameIndex];
			ParticlesFlags pFlags = kf.UpdateFlags;
			particle->KeyFrameIndex++;
			ref KeyFrame2 nkf = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// inverse is 1 over the time left until the next keyframe, so each delta reaches its
			// target exactly at that boundary. For alpha going from 1 to 0 with a 2 s lifetime, a
			// next start of 0.5 and an elapsed time of 0.2, the delta is -1 / 0.8 = -1.25 per
			// second.
			float inverse = 1f / (nkf.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float rv;
			if ((pFlags & ParticlesFlags.ColorR) != 0)
			{
				rv = 1f - random.NextFloat() * 2f;
				float val = nkf.Color.R;
				particle->DeltaColorR = (val + nkf.ColorVariance.R * rv - particle->ColorR) * inverse;
			}
			else
				particle->DeltaColorR = 0;
			if ((pFlags & ParticlesFlags.ColorG) != 0)
			{
				rv = 1f - random.NextFloat() * 2f;
				float val = nkf.Color.G;
				particle->DeltaColorG = (val + nkf.ColorVariance.G * rv - particle->ColorG) * inverse;
			}
			else
				particle->DeltaColorG = 0;
			if ((pFlags & ParticlesFlags.ColorB) != 0)
			{
				rv = 1f - random.NextFloat() * 2f;
				float val = nkf.Color.B;
				particle->DeltaColorB = (val + nkf.ColorVariance.B * rv - particle->ColorB) * inverse;
			}
			else
				particle->DeltaColorB = 0;
			if ((pFlags & ParticlesFlags.ColorA) != 0)
			{
				rv = 1f - random.NextFloat() * 2f;
				float val = nkf.Color.A;
				particle->DeltaColorA = (val + nkf.ColorVariance.A * rv - particle->ColorA) * inverse;
			}
			else
				particle->DeltaColorA = 0;
			if ((pFlags & ParticlesFlags.SizeX) != 0)
			{
				rv = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (nkf.Size.X + nkf.SizeVariance.X * rv - particle->SizeX) * inverse;
			}
			else
				particle->DeltaSizeX = 0;
			if ((pFlags & ParticlesFlags.SizeY) != 0)
			{
				rv = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeY = (nkf.Size.Y + nkf.SizeVariance.Y * rv - particle->SizeY) * inverse;
			}
			else
				particle->DeltaSizeY = 0;
			if ((pFlags & ParticlesFlags.Rotate) != 0)
			{
				rv = 1f - random.NextFloat() * 2f;
				particle->DeltaRotate = (nkf.Rotate + nkf.RotateVariance * rv - particle->Rotate) * inverse;
			}
			else
				particle->DeltaRotate = 0;
			// This draw happens whether or not the Frame flag is set. The frame either moves
			// toward the target frame or runs freely at a fresh randomized emitter speed.
			rv = 1f - random.NextFloat() * 2f;
			if ((pFlags & ParticlesFlags.Frame) != 0)
				particle->FrameSpeed = (nkf.Frame + nkf.FrameVariance * rv - particle->Frame) * inverse;
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rv;
			return true;
		}
	}
}
