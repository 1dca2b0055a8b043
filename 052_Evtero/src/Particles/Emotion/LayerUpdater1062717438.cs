/*
 * Runs one kind of 2D particle layer. Each Update ages and moves the live particles, turns expired
 * ones into emitter contexts on the death layer, and then spawns new particles from each of the
 * layer's emitter contexts. Particles are raw structs in the layer's byte buffer, reached through
 * a fixed pointer. A particle's life is split into key frame segments: NextKeyFrame sets
 * per-second deltas toward the next key frame, ProcessLifeTime reports whether that key frame's
 * start time is still ahead, and StepParticle integrates the deltas and forces. A new particle
 * needs NextKeyFrame after InitParticle, because only NextKeyFrame sets the deltas.
 */
using System;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1062717438
		: LayerUpdater
	{
		/// <summary>
		/// Update reads the layer's byte buffer as an array of this struct, so this size is the
		/// stride of one particle.
		/// </summary>
		public override unsafe int ParticleSize => sizeof( Particle5750856 );

		/// <summary>
		/// Fills a new particle from the emitter settings. delta is a fraction of the frame: 0
		/// places it at the context's current position and 1 at its previous position, so particles
		/// emitted earlier in a frame trail back along the context's path.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
		{
			float t;
			Vector2D s;
			Vector2D v;

			// If NextFloat returns 0 to 1, t falls in -1 to 1, so each varied property lands
			// within base plus or minus variance. For example, LifeTime 2 with variance 0.5 gives
			// 1.5 to 2.5.
			t = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime		= emitter.LifeTime + emitter.LifeTimeVariance * t;
			particle->KeyFrameIndex	= 0;
			particle->ElapsedTime	= 0.0f;

			// This is the vector from the current position back to the previous one, scaled by
			// delta, so delta 0.5 puts EmitPosition halfway between them.
			v.X = emitterContext.PrevPosition.X - emitterContext.Position.X;
			v.Y = emitterContext.PrevPosition.Y - emitterContext.Position.Y;

			v.X *= delta;
			v.Y *= delta;

			particle->EmitPosition.X = emitterContext.Position.X + v.X;
			particle->EmitPosition.Y = emitterContext.Position.Y + v.Y;

			// The emitter's function writes a base offset into v, which is then jittered by
			// PositionVariance and shifted by the emitter position relative to origin.
			emitter.Function.Function( random, emitter, out v );

			s.X = random.NextFloat();

			v.X += (s.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			v.X += emitter.EmitterPosition.X - origin.X;

			s.Y = random.NextFloat();

			v.Y += (s.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			v.Y += emitter.EmitterPosition.Y - origin.Y;

			// Position is an offset from EmitPosition passed through the 2x2 part of transform.
			// EmitPosition itself is not transformed.
			particle->Position.X = transform.A * v.X + transform.B * v.Y;
			particle->Position.Y = transform.C * v.X + transform.D * v.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			t = 1.0f - random.NextFloat() * 2.0f;

			// Angle is in degrees. The unit direction goes through the same matrix as the offset
			// and is then scaled by the varied speed to become the velocity.
			MathHelper.CosSin( MathHelper.ToRadians( emitter.Angle + emitter.AngleVariance * t ), out float cos, out float sin );

			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;

			t = 1.0f - random.NextFloat() * 2.0f;

			float speed = emitter.Speed + emitter.SpeedVariance * t;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			t = 1.0f - random.NextFloat() * 2.0f;

			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;

			t = 1.0f - random.NextFloat() * 2.0f;

			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;

			// This adds part of the context's own direction, so particles from a moving context
			// carry its motion.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			t = 1.0f - random.NextFloat() * 2.0f;

			// Each channel starts at key frame 0's value, is blended toward the context's color by
			// ColorInheritance, and is then jittered. For example, key 1.0, context 0.2 and
			// inheritance 0.25 give 0.8 plus variance times t.
			particle->ColorR  =            emitter.KeyFrames[ 0 ].Color.R;
			particle->ColorR  = particle->ColorR  * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR +=            emitter.KeyFrames[ 0 ].ColorVariance.R * t;

			t = 1.0f - random.NextFloat() * 2.0f;

			particle->ColorG  =            emitter.KeyFrames[ 0 ].Color.G;
			particle->ColorG  = particle->ColorG  * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG +=            emitter.KeyFrames[ 0 ].ColorVariance.G * t;

			t = 1.0f - random.NextFloat() * 2.0f;

			particle->ColorB  =            emitter.KeyFrames[ 0 ].Color.B;
			particle->ColorB  = particle->ColorB  * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB +=            emitter.KeyFrames[ 0 ].ColorVariance.B * t;

			t = 1.0f - random.NextFloat() * 2.0f;

			particle->ColorA  =            emitter.KeyFrames[ 0 ].Color.A;
			particle->ColorA  = particle->ColorA  * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA +=            emitter.KeyFrames[ 0 ].ColorVariance.A * t;

			t = 1.0f - random.NextFloat() * 2.0f;

			particle->SizeX  =            emitter.KeyFrames[ 0 ].Size.X;
			particle->SizeX  = particle->SizeX  * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX +=            emitter.KeyFrames[ 0 ].SizeVariance.X * t;
			// RenderSizeX is the size that turbulence alters, so it starts equal to SizeX.
			particle->RenderSizeX = particle->SizeX;

			t = 1.0f - random.NextFloat() * 2.0f;

			particle->Rotate = emitter.KeyFrames[ 0 ].Rotate + emitter.KeyFrames[ 0 ].RotateVariance * t;

			t = 1.0f - random.NextFloat() * 2.0f;

			particle->Frame = emitter.KeyFrames[ 0 ].Frame + emitter.KeyFrames[ 0 ].FrameVariance * t;

			t = 1.0f - random.NextFloat() * 2.0f;

			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
		}

		/// <summary>
		/// frameTime is in milliseconds. Live particles are handled first, then burst and rate
		/// emission append new particles after them, up to the limit.
		/// </summary>
		public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
		{
			float		timeInSeconds;
			float		frameSpeed;

			timeInSeconds	= frameTime * 0.001f;
			// This turns a time within the frame into the fraction that InitParticle uses to
			// interpolate the spawn position.
			frameSpeed		= 1.0f / timeInSeconds;

			fixed( byte* particlesBuffer = layer.ParticlesData )
			{
				var		particles		= (Particle5750856*) particlesBuffer;
				Layer	deathLayer		= layer.DeathLayer;
				Emitter	emitter			= layer.Emitter;
				EmitterContext[]	emitterContexts;
				uint	particlesLimit;
				float	emissionRate;

				for( int l = 0; l < layer.ParticlesCount; l++ )
				{
					// Until the particle reaches its target key frame, it is only stepped.
					if( ProcessLifeTime( &particles[ l ], emitter.KeyFrames, timeInSeconds ) )
					{
						StepParticle( emitter, &particles[ l ], timeInSeconds );
					}
					else
					{
						// A false result means the particle has expired: its final state seeds a
						// new context on the death layer and the particle is removed.
						if( ! NextKeyFrame( random, emitter, &particles[ l ] ) )
						{
							ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

							emitterContext.Position		= particles[ l ].RenderPosition;
							emitterContext.PrevPosition	= emitterContext.Position;
							emitterContext.Direction	= particles[ l ].Direction;
							emitterContext.Color.R		= particles[ l ].ColorR;
							emitterContext.Color.G		= particles[ l ].ColorG;
							emitterContext.Color.B		= particles[ l ].ColorB;
							emitterContext.Color.A		= particles[ l ].ColorA;
							emitterContext.Size.X		= particles[ l ].SizeX;

							emitterContext.EmitParticleCount	= deathLayer.Emitter.InitialParticleCount;
							emitterContext.EmitCount			= 0;
							emitterContext.LifeTime				= particles[ l ].LifeTime;

							// When this test fails, ElapsedTime becomes float.MinValue, which
							// keeps the context before its emission window, so it never emits by
							// rate. Its burst count is still emitted.
							emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

							// This is a swap-remove: the last particle moves into this slot. If
							// this was already the last slot, it copies onto itself and the loop
							// ends.
							layer.ParticlesCount--;

							particles[ l ] = particles[ layer.ParticlesCount ];
						}
						else
						{
							// The particle now targets a later key frame. This undoes the step
							// that ProcessLifeTime will add again when the slot is revisited;
							// after a loopback, ElapsedTime therefore returns to 0.
							particles[l].ElapsedTime -= timeInSeconds;
						}

						// The loop revisits slot l, so the moved-in particle, or the same particle
						// with its new key frame, is still handled in this update.
						l--;
					}
				}

				emitterContexts		= layer.EmitterContexts;
				particlesLimit		= (uint) emitter.ParticleLimit;

				// The limit is clamped so particles are never written past the layer's capacity.
				if( particlesLimit > layer.Capacity )
				{
					particlesLimit = layer.Capacity;
				}

				// Init emit count
				for( int e = 0; e < layer.EmittersCount; e++ )
				{
					ref EmitterContext emitterContext = ref emitterContexts[ e ];

					// Burst: each context's pending EmitParticleCount is emitted at once at its
					// current position. Whatever the limit blocks stays pending for a later
					// update.
					while( emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit )
					{
						InitParticle( random, emitter, ref emitterContext, origin, transform, &particles[ layer.ParticlesCount ], 0 );
						// Burst particles get deltas toward key frame 1 but are not aged or
						// stepped until the next update.
						NextKeyFrame( random, emitter, &particles[ layer.ParticlesCount ] );
						layer.ParticlesCount++;
						--emitterContext.EmitParticleCount;
					}
				}

				// EmissionRate is the time in seconds between two emitted particles; a value of 0
				// or less turns rate emission off.
				emissionRate = emitter.EmissionRate;

				if( emissionRate > 0.0f )
				{
					for( int e = 0; e < layer.EmittersCount; e++ )
					{
						ref EmitterContext emitterContext		= ref emitterContexts[ e ];
						// The context's clock advances before the checks below, so it keeps
						// running outside its window, while EmitCount changes only when the checks
						// pass.
						float totalElapsedTime					= emitterContext.ElapsedTime += timeInSeconds;

						if( emitter.Duration != -1.0f && totalElapsedTime > emitter.Duration )
						{
							continue;
						}

						// The emission window is a fraction of the context's LifeTime. For
						// example, LifeTime 2 with 0.25 and 0.75 emits only between 0.5 and 1.5
						// seconds.
						float calcStartEmitTime		= emitter.StartEmitTimePercent * emitterContext.LifeTime;
						float calcEndEmitTime		= emitter.EndEmitTimePercent   * emitterContext.LifeTime;

						if( emitterContext.ElapsedTime < calcStartEmitTime || emitterContext.ElapsedTime >= calcEndEmitTime )
						{
							continue;
						}

						// EmitCount holds time carried over from the last update. For example,
						// leftover 0.002, step 0.016 and rate 0.005 give 0.018, then particles at
						// 0.013, 0.008 and 0.003, and 0.003 is kept.
						float time = emitterContext.EmitCount + timeInSeconds;

						while( time >= emissionRate && layer.ParticlesCount < particlesLimit )
						{
							// Once the interval is subtracted, time is how long ago in this frame
							// the particle was born. It sets the spawn fraction (0.013 / 0.016 ≈
							// 0.81) and the age the particle is advanced by.
							time -= emissionRate;

							InitParticle( random, emitter, ref emitterContext, origin, transform, &particles[ layer.ParticlesCount ], time * frameSpeed );
							NextKeyFrame( random, emitter, &particles[ layer.ParticlesCount ] );

							// A particle already past its first target key frame is not counted,
							// so the next particle overwrites its slot.
							if( ProcessLifeTime( &particles[ layer.ParticlesCount ], emitter.KeyFrames, time ) )
							{
								StepParticle( emitter, &particles[ layer.ParticlesCount ], time );
								layer.ParticlesCount++;
							}
						}

						// This is reached only when the limit stopped the loop; the backlog is cut
						// below one interval so it does not burst out once room frees up.
						if( time >= emissionRate )
						{
							time %= emissionRate;
						}

						emitterContext.EmitCount = time;
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and reports whether it is still before the start time of its target
		/// key frame, the one KeyFrameIndex points at after NextKeyFrame. For example,
		/// StartTimePercent 0.5 of a 2 second life gives true until 1 second.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[ particle->KeyFrameIndex ].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Advances one particle by explicit Euler steps: first the property deltas, then forces
		/// into Direction, then Direction and wind into Position, and last the render-only effects
		/// on RenderPosition and RenderSizeX.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;

			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame  += timeInSeconds * particle->FrameSpeed;

			Vector2D accel = Vector2D.Zero;

			// Radial and tangential acceleration use the direction from EmitPosition to the
			// particle; at zero offset there is no direction, so both are skipped.
			if( particle->Position.X != 0.0f || particle->Position.Y != 0.0f )
			{
				Vector2D normalized = default;

				Vector2D.Normalize( in particle->Position, out normalized );

				// (y, -x) is the radial direction turned a quarter turn, so tangential
				// acceleration pushes the particle around its emit point.
				Vector2D perpendicular = new Vector2D( normalized.Y, -normalized.X );

				normalized.X *= particle->RadialAccel;
				normalized.Y *= particle->RadialAccel;

				perpendicular.X *= particle->TangentialAccel;
				perpendicular.Y *= particle->TangentialAccel;

				accel.X = normalized.X + perpendicular.X;
				accel.Y = normalized.Y + perpendicular.Y;
			}

			accel.X += description.Gravity.X;
			accel.Y += description.Gravity.Y;

			// This pull toward MagneticPoint grows with the distance from the particle's position
			// before this step.
			Vector2D magnetVector = new Vector2D
			(
				( description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X ) * description.MagneticForce,
				( description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y ) * description.MagneticForce
			);

			Vector2D.Add( in accel, in magnetVector, out accel );

			Vector2D airResistanceVector = new Vector2D
			(
				-particle->Direction.X * description.AirResistance,
				-particle->Direction.Y * description.AirResistance
			);

			Vector2D.Add( in accel, in airResistanceVector, out accel );

			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;

			// Viscosity is raised to the whole number of milliseconds in the step, with the
			// fraction dropped. For example, 0.99 over 16.7 ms uses exponent 16.
			float viscosity = MathHelper.Power( description.Viscosity, (int) ( timeInSeconds * 1000.0f ) );

			particle->Direction.X *= viscosity;
			particle->Direction.Y *= viscosity;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Wind moves Position directly and never enters Direction, so viscosity and air
			// resistance do not damp it.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// blendDelta grows with age; for example, half the lifetime with multiplier 1 gives
			// 0.5 for mixing toward BlendPosition.
			float blendDelta = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;

			Vector2D.Mix( in particle->RenderPosition, in description.BlendPosition, blendDelta, out particle->RenderPosition );

			// Maps RenderPosition into 0 to 1 coordinates of TurbulenceArea; outside that area no
			// turbulence applies.
			Vector2D normalizedPos = new Vector2D
			(
				( particle->RenderPosition.X - description.TurbulenceArea.X ) / description.TurbulenceArea.Width,
				( particle->RenderPosition.Y - description.TurbulenceArea.Y ) / description.TurbulenceArea.Height
			);
			
			if( normalizedPos.X >= 0.0f && normalizedPos.Y >= 0.0f && normalizedPos.X < 1.0f && normalizedPos.Y < 1.0f )
			{
				// Turbulence fades in from nothing to full strength over TurbulenceFadeInTime of
				// the particle's age.
				float fadeScale = particle->ElapsedTime / description.TurbulenceFadeInTime;

				if( fadeScale > 1.0f )
				{
					fadeScale = 1.0f;
				}

				byte* data = (byte*) description.TurbulenceMapImage;

				// The map is read as one byte per texel, row by row, at column plus row times
				// width. noiseY samples with the two coordinates swapped, so the two axes get
				// different values.
				float noiseX = data[ (int) ( normalizedPos.X * description.TurbulenceMapImageSize.Width  ) + (int) ( normalizedPos.Y * description.TurbulenceMapImageSize.Height ) * description.TurbulenceMapImageSize.Width  ];
				float noiseY = data[ (int) ( normalizedPos.Y * description.TurbulenceMapImageSize.Width  ) + (int) ( normalizedPos.X * description.TurbulenceMapImageSize.Height ) * description.TurbulenceMapImageSize.Width  ];

				noiseX *= ( 1.0f / 255.0f );
				noiseY *= ( 1.0f / 255.0f );

				// A byte from 0 to 255 becomes -1 to 1; for example, 191 gives about 0.5.
				normalizedPos.X = noiseX * 2.0f - 1.0f;
				normalizedPos.Y = noiseY * 2.0f - 1.0f;

				Vector2D.Multiply( in normalizedPos, description.TurbulenceAffectPosition * fadeScale, out normalizedPos );
				// The offset goes only into RenderPosition, which is rebuilt from Position each
				// step, so turbulence does not accumulate.
				Vector2D.Add( in particle->RenderPosition, in normalizedPos, out particle->RenderPosition );

				float turbulenceAffectSize = description.TurbulenceAffectSize * fadeScale;

				// noiseX is still 0 to 1 here and gets the same -1 to 1 mapping for the size
				// change.
				noiseX = noiseX * 2.0f - 1.0f;
				noiseX *= turbulenceAffectSize;

				particle->RenderSizeX += noiseX;

				if( particle->RenderSizeX < 0.0f )
				{
					particle->RenderSizeX = 0.0f;
				}
			}
		}

		/// <summary>
		/// Moves the particle into its next key frame segment and sets per-second deltas, so each
		/// flagged property reaches the new key frame's varied value at that key frame's start
		/// time. Returns false only when the particle has expired.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5750856* particle)
		{
			// At the last key frame the particle either expires or, with Loopback set, restarts
			// from key frame 0 with its clock reset. A particle with no lifetime expires even with
			// Loopback.
			if( particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1 )
			{
				if( ! emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f )
				{
					return false;
				}

				particle->KeyFrameIndex	= 0;
				particle->ElapsedTime	= 0.0f;
			}

			KeyFrame2 prevKeyFrame = emitter.KeyFrames[ particle->KeyFrameIndex ];

			// The flags come from the key frame being left, so they choose which properties change
			// during the segment that starts there.
			ParticlesFlags flags = prevKeyFrame.UpdateFlags;

			particle->KeyFrameIndex++;

			KeyFrame2 keyFrame = emitter.KeyFrames[ particle->KeyFrameIndex ];

			// deltaTime is one over the time left to the new key frame. For example, LifeTime 2,
			// StartTimePercent 0.5 and ElapsedTime 0.2 leave 0.8 s, so a color going from 0.6 to
			// 1.0 gets 0.5 per second.
			float deltaTime = 1.0f / ( ( keyFrame.StartTimePercent * particle->LifeTime ) - particle->ElapsedTime );
			float t;

			if( ( flags & ParticlesFlags.ColorR ) != 0 )
			{
				t = 1.0f - random.NextFloat() * 2.0f;

				float particleR = keyFrame.Color.R;

				particle->DeltaColorR = ( particleR + keyFrame.ColorVariance.R * t - particle->ColorR ) * deltaTime;
			}
			else
			{
				// Unflagged properties hold their value over this segment.
				particle->DeltaColorR = 0.0f;
			}

			if( ( flags & ParticlesFlags.ColorG ) != 0 )
			{
				t = 1.0f - random.NextFloat() * 2.0f;

				float particleG = keyFrame.Color.G;

				particle->DeltaColorG = ( particleG + keyFrame.ColorVariance.G * t - particle->ColorG ) * deltaTime;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}

			if( ( flags & ParticlesFlags.ColorB ) != 0 )
			{
				t = 1.0f - random.NextFloat() * 2.0f;

				float particleB = keyFrame.Color.B;

				particle->DeltaColorB = ( particleB + keyFrame.ColorVariance.B * t - particle->ColorB ) * deltaTime;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			if( ( flags & ParticlesFlags.ColorA ) != 0 )
			{
				t = 1.0f - random.NextFloat() * 2.0f;

				float particleA = keyFrame.Color.A;

				particle->DeltaColorA = ( particleA + keyFrame.ColorVariance.A * t - particle->ColorA ) * deltaTime;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			if( ( flags & ParticlesFlags.SizeX ) != 0 )
			{
				t = 1.0f - random.NextFloat() * 2.0f;

				particle->DeltaSizeX = ( keyFrame.Size.X + keyFrame.SizeVariance.X * t - particle->SizeX ) * deltaTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if( ( flags & ParticlesFlags.Rotate ) != 0 )
			{
				t = 1.0f - random.NextFloat() * 2.0f;

				particle->DeltaRotate = ( keyFrame.Rotate + keyFrame.RotateVariance * t - particle->Rotate ) * deltaTime;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			// This random value is drawn whether or not the Frame flag is set.
			t = 1.0f - random.NextFloat() * 2.0f;

			if( ( flags & ParticlesFlags.Frame ) != 0 )
			{
				// With the Frame flag, FrameSpeed becomes the rate that reaches the key frame's
				// frame. Without it, a fresh speed is drawn from the emitter's FrameSpeed and
				// variance.
				particle->FrameSpeed = ( keyFrame.Frame + keyFrame.FrameVariance * t - particle->Frame ) * deltaTime;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
			}

			return true;
		}

	}
}
