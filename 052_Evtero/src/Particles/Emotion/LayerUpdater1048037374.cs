/*
 * Advances one particle layer per frame, and turns expired particles into emitter contexts on a
 * death layer. Particles are Particle7848008 structs packed into the layer's byte buffer, and
 * ParticlesCount marks the live prefix. Update runs three phases in order: it steps live
 * particles, then spawns burst particles for each emitter context, then runs continuous emission.
 * Color, size, rotation and frame move linearly toward the next keyframe at per-second rates.
 * NextKeyFrame computes those rates, so it runs right after InitParticle and before any step. When
 * a particle has no further keyframe, its position, direction, color, size and lifetime seed a new
 * context on the death layer.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Update mandatory, color mandatory, size mandatory, rotate mandatory, frame optional, emitter color inheritance, emitter size inheritance.
	/// </summary>
	public class LayerUpdater1048037374 : LayerUpdater
	{
		/// <inheritdoc />
		public override unsafe int ParticleSize => sizeof(Particle7848008);

		/// <summary>
		/// Initialize individual particle during progress.
		/// </summary>
		/// <param name="random">The random number generator.</param>
		/// <param name="emitter">The emitter with info to generate particle.</param>
		/// <param name="emitterContext">The context of emitter which generates particle.</param>
		/// <param name="origin">The origin position.</param>
		/// <param name="transform">The transformation matrix with all affine-transformations.</param>
		/// <param name="particle">The particle to initialize.</param>
		/// <param name="delta">The time difference.</param>
		protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
		{
			Vector2D rand;
			Vector2D pos;

			// Each sample s becomes the factor 1 - 2s, so s = 0.25 gives 0.5 and s = 0.75 gives
			// -0.5, and every variance in this method spreads both ways around its base value.
			float r = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			Vector2D deltaPosition;
			// EmitPosition = Position + (PrevPosition - Position) * delta, so delta 0 places the
			// particle at the current emitter position and 1 at the previous one. Update passes
			// leftover / frame length, so 0.008 s of a 0.016 s frame lands halfway.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
			Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
			Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

			// Position is an offset from EmitPosition. It is taken relative to origin and passed
			// through the 2x2 part of the matrix only, so StepParticle's radial and tangential
			// forces act around EmitPosition.
			emitter.Function.Function(random, emitter, out pos);
			rand.X = random.NextFloat();
			pos.X += (rand.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			pos.X += emitter.EmitterPosition.X - origin.X;
			rand.Y = random.NextFloat();
			pos.Y += (rand.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			pos.Y += emitter.EmitterPosition.Y - origin.Y;
			particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
			particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X; // Render position
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y; // Render position

			r = 1.0f - random.NextFloat() * 2.0f;
			// The angle is in degrees. The unit direction is rotated by the same matrix as the
			// position and then scaled by the randomized speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * r), out var cos, out var sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			r = 1.0f - random.NextFloat() * 2.0f;
			var speed = emitter.Speed + emitter.SpeedVariance * r;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

			// The context's direction is added without the matrix. For death-layer contexts it is
			// the dying particle's velocity, scaled by SpeedInheritance.
			var sinfl = emitterContext.Direction * emitter.SpeedInheritance;
			particle->Direction.X += sinfl.X;
			particle->Direction.Y += sinfl.Y;

			r = 1.0f - random.NextFloat() * 2.0f;
			// KeyFrames needs at least one entry. Inheritance 0 keeps the keyframe color and 1
			// takes the context color. For example, keyframe R 1, context R 0 and inheritance 0.25
			// give 0.75 before the variance is added, and each channel draws its own random
			// factor.
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			// Size uses the same blend with SizeInheritance. RenderSize mirrors the logical size
			// from birth.
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * r;
			particle->RenderSizeX = particle->SizeX;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeY = emitter.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * r;
			particle->RenderSizeY = particle->SizeY;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			// NextKeyFrame runs right after this method and may replace this FrameSpeed.
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * r;

			r = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r;
		}

		/// <inheritdoc />
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// frameTime is in milliseconds. The inverse turns a leftover emission time into the
			// fraction InitParticle uses to interpolate the birth position.
			var deltaSeconds = frameTime * 0.001f;
			var inverseDeltaSeconds = 1.0f / deltaSeconds;
			// The buffer stays pinned for the whole update because particles are read and written
			// through raw pointers.
			fixed (byte* particles = layer.ParticlesData)
			{
				var particlesIterator = (Particle7848008*)particles;
				var deathLayer = layer.DeathLayer;
				var emitterDescription = layer.Emitter;
				// Step particles
				for (var index = 0; index < layer.ParticlesCount; index++)
				{
					// This adds the frame time and checks whether the particle is still before the
					// start of its target keyframe.
					if (ProcessLifeTime(particlesIterator + index, emitterDescription.KeyFrames, deltaSeconds))
					{
						StepParticle(emitterDescription, particlesIterator + index, deltaSeconds);
					}
					else
					{
						// The target keyframe has been reached, so the particle advances. A false
						// result means there is no further keyframe to reach, and the particle
						// dies.
						if (!NextKeyFrame(random, emitterDescription, particlesIterator + index))
						{
							ref var context = ref deathLayer.AddEmitter();
							// Emitter position inheritance
							context.Position = particlesIterator[index].RenderPosition;
							context.PrevPosition = context.Position;
							// Emitter direction inheritance
							context.Direction = particlesIterator[index].Direction;
							// Emitter color inheritance
							context.Color.R = particlesIterator[index].ColorR;
							context.Color.G = particlesIterator[index].ColorG;
							context.Color.B = particlesIterator[index].ColorB;
							context.Color.A = particlesIterator[index].ColorA;
							// Emitter size inheritance
							context.Size.X = particlesIterator[index].SizeX;
							context.Size.Y = particlesIterator[index].SizeY;
							// Additional emitter properties
							context.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
							context.EmitCount = 0.0f;
							context.LifeTime = particlesIterator[index].LifeTime;
							context.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
							// Remove particle
							layer.ParticlesCount--;
							particlesIterator[index] = particlesIterator[layer.ParticlesCount];
						}
						else
						{
							// The reset offsets the time that ProcessLifeTime adds again when the
							// slot is rechecked, now against the new target keyframe. After a loop
							// restart, ElapsedTime was 0, so the recheck lands on 0.
							particlesIterator[index].ElapsedTime -= deltaSeconds;
						}
						// Running this slot again handles either the particle moved in from the
						// end or the same particle with its new target. A particle can cross
						// several keyframes in one frame before it is stepped once.
						index--;
					}
				}
				// Spawn emission particles
				var emitterContexts = layer.EmitterContexts;
				// The spawn ceiling is the smaller of ParticleLimit and Capacity. A negative
				// ParticleLimit wraps to a large uint and so falls back to Capacity.
				var limit = (uint)emitterDescription.ParticleLimit;
				if (limit > layer.Capacity) limit = (uint)layer.Capacity;
				for (var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
				{
					ref var emitterContext = ref emitterContexts[emitterIndex];
					// Burst particles spawn at the current emitter position (delta 0) and are not
					// advanced this frame. EmitParticleCount drops only per spawn, so particles
					// that did not fit wait for later frames.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit)
					{
						InitParticle(random, emitterDescription, ref emitterContext, origin, transform, particlesIterator + layer.ParticlesCount, 0.0f);
						// This sets the rates toward keyframe 1 before the particle is first
						// stepped.
						NextKeyFrame(random, emitterDescription, particlesIterator + layer.ParticlesCount);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				// Spawn continuous emission particles
				var emissionRate = emitterDescription.EmissionRate;
				if (emissionRate > 0.0f)
				{
					for (var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
					{
						ref var emitterContext = ref emitterContexts[emitterIndex];
						// ElapsedTime advances even outside the emission window. A Duration of -1
						// means the context never stops emitting on time.
						var elapsedTime = emitterContext.ElapsedTime += deltaSeconds;
						if (emitterDescription.Duration != -1.0f && elapsedTime > emitterDescription.Duration) continue;
						// The window is a fraction of the context's lifetime. For example, 0.1 and
						// 0.9 of 2 s allow emission from 0.2 s up to, but not including, 1.8 s.
						var startTimeInSeconds = emitterDescription.StartEmitTimePercent * emitterContext.LifeTime;
						var endTimeInSeconds = emitterDescription.EndEmitTimePercent * emitterContext.LifeTime;
						if (emitterContext.ElapsedTime >= startTimeInSeconds && emitterContext.ElapsedTime < endTimeInSeconds)
						{
							// EmissionRate acts as the seconds between particles, and EmitCount
							// carries the unspent remainder between frames. With a rate of 0.005,
							// a carried 0.002 and a 0.016 s frame, the total is 0.018 and yields
							// births at remaining times 0.013, 0.008 and 0.003.
							var emitCount = emitterContext.EmitCount + deltaSeconds;
							while (emitCount >= emissionRate && layer.ParticlesCount < limit)
							{
								emitCount -= emissionRate;
								// The remaining emitCount is how long ago within this frame the
								// particle was born. Divided by the frame length, it sets the
								// birth position along the emitter's path, and the same time then
								// ages and moves the particle.
								InitParticle(random, emitterDescription, ref emitterContext, origin, transform, particlesIterator + layer.ParticlesCount, emitCount * inverseDeltaSeconds);
								NextKeyFrame(random, emitterDescription, particlesIterator + layer.ParticlesCount);
								// A particle that would already pass its next keyframe start is
								// not counted, so its slot is overwritten by the next spawn.
								if (ProcessLifeTime(particlesIterator + layer.ParticlesCount, emitterDescription.KeyFrames, emitCount))
								{
									StepParticle(emitterDescription, particlesIterator + layer.ParticlesCount, emitCount);
									layer.ParticlesCount++;
								}
							}
							// If the particle limit stopped the loop, only the remainder is kept:
							// 0.018 with a rate of 0.005 keeps 0.003 rather than a backlog.
							if (emitCount >= emissionRate) emitCount %= emissionRate;
							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Process the time of existence for specified particle.
		/// </summary>
		/// <param name="particle">The particle to update life time process.</param>
		/// <param name="keyFrames">The keyframe with info how to process.</param>
		/// <param name="timeInSeconds">The time difference between previous step and current step in seconds.</param>
		/// <returns>False if the particle is in dying state, otherwise true.</returns>
		protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			// KeyFrameIndex names the target keyframe. With LifeTime 2 and StartTimePercent 0.5,
			// this returns true until ElapsedTime reaches 1.0 s.
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Update specified particle data.
		/// </summary>
		/// <param name="description">The emitter description.</param>
		/// <param name="particle">The particle to update.</param>
		/// <param name="timeInSeconds">The time difference between previous step and current step in seconds.</param>
		protected unsafe void StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
		{
			// The deltas are per-second rates set by NextKeyFrame, so each value changes linearly
			// with elapsed time.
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

			var radial = Vector2D.Zero;

			// A zero offset has no direction to normalize, so radial and tangential acceleration
			// are skipped there. The tangent (y, -x) is the radial direction turned a quarter
			// turn.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D.Normalize(in particle->Position, out var radialDirection);
				var tangential = new Vector2D(radialDirection.Y, -radialDirection.X);

				radialDirection.X *= particle->RadialAccel;
				radialDirection.Y *= particle->RadialAccel;

				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;

				radial.X = radialDirection.X + tangential.X;
				radial.Y = radialDirection.Y + tangential.Y;
			}

			radial.X += description.Gravity.X;
			radial.Y += description.Gravity.Y;

			// The pull toward MagneticPoint grows with distance from the particle's absolute
			// position, scaled by MagneticForce.
			var magDir = new Vector2D(description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X,
				description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

			Vector2D.Add(in radial, in magDir, out radial);

			// Air resistance is an acceleration opposite the velocity, proportional to its size.
			var airResistanceAccel = new Vector2D(-particle->Direction.X * description.AirResistance,
				-particle->Direction.Y * description.AirResistance);

			Vector2D.Add(in radial, in airResistanceAccel, out radial);

			particle->Direction.X += radial.X * timeInSeconds;
			particle->Direction.Y += radial.Y * timeInSeconds;

			// The exponent is the step length truncated to whole milliseconds, so 0.0167 s gives
			// 16.
			var viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
			particle->Direction.X *= viscosity;
			particle->Direction.Y *= viscosity;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind displaces the position directly and is not added to Direction, so it does not
			// build up in the velocity.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X; // Render position
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y; // Render position

			// The weight grows with the elapsed fraction of life. Elapsed 1 s of 2 s with
			// multiplier 1 gives 0.5. The blend touches only RenderPosition, never Position.
			var remainingLifeTimePercent = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, remainingLifeTimePercent, out particle->RenderPosition);
		}

		/// <summary>
		/// Update current keyframe of the particle.
		/// </summary>
		/// <param name="random">The random number generator.</param>
		/// <param name="emitter">The emitter with info how to update.</param>
		/// <param name="particle">The particle to update.</param>
		/// <returns>False if the next frame is last. True if not.</returns>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7848008* particle)
		{
			// On the last keyframe, looping restarts the timeline from keyframe 0 with elapsed
			// time reset; without loopback, or with no lifetime, nothing is changed.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f) return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}
			// The update flags come from the keyframe being left, and the target values come from
			// the keyframe being entered.
			ref var currentKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			var flags = currentKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			ref var keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// invDt is the inverse of the time left until the new keyframe starts. With LifeTime
			// 2, StartTimePercent 0.5 and ElapsedTime 0.2, it is 1 / 0.8 = 1.25.
			var invDt = 1.0f / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				var r = 1.0f - random.NextFloat() * 2.0f;
				var color = keyFrame.Color.R;
				// The rate is chosen so the channel reaches its randomized target exactly at the
				// keyframe start. ColorR going from 1 to 0 with invDt 1.25 gives -1.25 per second.
				// A cleared flag gives a zero rate, so the value holds.
				particle->DeltaColorR = (color + keyFrame.ColorVariance.R * r - particle->ColorR) * invDt;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				var r = 1.0f - random.NextFloat() * 2.0f;
				var color = keyFrame.Color.G;
				particle->DeltaColorG = (color + keyFrame.ColorVariance.G * r - particle->ColorG) * invDt;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				var r = 1.0f - random.NextFloat() * 2.0f;
				var color = keyFrame.Color.B;
				particle->DeltaColorB = (color + keyFrame.ColorVariance.B * r - particle->ColorB) * invDt;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				var r = 1.0f - random.NextFloat() * 2.0f;
				var color = keyFrame.Color.A;
				particle->DeltaColorA = (color + keyFrame.ColorVariance.A * r - particle->ColorA) * invDt;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				var r = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * r - particle->SizeX) * invDt;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}
			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				var r = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (keyFrame.Size.Y + keyFrame.SizeVariance.Y * r - particle->SizeY) * invDt;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}

			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				var r = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (keyFrame.Rotate + keyFrame.RotateVariance * r - particle->Rotate) * invDt;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			// One sample is drawn whether or not the Frame flag is set, so later random draws do
			// not shift with the flag.
			var r2 = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * r2 - particle->Frame) * invDt;
			}
			else
			{
				// Without the flag, FrameSpeed is redrawn from the emitter's speed and variance
				// instead of aiming at a keyframe frame.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r2;
			}
			return true;
		}
	}
}
