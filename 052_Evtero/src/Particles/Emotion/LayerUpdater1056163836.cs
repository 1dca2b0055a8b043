/*
 * Advances and spawns particles for one layer, keeping each particle as a Particle15974472 inside
 * the layer's raw byte buffer. Update first ages every live particle. While ProcessLifeTime
 * reports that the particle has not reached its target keyframe, StepParticle moves it; otherwise
 * NextKeyFrame retargets it, loops it or lets Update remove it. Update then spawns particles for
 * each emitter context: a pending burst count first, then a steady stream, up to the smaller of
 * the emitter's limit and the layer's capacity. InitParticle fills in a new particle's randomized
 * starting values, and NextKeyFrame turns the gap to the next keyframe into per-second rates that
 * StepParticle applies.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1056163836 : LayerUpdater
	{
		/// <summary>
		/// Update reinterprets ParticlesData as an array of this struct, so this is the size of
		/// each particle slot.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle15974472);

		/// <summary>
		/// delta places the particle along the emitter's last move: 0 puts EmitPosition at the
		/// current position and 1 at the previous one, so particles from one frame spread along the
		/// path. Position stays an offset from EmitPosition.
		/// </summary>
		protected unsafe void InitParticle(
			XorshiftRandom random,
			Emitter emitter,
			ref EmitterContext emitterContext,
			in Vector2D origin,
			in Matrix2D transform,
			Particle15974472* particle,
			float delta)
		{
			Vector2D texCoord;
			Vector2D relativePosition;
			Vector2D positionInterval = default;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out positionInterval);
			Vector2D.Multiply(in positionInterval, delta, out positionInterval);
			Vector2D.Add(in emitterContext.Position, in positionInterval, out particle->EmitPosition);

			// If NextFloat returns 0 to 1, this maps it to 1 down to -1, so each value below is
			// its base plus or minus up to its variance; each property takes a fresh draw.
			float randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomDelta;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			// position
			emitter.Function.Function(random, emitter, out relativePosition);
			// The same random texCoord both jitters the spawn offset inside PositionVariance and
			// picks the color mask pixel below, so a particle takes the mask color at the spot
			// where it spawns inside the jitter box.
			texCoord.X = random.NextFloat();
			relativePosition.X += (texCoord.X * 2 - 1) * emitter.PositionVariance.X + emitter.EmitterPosition.X - origin.X;
			texCoord.Y = random.NextFloat();
			relativePosition.Y += (texCoord.Y * 2 - 1) * emitter.PositionVariance.Y + emitter.EmitterPosition.Y - origin.Y;
			// Only A, B, C and D of the transform are applied, with origin subtracted first, so
			// the offset is rotated or scaled around origin without any translation.
			particle->Position.X = transform.A * relativePosition.X + transform.B * relativePosition.Y;
			particle->Position.Y = transform.C * relativePosition.X + transform.D * relativePosition.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// direction
			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			// The angle, varied by AngleVariance and converted to radians, becomes a unit vector
			// that is transformed like the position and then scaled below by speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomDelta), out float s, out float c);
			particle->Direction.X = transform.A * s + transform.B * c;
			particle->Direction.Y = transform.C * s + transform.D * c;

			// speed
			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * randomDelta;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			// acceleration
			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomDelta;
			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomDelta;

			// Velocity inherits a share of the emitter's own movement: SpeedInheritance 0 ignores
			// it and 1 adds it in full.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// Maps texCoord to a mask pixel; for example, width 64 and texCoord.X 0.5 give x =
			// (int)(0.5*63) = 31, and the -1 keeps the index inside the row.
			int x = (int)(texCoord.X * (emitter.ColorMaskImageSize.Width - 1));
			int y = (int)(texCoord.Y * (emitter.ColorMaskImageSize.Height - 1));

			// The mask is read as packed 32-bit ARGB pixels, row by row, with Width pixels per
			// row.
			uint* colorMaskBuffer = (uint*)(IntPtr)emitter.ColorMaskImage;

			colorMaskBuffer += x + y * emitter.ColorMaskImageSize.Width;

			Color colorMask;
			colorMask.Argb = *colorMaskBuffer;

			ColorF colorMaskF;
			// Scaled to 0..1 so the mask multiplies the keyframe colors. The mask is also stored
			// on the particle because NextKeyFrame applies it to every later keyframe color.
			colorMaskF.R = colorMask.R * (1.0f / 255);
			colorMaskF.G = colorMask.G * (1.0f / 255);
			colorMaskF.B = colorMask.B * (1.0f / 255);
			colorMaskF.A = colorMask.A * (1.0f / 255);

			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			particle->ColorMaskR = colorMaskF.R;
			particle->ColorR *= colorMaskF.R;
			// ColorInheritance blends the masked keyframe color with the context color:
			// inheritance 0.25 with masked 0.8 and context 0.4 gives 0.8*0.75+0.4*0.25 = 0.7,
			// before the variance is added.
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * randomDelta;

			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMaskF.G;
			particle->ColorG *= colorMaskF.G;
			particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * randomDelta;

			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMaskF.B;
			particle->ColorB *= colorMaskF.B;
			particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * randomDelta;

			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMaskF.A;
			particle->ColorA *= colorMaskF.A;
			particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * randomDelta;

			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			// Size uses the same inheritance blend as color, but with no mask.
			particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * randomDelta;

			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeY = emitter.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * randomDelta;

			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * randomDelta;
			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			// NextKeyFrame, called right after this in Update, overwrites FrameSpeed whenever it
			// moves on to a next keyframe.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomDelta;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// frameTime is scaled by 0.001 into the seconds that ProcessLifeTime and StepParticle
			// take. invFrameTime turns leftover emission time into InitParticle's position
			// fraction.
			float timeInterval = frameTime * 0.001f;
			float invFrameTime = 1.0f / timeInterval;
			// Pinning the byte buffer lets particles be addressed in place, so every pointer below
			// is valid only inside this block.
			fixed (byte* ptr = layer.ParticlesData)
			{
				Particle15974472* particles = (Particle15974472*)ptr;
				Emitter emitter = layer.Emitter;

				// update current particles
				for (int i = 0; i < layer.ParticlesCount; ++i)
				{
					// next particle
					if (ProcessLifeTime(&particles[i], emitter.KeyFrames, timeInterval))
						StepParticle(emitter, &particles[i], timeInterval);
					else
					{
						// last particle
						if (!NextKeyFrame(random, emitter, &particles[i]))
						{
							// Removal swaps the last particle into slot i, so particle order is
							// not kept, and the retry below processes the particle that was moved
							// in.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Taking the time back lets the retry's ProcessLifeTime add it again
							// against the new target keyframe without counting it twice, so one
							// long frame can pass several keyframes.
							particles[i].ElapsedTime -= timeInterval;
						}
						// Revisits slot i, which now holds either the same particle aiming at its
						// next keyframe or the particle swapped in.
						--i; // retry
					}
				}

				// create new particles
				EmitterContext[] emitterContexts = layer.EmitterContexts;

				// The emitter's limit is capped at the layer's capacity so that new particles
				// never go past Capacity.
				uint particleLimit = (uint)emitter.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;

				// initial emission
				for (int e = 0; e < layer.EmittersCount; e++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[e];
					// The burst drains each context's pending count until it reaches zero or the
					// limit; any count left over stays on the context.
					while (emitterContext.EmitParticleCount > 0)
					{
						if (layer.ParticlesCount >= particleLimit)
							break;

						// delta 0 spawns the particle at the context's current position, and the
						// particle is not stepped this frame.
						InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
						// Sets the first target keyframe and its rates; the result is not checked
						// here.
						NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
						++layer.ParticlesCount;
						--emitterContext.EmitParticleCount;
					}
				}

				// continuous emission
				float emissionRate = emitter.EmissionRate;
				if (emissionRate > 0)
				{
					for (int e = 0; e < layer.EmittersCount; e++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[e];
						emitterContext.ElapsedTime += timeInterval;

						// Duration -1 means emission has no end; otherwise emission stops once the
						// context's clock passes Duration.
						if (emitter.Duration != -1 && emitterContext.ElapsedTime > emitter.Duration)
							continue;

						// Emission happens only between two fractions of the context's lifetime;
						// for example, percents 0.2 and 0.8 with lifetime 5 allow ElapsedTime from
						// 1 up to, but not including, 4.
						float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
						float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;
						if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime >= endEmitTime)
							continue;

						// EmitCount carries unspent time from earlier frames, and emissionRate
						// acts as the time between particles. Carry 0.01, frame 0.016 and rate
						// 0.01 give 0.026, so two particles: the first keeps 0.016 (fraction 1.0,
						// the previous position), the second 0.006 (fraction 0.375), and 0.006 is
						// carried.
						float emissionInterval = emitterContext.EmitCount + timeInterval;
						while (emissionInterval >= emissionRate)
						{
							if (layer.ParticlesCount >= particleLimit)
								break;

							emissionInterval -= emissionRate;
							InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emissionInterval * invFrameTime);
							NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
							// The new particle is aged and stepped by the time left after its
							// spawn. If that time already passes its first target keyframe, it is
							// not counted and its slot is reused.
							if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emissionInterval))
							{
								StepParticle(emitter, &particles[layer.ParticlesCount], emissionInterval);
								++layer.ParticlesCount;
							}
						}
						// This is reached only after a break at the limit; the carry is cut below
						// one interval so that a backlog does not build up.
						if (emissionInterval >= emissionRate)
							emissionInterval %= emissionRate;
						emitterContext.EmitCount = emissionInterval;
					}
				}
			}
		}

		/// <summary>
		/// Adds time and reports whether the particle is still before its target keyframe's start,
		/// StartTimePercent times LifeTime. False tells Update to retarget or remove the particle.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Applies one time step: color, size and frame change linearly at the rates NextKeyFrame
		/// set, then the forces summed into acceleration are integrated into Direction, the
		/// velocity, and then into the offset Position.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D acceleration = Vector2D.Zero;
			// radial acceleration
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				// Radial and tangential acceleration act along and across the offset from
				// EmitPosition; they are skipped at zero offset, which has no direction to
				// normalize.
				Vector2D radial = default;
				Vector2D.Normalize(in particle->Position, out radial);
				// (y, -x) is the radial vector turned a quarter turn.
				Vector2D tangential = new Vector2D(radial.Y, -radial.X);
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				acceleration.X = radial.X + tangential.X;
				acceleration.Y = radial.Y + tangential.Y;
			}

			// gravity
			acceleration.X += description.Gravity.X;
			acceleration.Y += description.Gravity.Y;

			// magnetic force
			Vector2D magnetic;
			// The pull toward MagneticPoint grows with distance and is measured from the
			// particle's unblended position.
			magnetic.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
			magnetic.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
			Vector2D.Add(in acceleration, in magnetic, out acceleration);

			// air resistance
			Vector2D airResistance;
			// Air resistance opposes the velocity in proportion to it.
			airResistance.X = -particle->Direction.X * description.AirResistance;
			airResistance.Y = -particle->Direction.Y * description.AirResistance;
			Vector2D.Add(in acceleration, in airResistance, out acceleration);

			// integrate acceleration
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			// Viscosity is raised to the step's whole milliseconds, so damping per millisecond
			// stays steady: 0.99 over 16 ms gives about 0.851.
			float airDrag = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
			particle->Direction.X *= airDrag;
			particle->Direction.Y *= airDrag;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind moves the position directly without changing the velocity.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// Age fraction times BlendAlphaMultiplier sets how far the drawn position is mixed
			// toward BlendPosition; age 1 of 2 with multiplier 0.5 gives 0.25. Position itself is
			// untouched.
			float positionPercent = particle->ElapsedTime / particle->LifeTime;
			float blendPercent = positionPercent * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendPercent, out particle->RenderPosition);
		}

		/// <summary>
		/// Retargets the particle at its next keyframe, setting rates that bring each flagged value
		/// to the next keyframe's value at that keyframe's start time.
		/// </summary>
		unsafe protected bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle15974472* particle)
		{
			// On the last keyframe, the particle either ends (return false) or restarts its
			// timeline from keyframe 0. A particle with no lifetime ends even with Loopback.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			ref KeyFrame2 keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// The flags come from the keyframe being left, so that keyframe decides which values
			// move toward the next one; unflagged channels get a rate of zero.
			ParticlesFlags keyFrameUpdateFlags = keyFrame.UpdateFlags;

			// KeyFrameIndex now names the target keyframe, which ProcessLifeTime compares against.
			particle->KeyFrameIndex++;

			float timeInterval;
			float randomDelta;
			float r, g, b, a;

			ref KeyFrame2 nextKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// This is the inverse of the time left until the target: LifeTime 2, StartTimePercent
			// 0.5 and ElapsedTime 0.2 leave 0.8, so each rate is its gap divided by 0.8.
			timeInterval = 1.0f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((keyFrameUpdateFlags & ParticlesFlags.ColorR) != 0)
			{
				randomDelta = 1.0f - random.NextFloat() * 2.0f;
				// Target colors are scaled by the particle's stored mask so the mask carries
				// through every keyframe.
				r = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (r + nextKeyFrame.ColorVariance.R * randomDelta - particle->ColorR) * timeInterval;
			}
			else
				particle->DeltaColorR = 0.0f;

			if ((keyFrameUpdateFlags & ParticlesFlags.ColorG) != 0)
			{
				randomDelta = 1.0f - random.NextFloat() * 2.0f;
				g = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (g + nextKeyFrame.ColorVariance.G * randomDelta - particle->ColorG) * timeInterval;
			}
			else
				particle->DeltaColorG = 0.0f;

			if ((keyFrameUpdateFlags & ParticlesFlags.ColorB) != 0)
			{
				randomDelta = 1.0f - random.NextFloat() * 2.0f;
				b = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (b + nextKeyFrame.ColorVariance.B * randomDelta - particle->ColorB) * timeInterval;
			}
			else
				particle->DeltaColorB = 0.0f;

			if ((keyFrameUpdateFlags & ParticlesFlags.ColorA) != 0)
			{
				randomDelta = 1.0f - random.NextFloat() * 2.0f;
				a = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (a + nextKeyFrame.ColorVariance.A * randomDelta - particle->ColorA) * timeInterval;
			}
			else
				particle->DeltaColorA = 0.0f;

			if ((keyFrameUpdateFlags & ParticlesFlags.SizeX) != 0)
			{
				randomDelta = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * randomDelta - particle->SizeX) * timeInterval;
			}
			else
				particle->DeltaSizeX = 0.0f;

			if ((keyFrameUpdateFlags & ParticlesFlags.SizeY) != 0)
			{
				randomDelta = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * randomDelta - particle->SizeY) * timeInterval;
			}
			else
				particle->DeltaSizeY = 0.0f;

			// This draw happens whether or not the Frame flag is set.
			randomDelta = 1.0f - random.NextFloat() * 2.0f;
			if ((keyFrameUpdateFlags & ParticlesFlags.Frame) != 0)
				particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * randomDelta - particle->Frame) * timeInterval;
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomDelta;

			return true;
		}
	}
}
