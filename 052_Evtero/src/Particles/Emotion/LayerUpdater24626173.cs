/*
 * Advances one layer of particles per frame and gives each particle its own emitter in a second
 * layer, the birth layer. A spawned particle adds an emitter there at its spot, EmitPosition +
 * Position, and every particle still alive after an update moves the context at its own slot index
 * to its new spot. A dying particle has RemoveEmitter called with its slot index before the
 * swap-remove. Apart from this, update and spawning work as in a plain layer: lifetime ageing,
 * keyframe interpolation, a burst queue, and a timed stream that carries leftover time in
 * EmitCount.
 */
using System;

using Evtero.Utils;

////////////////////////     GENERATED BEGIN    ////////////////////////

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater24626173 : LayerUpdater
	{
		public override unsafe int ParticleSize => sizeof( Particle7848008 );
		
		protected unsafe void InitParticle( XorshiftRandom random, Layer layer , in Vector2D position , in Vector2D origin , in Matrix2D transform , Particle7848008* particle )
		{
			Emitter emitter;
			emitter = layer.Emitter;
			
			particle->KeyFrameIndex = 0;
		
			particle->EmitPosition.X = position.X;
			particle->EmitPosition.Y = position.Y;
			
		

			{
			        Vector2D q;
				q.X = random.NextFloat();
				q.Y = random.NextFloat();
			
			        Vector2D v;
				emitter.Function( in q , in emitter.PositionVariance , out v ); 
 
				v.X += emitter.EmitterPosition.X - origin.X;
				v.Y += emitter.EmitterPosition.Y - origin.Y;
			
				particle->Position.X = transform.A * v.X + transform.B * v.Y;
				particle->Position.Y = transform.C * v.X + transform.D * v.Y;	
			}

			// Maps a NextFloat value r to t = 1 - 2r, so r = 0.25 gives 0.5 and r = 0.75 gives
			// -0.5. For r in 0 to 1, each randomised value lies within its variance of the base,
			// on either side.
			float t = 1.0f - random.NextFloat() * 2.0f;
			
			float angle = emitter.Angle + emitter.AngleVariance * t;
			float x;
			float y;
			MathHelper.CosSin( MathHelper.ToRadians( angle ) , out x , out y );
			particle->Direction.X = transform.A * x + transform.B * y;
			particle->Direction.Y = transform.C * x + transform.D * y;	
			
			t = 1.0f - random.NextFloat() * 2.0f;
			
			float speed = emitter.Speed + emitter.SpeedVariance * t;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;	
			
			t = 1.0f - random.NextFloat() * 2.0f;			
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;
			
			t = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;
		
			particle->LifeTime = 0;
		
			t = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = emitter.KeyFrames[0].Color.R + emitter.KeyFrames[0].ColorVariance.R * t;

			t = 1.0f - random.NextFloat() * 2.0f;							
			particle->ColorG = emitter.KeyFrames[0].Color.G + emitter.KeyFrames[0].ColorVariance.G * t;

			t = 1.0f - random.NextFloat() * 2.0f;				
			particle->ColorB = emitter.KeyFrames[0].Color.B + emitter.KeyFrames[0].ColorVariance.B * t;

			t = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = emitter.KeyFrames[0].Color.A + emitter.KeyFrames[0].ColorVariance.A * t;
			
			t = 1.0f - random.NextFloat() * 2.0f;							
			particle->SizeX = emitter.KeyFrames[0].Size.X + emitter.KeyFrames[0].SizeVariance.X * t;
			
			t = 1.0f - random.NextFloat() * 2.0f;							
			particle->SizeY = emitter.KeyFrames[0].Size.Y + emitter.KeyFrames[0].SizeVariance.Y * t;
			
			t = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * t;
			
			t = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * t;
			
			t = 1.0f - random.NextFloat() * 2.0f;
			// NextKeyFrame, called right after this method, replaces this value whenever it
			// returns true.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;		
		}
		
		public override unsafe void Update( Layer layer , XorshiftRandom random , in Vector2D origin , in Matrix2D transform , float frameTime )
		{
			float timeInSeconds;
			
			Particle7848008* particles;
			
			// The birth layer receives one emitter per particle, and this method positions those
			// emitters.
			Layer birthLayer;			
			Emitter emitter;
			EmitterContext[] emitterContexts;
			
			float nextTime;
			
			uint particleCount;
			
			timeInSeconds = frameTime * 0.001f;
			
			fixed( byte* data = layer.ParticlesData )
			{
				particles = ( Particle7848008* )data;
				birthLayer = layer.BirthLayer;
				
				emitter = layer.Emitter;
				emitterContexts = layer.EmitterContexts;
				
				// ParticlesCount is read again on each pass, so a removal shrinks the bound at
				// once.
				for( int i = 0;i < layer.ParticlesCount;i++ )
				{
					// Validate particle.
					if( ProcessLifeTime( &particles[i] , timeInSeconds ) == true )
						StepParticle( emitter , &particles[i] , timeInSeconds );
					else
					{
						// Lifetime is down, go to the next key frame.
						if( NextKeyFrame( random , layer , &particles[i] ) == false )
						{
						
							// There are no more keyframs, remove
							// particle from array, we dont care
							// about saving order, because there
							// are no keyframes next
							
							birthLayer.RemoveEmitter( i );
							// RemoveEmitter has just been given slot i, before the last particle
							// is copied into that slot.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}	
						else
							particles[i].LifeTime += timeInSeconds;
						
						// Slot i is processed again. After a removal it holds the moved particle;
						// after a keyframe advance it gets the new lifetime, given back the frame
						// time above so the revisit takes it once, and is stepped once.
						i--;
						continue;
					}
					
					// Moves the birth-layer context at this particle's slot index to the
					// particle's spot each frame, so child emission follows the parent. Particles
					// that were removed or that changed keyframe do not reach this line on that
					// pass; they do on the revisit.
					birthLayer.EmitterContexts[i].Position = particles[i].EmitPosition + particles[i].Position;
				}

				particleCount = ( uint )emitter.ParticleLimit;

				// The cap is the smaller of the emitter's ParticleLimit and the layer's Capacity.
				if( particleCount > layer.Capacity )
					particleCount = layer.Capacity;
				
				for( int i = 0;i < layer.EmittersCount;i++ )
				{
					// Create emitter particles.
					while( emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < particleCount )
					{
					
					
						// InitParticle must come before NextKeyFrame. InitParticle resets
						// KeyFrameIndex to 0 and sets the starting values, and NextKeyFrame then
						// sets the lifetime and the deltas toward keyframe 1.
						InitParticle( random , layer , emitterContexts[i].Position , origin , transform , &particles[layer.ParticlesCount] );
					
						// Init first keyframe.
						NextKeyFrame( random , layer , &particles[layer.ParticlesCount] );

						// Add emitter to new layer.
						birthLayer.AddEmitter( particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position );

						// Burst particles register their birth emitter whether or not NextKeyFrame
						// found a keyframe, and they are not aged or stepped in this frame.
						layer.ParticlesCount++;
						emitterContexts[i].EmitParticleCount--;
					}
				}
									
				// Calculate new emit bias.
					
				nextTime = emitter.EmissionRate;
					
				// EmissionRate is used as the number of seconds between emissions. A value of zero
				// or below turns the timed stream off.
				if( nextTime > 0.0f )
				{
					for( int i = 0;i < layer.EmittersCount;i++ )
					{
						float t = emitterContexts[i].ElapsedTime += timeInSeconds;					
						// A context that failed its probability roll never emits over time.
						if( t < 0 )
							continue;
							
						// Only a Duration of exactly -1 skips this limit. Otherwise a context
						// stops its timed stream once its ElapsedTime passes Duration.
						if( emitter.Duration != -1.0f && t > emitter.Duration )
							continue;
					
						float t2 = emitterContexts[i].EmitCount + timeInSeconds;
					
						// Create emmiter particles.
					
						while( t2 >= nextTime && layer.ParticlesCount < particleCount )
						{
							t2 -= nextTime;
	
							InitParticle( random , layer , emitterContexts[i].Position , origin , transform , &particles[layer.ParticlesCount] );
								
							// First keyframe.
							NextKeyFrame( random , layer , &particles[layer.ParticlesCount] );
								
							// Validate particle
							if( ProcessLifeTime( &particles[layer.ParticlesCount] , t2 ) == true )
							{
								// A particle whose first keyframe is shorter than its head start
								// t2 is not counted, so the next emission overwrites its slot.
								StepParticle( emitter , &particles[layer.ParticlesCount] , t2 );
								// The birth emitter is added only after the step, so it starts at
								// the particle's stepped spot. A particle dropped just above never
								// gets one.
								birthLayer.AddEmitter( particles[layer.ParticlesCount].EmitPosition + particles[layer.ParticlesCount].Position );
								layer.ParticlesCount++;
							}
						}
					
						if( t2 >= nextTime )
							t2 %= nextTime;
					
						// Update counter.
						emitterContexts[i].EmitCount = t2;
					}
				}
			}
		}
		
		/// <summary>
		/// The test is written as not (&gt;= 0), so a NaN lifetime also counts as expired.
		/// </summary>
		protected unsafe bool ProcessLifeTime( Particle7848008* particle , float timeInSeconds )
		{
			particle->LifeTime -= timeInSeconds;
			
			if( !( particle->LifeTime >= 0 ) )
			{
				return false;
			}

			return true;
		}
		
		protected unsafe void StepParticle( Emitter description , Particle7848008* particle , float timeInSeconds  )
		{
			// Calculate forces.
			
			Vector2D result = Vector2D.Zero;
			
			// Radial.

			if( particle->Position.X != 0 || particle->Position.Y != 0 )
			{
				Vector2D v;
				Vector2D.Normalize( in particle->Position , out v );
				Vector2D v2 = new Vector2D( v.Y , -v.X );
				
				v.X *= particle->RadialAccel;
				v.Y *= particle->RadialAccel;
				
				v2.X *= particle->TangentialAccel;
				v2.Y *= particle->TangentialAccel;
				
				result.X = v.X + v2.X;
				result.Y = v.Y + v2.Y;
			}
			
			// Apply physics.

			result.X += description.Gravity.X;
			result.Y += description.Gravity.Y;
	
			// Calculate and apply turbulence.
			
			Vector2D t;
			// Maps the position into TurbulenceArea as a fraction on each axis. Only fractions in
			// [0, 1) on both axes sample the map.
			t.X = ( particle->Position.X - description.TurbulenceArea.X ) / description.TurbulenceArea.Width;
			t.Y = ( particle->Position.Y - description.TurbulenceArea.Y ) / description.TurbulenceArea.Height;

			if( t.X >= 0 && t.Y >= 0 && t.X < 1.0f && t.Y < 1.0f )
			{
				byte* address = ( byte* )description.TurbulenceMapImage;
				// This is the byte offset of the pixel in column t.X*W and row t.Y*H, each truncated,
				// with one byte per pixel. For example, W=64, H=32, t=(0.5,0.25) gives 32 + 8*64 = 544.
				address += ( int )( t.X * description.TurbulenceMapImageSize.Width ) + ( int )( t.Y * description.TurbulenceMapImageSize.Height ) * description.TurbulenceMapImageSize.Width;
				// The pixel byte divided by 255 and scaled by PI2 gives an angle. Its CosSin
				// vector, times TurbulenceForce, is added to the acceleration.
				MathHelper.CosSin( *address / 255.0f * MathHelper.PI2 , out t.X , out t.Y );
				Vector2D.Multiply( in t , description.TurbulenceForce , out t );
				Vector2D.Add( in result , in t , out result );
			}

			// Calculate and apply andnetic.

			float x = description.MagneticPoint.X - particle->Position.X;
			float y = description.MagneticPoint.Y - particle->Position.Y;

			if( x != 0 || y != 0 )
			{
				// The pull toward MagneticPoint grows with distance. A point 10 units away with
				// MagneticForce 2 adds 20 in that direction.
				result.X += x * description.MagneticForce;
				result.Y += y * description.MagneticForce;
			}
			
			// Calculate new position.			
			
			particle->Direction.X += result.X * timeInSeconds;
			particle->Direction.Y += result.Y * timeInSeconds;
		
			x = MathHelper.Power( description.Viscosity , ( int )( timeInSeconds * 1000.0f ) );
			
			particle->Direction.X *= x;
			particle->Direction.Y *= x;

			// Optimized.
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// Upgrade particle state.
		
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			// Each delta is a change per second toward the sampled target, so after the keyframe's
			// full lifetime the value has reached that target.
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;			
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
		}

		protected unsafe bool NextKeyFrame( XorshiftRandom random , Layer layer , Particle7848008* particle )
		{
			if( particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1 )
			{
				// When looping, the index goes back to 0 but the current values are kept. The next
				// stretch therefore runs from where the particle is toward keyframe 1, with no
				// jump.
				if( layer.Emitter.Loopback == true && layer.Emitter.KeyFrames.Length >= 2 )
					particle->KeyFrameIndex = 0;
				else
					return false;
			}

			float t;
			float t2;

			ParticlesFlags flags;

			// Calculate life time.
			
			fixed( KeyFrame* k = &layer.Emitter.KeyFrames[particle->KeyFrameIndex] )
			{
				flags = k->UpdateFlags;
				// Lifetime variance goes one way only (base plus variance times r), unlike the 1 -
				// 2r spread used for the other values.
				particle->LifeTime = k->LifeTime + k->LifeTimeVariance * random.NextFloat();
			}

			// Prepare for next keyframe.

			t = 1.0f / particle->LifeTime;			
			
			particle->KeyFrameIndex++;

			// The flags of the keyframe being left choose which values move toward this one. A
			// cleared flag sets that delta to 0, so the value holds still. The index is in range
			// because the check at the top ran before the increment.
			fixed( KeyFrame* k = &layer.Emitter.KeyFrames[particle->KeyFrameIndex] )
			{
				// Color.

				if( ( flags & ParticlesFlags.ColorR ) != 0 )
				{
					t2 = 1.0f - random.NextFloat() * 2.0f;
					float t3 = k->Color.R;
					particle->DeltaColorR = ( t3 + k->ColorVariance.R * t2 - particle->ColorR ) * t;	
				}
				else particle->DeltaColorR = 0;
				
				if( ( flags & ParticlesFlags.ColorG ) != 0 )
				{			
					t2 = 1.0f - random.NextFloat() * 2.0f;
					float t3 = k->Color.G;
					particle->DeltaColorG = ( t3 + k->ColorVariance.G * t2 - particle->ColorG ) * t;	
				}
				else particle->DeltaColorG = 0;
				
				if( ( flags & ParticlesFlags.ColorB ) != 0 )
				{
					t2 = 1.0f - random.NextFloat() * 2.0f;
					float t3 = k->Color.B;
					particle->DeltaColorB = ( t3 + k->ColorVariance.B * t2 - particle->ColorB ) * t;	
				}
				else particle->DeltaColorB = 0;
					
				if( ( flags & ParticlesFlags.ColorA ) != 0 )
				{
					t2 = 1.0f - random.NextFloat() * 2.0f;
					float t3 = k->Color.A;
					particle->DeltaColorA = ( t3 + k->ColorVariance.A * t2 - particle->ColorA ) * t;	
				}
				else particle->DeltaColorA = 0;
					
				// Size.

				if( ( flags & ParticlesFlags.SizeX ) != 0 )
				{
					t2 = 1.0f - ( float )random.NextDouble( ) * 2.0f ; 
					particle->DeltaSizeX = ( k->Size.X + k->SizeVariance.X * t2 - particle->SizeX ) * t;
				}
				else particle->DeltaSizeX = 0;
					
				if( ( flags & ParticlesFlags.SizeY ) != 0 )
				{
					t2 = 1.0f - ( float )random.NextDouble( ) * 2.0f ; 
					particle->DeltaSizeY = ( k->Size.Y + k->SizeVariance.Y * t2 - particle->SizeY ) * t;
				}
				else particle->DeltaSizeY = 0;
					
				// Rotate.

				if( ( flags & ParticlesFlags.Rotate ) != 0 )
				{
					t2 = 1.0f - random.NextFloat() * 2.0f;
					particle->DeltaRotate = ( k->Rotate + k->RotateVariance * t2 - particle->Rotate ) * t;
				}
				else particle->DeltaRotate = 0;
					
				// Frames.
					
				if( ( flags & ParticlesFlags.Frame ) != 0 )
				{
					t2 = 1.0f - random.NextFloat() * 2.0f;
					// Without the Frame flag, the frame animation runs at the emitter's base
					// FrameSpeed, without the variance that InitParticle added.
					particle->FrameSpeed = ( k->Frame + k->FrameVariance * t2 - particle->Frame ) * t;
				}
				else particle->FrameSpeed = layer.Emitter.FrameSpeed;
			}
			
			return true;
		}
	}
}
////////////////////////      GENERATED END     ////////////////////////
