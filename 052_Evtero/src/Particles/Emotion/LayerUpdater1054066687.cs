/*
 * Advances one particle layer each frame and spawns its new particles; each live particle also
 * drives an emitter context in a birth layer, and leaves a new context in a death layer when it
 * expires. Update converts the frame time to seconds and steps live particles with ProcessLifeTime
 * and StepParticle. When a key-frame segment ends, it calls NextKeyFrame to set per-second rates
 * toward the next key frame, or retires the particle. It then fills free slots, first from each
 * context's pending initial count and then at the emission rate, calling InitParticle followed by
 * NextKeyFrame. Particles live in the layer's byte buffer viewed as Particle13877320 records, and
 * a removal moves the last record into the freed slot.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Updater specialised for the Particle13877320 record layout; all per-particle state is read
	/// and written through raw pointers into the layer's buffer.
	/// </summary>
	public unsafe class LayerUpdater1054066687 : LayerUpdater
	{
		public override int ParticleSize
		{
			// Byte stride of one record; Update reinterprets layer.ParticlesData as an array of
			// this struct, so the buffer must hold whole records.
			get { return sizeof(Particle13877320); }
		}

		/// <summary>
		/// Fills a fresh record from the emitter's base values plus random variance. delta here is
		/// a fraction from 0 to 1 that places the particle back along the context's last movement,
		/// not a time step.
		/// </summary>
		protected void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
		{
			float random1;
			
			// life time
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random1;
			
			// current frame
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;
			
			// position
			Vector2D prevEmitPosition = default;
			// EmitPosition = Position + (PrevPosition - Position) * delta. For example, delta 0.25
			// puts the particle a quarter of the way back toward where the context was on the
			// previous update, so particles spawned within one frame spread along the path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevEmitPosition);
			Vector2D.Multiply(in prevEmitPosition, delta, out prevEmitPosition);
			Vector2D.Add(in emitterContext.Position, in prevEmitPosition, out particle->EmitPosition);
			
			// relative position
			Vector2D random2, 
				rawPos;
			
			// The emitter's shape function supplies the base offset, before variance and the
			// emitter-versus-origin offset are added.
			emitter.Function.Function(random, emitter, out rawPos);
			
			// position variance
			random2.X = random.NextFloat();
			// random2 is kept after this step because the colour-mask lookup below reuses the same
			// two draws, which ties the sampled mask pixel to the position jitter.
			rawPos.X += (random2.X * 2 - 1) * emitter.PositionVariance.X;
			rawPos.X += emitter.EmitterPosition.X - origin.X;
			random2.Y = random.NextFloat();
			rawPos.Y += (random2.Y * 2 - 1) * emitter.PositionVariance.Y;
			rawPos.Y += emitter.EmitterPosition.Y - origin.Y;

			// rotate pos
			particle->Position.X = transform.A * rawPos.X + transform.B * rawPos.Y;
			particle->Position.Y = transform.C * rawPos.X + transform.D * rawPos.Y;
			
			// infer render position (used for rendering particle)
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			// direction
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			
			float cos, sin;
			// The angle is in degrees and converted to radians. The unit vector is then scaled by
			// speed, so Direction holds velocity in units per second.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * random1), out cos, out sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;
			
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			float of = emitter.Speed + emitter.SpeedVariance * random1;
			particle->Direction.X *= of;
			particle->Direction.Y *= of;

			// radial accel
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random1;
			
			// tangential accel
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random1;

			// speed inheritance
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			/* sample color mask */
			int u = (int)(random2.X * (emitter.ColorMaskImageSize.Width - 1));
			int v = (int)(random2.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* p = (uint*)emitter.ColorMaskImage;
			p += u + v * emitter.ColorMaskImageSize.Width;
			// The stored pixel is big-endian and is converted to the platform order before
			// unpacking to float channels.
			Color color = Color.BigEndianToPlatformEndian(*p);
			ColorF colorf = ColorF.From(in color);
			
			// color
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			// The mask channel is saved on the particle because NextKeyFrame multiplies every
			// later key-frame colour target by it.
			particle->ColorMaskR = colorf.R;
			particle->ColorR *= colorf.R;
			// Linear blend with the context colour. With ColorInheritance 0.25, the result is 75%
			// mask-tinted key-frame colour and 25% parent colour, before the variance is added.
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * random1;
			
			// color
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorf.G;
			particle->ColorG *= colorf.G;
			particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * random1;
			
			// color
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorf.B;
			particle->ColorB *= colorf.B;
			particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * random1;
			
			// color
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorf.A;
			particle->ColorA *= colorf.A;
			particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * random1;
			
			// size
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * random1;
			// RenderSizeX mirrors SizeX; StepParticle keeps the two equal after each size change.
			particle->RenderSizeX = particle->SizeX;

			// frame
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * random1;
			
			// frame speed
			random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random1;
		}
		
		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			// frameTime is in milliseconds; for example, 16 ms gives delta 0.016 s.
			float delta = frameTime * .001f;
			// Used to turn leftover emission time into the 0 to 1 spawn fraction passed to
			// InitParticle.
			float invDelta = 1 / delta;
				
			fixed (byte* particlesPtr = layer.ParticlesData)
			{
				Particle13877320* particles = (Particle13877320*)particlesPtr;

				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;
				Emitter emitter = layer.Emitter;

				/* update alive particles */
				for (int j = 0; j < layer.ParticlesCount; ++j)
				{
					// True while the particle is still before the start of its current target key
					// frame; only then is it integrated for this frame.
					if (ProcessLifeTime(&particles[j], emitter.KeyFrames, delta))
						StepParticle(emitter, &particles[j], delta);
					else
					{
						// The segment has ended. NextKeyFrame either sets rates toward the
						// following key frame or returns false, which ends the particle.
						if (!NextKeyFrame(random, emitter, &particles[j]))
						{
							birthLayer.RemoveEmitter(j);

							{
								// The dying particle's final position, velocity, colour, size and
								// lifetime seed a new emitter context in the death layer, which
								// then emits that layer's initial particle count.
								ref var deadEmitter = ref deathLayer.AddEmitter();
								deadEmitter.Position = particles[j].RenderPosition;
								deadEmitter.PrevPosition = deadEmitter.Position;
								deadEmitter.Direction = particles[j].Direction;
								deadEmitter.Color.R = particles[j].ColorR;
								deadEmitter.Color.G = particles[j].ColorG;
								deadEmitter.Color.B = particles[j].ColorB;
								deadEmitter.Color.A = particles[j].ColorA;
								deadEmitter.Size.X = particles[j].SizeX;
								deadEmitter.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
								deadEmitter.EmitCount = 0;
								deadEmitter.LifeTime = particles[j].LifeTime;
								// A context that fails the probability roll gets float.MinValue
								// elapsed time, so adding frame deltas never brings it inside a
								// non-negative start/end emission window.
								deadEmitter.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0 : float.MinValue;
							}

							/* remove particle */
							--layer.ParticlesCount;
							// Swap-remove: the last record fills slot j, so order is not kept. The
							// --j below then processes the moved record in this same pass.
							particles[j] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes this frame's time, because the --j retry calls
							// ProcessLifeTime on the same particle again and would otherwise count
							// delta twice.
							particles[j].ElapsedTime -= delta;
						}

						// Re-runs index j, either for the record moved into it or for the same
						// particle in its new segment.
						--j;
						continue;
					}

					/* general */
					{
						// Context j in the birth layer follows particle j. PrevPosition is shifted
						// before Position is overwritten, so the child layer can interpolate
						// spawns along this frame's motion.
						ref var emitterContext = ref birthLayer.EmitterContexts[j];
						emitterContext.PrevPosition = emitterContext.Position;
						emitterContext.Position = particles[j].RenderPosition;
						emitterContext.Direction = particles[j].Direction;
						emitterContext.Color.R = particles[j].ColorR;
						emitterContext.Color.G = particles[j].ColorG;
						emitterContext.Color.B = particles[j].ColorB;
						emitterContext.Color.A = particles[j].ColorA;
						emitterContext.Size.X = particles[j].SizeX;
					}
				}

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// A negative ParticleLimit becomes a large unsigned value and is then capped by
				// Capacity; the smaller of the two always bounds spawning.
				uint maxParticleCount = (uint)emitter.ParticleLimit;
				if (maxParticleCount > layer.Capacity)
					maxParticleCount = layer.Capacity;

				/* handle initial particle emit */
				for (int i = 0; i < layer.EmittersCount; ++i)
				{
					ref var emitterContext = ref emitterContexts[i];

					// Pending initial particles drain as far as capacity allows. EmitParticleCount
					// only drops per spawned particle, so any remainder is retried on later
					// frames.
					while (emitterContext.EmitParticleCount > 0 &&
					       layer.ParticlesCount < maxParticleCount)
					{
						InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
						// Sets the rates toward key frame 1 immediately, so the new particle
						// starts changing on its first step.
						NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

						/* add emitter replica */
						{
							// Each new particle gets a matching birth-layer context, seeded from
							// the particle's state, that mirrors it while it lives.
							ref var birtEmitter = ref birthLayer.AddEmitter();
							birtEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
							birtEmitter.PrevPosition = birtEmitter.Position;
							birtEmitter.Direction = particles[layer.ParticlesCount].Direction;
							birtEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
							birtEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
							birtEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
							birtEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
							birtEmitter.Size.X = particles[layer.ParticlesCount].SizeX;
							birtEmitter.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
							birtEmitter.EmitCount = 0;
							birtEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
							birtEmitter.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0 : float.MinValue;
						}
						

						/* increase alive particle's count */
						++layer.ParticlesCount;
						--emitterContext.EmitParticleCount;
					}
				}

				/* handle generic particle emit */
				float emissionPerSecond = emitter.EmissionRate;
				if (emissionPerSecond > 0)
				{
					for (int i = 0; i < layer.EmittersCount; ++i)
					{
						ref var emitterContext = ref emitterContexts[i];
						// The context's elapsed time is advanced first; the duration check and the
						// emission window both use the updated value.
						float elapsedTime = emitterContext.ElapsedTime += delta;

						// A Duration of -1 skips the limit; otherwise a context stops emitting
						// once its elapsed time passes Duration.
						if (emitter.Duration != -1 && elapsedTime > emitter.Duration)
							continue;

						// The window is given as fractions of the context's lifetime. For example,
						// percents 0.1 and 0.5 with lifetime 4 allow emission from 0.4 s up to 2
						// s.
						float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
						float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

						if ((emitterContext.ElapsedTime >= startEmitTime) && (emitterContext.ElapsedTime < endEmitTime))
						{
							// EmitCount accumulates seconds, and one particle is spawned per
							// EmissionRate seconds. With rate 0.01 and 0.025 s accumulated, two
							// particles spawn and 0.005 s carries over.
							float emitCount = emitterContext.EmitCount + delta;

							while (emitCount >= emissionPerSecond &&
							       layer.ParticlesCount < maxParticleCount)
							{
								emitCount -= emissionPerSecond;

								// After the subtraction, emitCount is how long ago this particle
								// was born within the frame. emitCount * invDelta turns that into
								// the 0 to 1 fraction for placing the particle along the context's
								// path.
								InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * invDelta);
								NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

								// Ages the new particle by its time since birth. If that already
								// passes its first segment, ParticlesCount is not incremented and
								// the next iteration overwrites the slot.
								if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emitCount))
								{
									ref var birtEmitter = ref birthLayer.AddEmitter();
									// PrevPosition is captured before the catch-up step and
									// Position after it, so the new birth context starts with a
									// motion segment.
									birtEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

									StepParticle(emitter, &particles[layer.ParticlesCount], emitCount);

									birtEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
									birtEmitter.Direction = particles[layer.ParticlesCount].Direction;
									birtEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
									birtEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
									birtEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
									birtEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
									birtEmitter.Size.X = particles[layer.ParticlesCount].SizeX;
									birtEmitter.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
									birtEmitter.EmitCount = emitCount - delta;
									birtEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
									birtEmitter.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0 : float.MinValue;
									
									++layer.ParticlesCount;
								}
							}
							
							// Reached when capacity stopped the loop; the backlog is reduced below
							// one interval so it cannot pile up across frames.
							if (emitCount >= emissionPerSecond)
								emitCount %= emissionPerSecond;

							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the time step, then tests it against the start time of the key frame currently
		/// targeted. KeyFrameIndex already points at the next key frame once NextKeyFrame has run.
		/// </summary>
		protected bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			// For example, StartTimePercent 0.5 and LifeTime 2 end the segment once ElapsedTime
			// reaches 1 s.
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Explicit integration for one time step: linear colour, size and frame changes from the
		/// per-second rates, then forces, velocity, position and blend.
		/// </summary>
		protected void StepParticle(Emitter description, Particle13877320* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			// compute acceleration
			Vector2D accel = Vector2D.Zero;
			{
				// Radial and tangential forces need a direction away from the emit point, so they
				// are skipped when the offset is exactly zero, where normalising has no direction.
				if (particle->Position.X != 0 || particle->Position.Y != 0)
				{
					Vector2D normalDirection = default;

					Vector2D.Normalize(in particle->Position, out normalDirection);

					// (Y, -X) is the normal rotated by a quarter turn, giving a force
					// perpendicular to the radial one.
					Vector2D radial = normalDirection,
					         tangential = new Vector2D(normalDirection.Y, -normalDirection.X);
					
					radial.X *= particle->RadialAccel;
					radial.Y *= particle->RadialAccel;

					tangential.X *= particle->TangentialAccel;
					tangential.Y *= particle->TangentialAccel;
					
					accel.X = radial.X + tangential.X;
					accel.Y = radial.Y + tangential.Y;
				}
			}
			
			accel.X += description.Gravity.X;
			accel.Y += description.Gravity.Y;

			Vector2D magneticPointAccel,
				magneticPointPosition;
			// The pull toward MagneticPoint grows in proportion to the particle's distance from
			// it, in emitter space (emit position plus offset).
			magneticPointPosition.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X);
			magneticPointPosition.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y);
			magneticPointAccel.X = magneticPointPosition.X * description.MagneticForce;
			magneticPointAccel.Y = magneticPointPosition.Y * description.MagneticForce;
			Vector2D.Add(in accel, in magneticPointAccel, out accel);

			// Drag opposes the current velocity, in proportion to AirResistance.
			Vector2D airResistanceAccel = particle->Direction;
			airResistanceAccel.X = -airResistanceAccel.X * description.AirResistance;
			airResistanceAccel.Y = -airResistanceAccel.Y * description.AirResistance;
			Vector2D.Add(in accel, in airResistanceAccel, out accel);
			
			// adjust velocity and position
			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;
		
			// viscosity
			float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
			particle->Direction.X *= viscosity;
			particle->Direction.Y *= viscosity;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
		
			// wind
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;

			// update render position
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			// blend
			float blendPercent = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendPercent, out particle->RenderPosition);
		}
		
		/// <summary>
		/// Moves the particle to its next segment and computes per-second rates that reach the next
		/// key frame's randomised targets by that key frame's start time.
		/// </summary>
		protected bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle13877320* particle)
		{
			// At the last key frame, loopback restarts at frame 0 with the time reset; without it,
			// or with no lifetime, the particle has no further segment.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
					return false;
				
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			var current = emitter.KeyFrames[particle->KeyFrameIndex];
			ParticlesFlags flags = current.UpdateFlags;
			
			// After this increment the index names the target key frame, which ProcessLifeTime
			// then compares against.
			++particle->KeyFrameIndex;
			
			var next = emitter.KeyFrames[particle->KeyFrameIndex];
			// Reciprocal of the seconds left until the target key frame. For example, start 0.5
			// with LifeTime 2 and ElapsedTime 0.2 gives 1 / 0.8 = 1.25, so a red channel going
			// from 0.2 to 1.0 changes by 1.0 per second.
			float invTimeInSeconds = 1 / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			
			// color r
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				float random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
				// Colour targets are tinted by the mask channel sampled at spawn, matching the
				// tint applied to the first key frame in InitParticle.
				float colorR = next.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (colorR + next.ColorVariance.R * random1 - particle->ColorR) * invTimeInSeconds;
			}
			else
				particle->DeltaColorR = 0;
			
			// color g
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				float random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
				float colorG = next.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (colorG + next.ColorVariance.G * random1 - particle->ColorG) * invTimeInSeconds;
			}
			else
				particle->DeltaColorG = 0;

			// color b
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				float random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
				float colorB = next.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (colorB + next.ColorVariance.B * random1 - particle->ColorB) * invTimeInSeconds;
			}
			else
				particle->DeltaColorB = 0;

			// color a
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				float random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
				float colorA = next.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (colorA + next.ColorVariance.A * random1 - particle->ColorA) * invTimeInSeconds;
			}
			else
				particle->DeltaColorA = 0;
			
			// size
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				float random1 = 1 - random.NextFloat() * 2; /* [-1 , 1] */
				particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * random1 - particle->SizeX) * invTimeInSeconds;
			}
			else
				particle->DeltaSizeX = 0;

			// frame
			float randomFrame = 1 - random.NextFloat() * 2; /* [-1 , 1] */
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (next.Frame + next.FrameVariance * randomFrame - particle->Frame) * invTimeInSeconds;
			}
			else
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFrame;
			
			return true;
		}
	}
}
