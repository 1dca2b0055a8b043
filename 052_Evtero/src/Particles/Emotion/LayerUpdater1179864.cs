/*
 * Advances one particle layer by a frame, for particles whose alpha and width follow keyframes
 * while radial, tangential and gravity acceleration bend their path. Update ages live particles
 * with ProcessLifeTime and integrates them with StepParticle, or moves them on with NextKeyFrame.
 * It then spawns new particles from each emitter context past ParticlesCount.
 * TransformPhysicsParameters first fills the stack context with scaled gravity, and StepParticle
 * reads it for each particle.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerUpdater1179864 : LayerUpdater {
		public override unsafe int ParticleSize => sizeof(Particle1179720);
		protected unsafe void InitParticle( XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1179720* particle, float delta ) {
			Vector2D position, emitterPosition;
			ref Emitter emitter = ref layer.Emitter;
			float var = 1f - random.NextFloat() * 2f;
			( *particle ).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
			( *particle ).KeyFrameIndex = 0;
			( *particle ).ElapsedTime = 0f;
			Vector2D emitPos = new Vector2D();
			// EmitPosition is Position plus delta times (PrevPosition − Position); delta 0.25
			// places the particle a quarter of the way back along this frame's emitter movement.
			Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out emitPos );
			Vector2D.Multiply( in emitPos, delta, out emitPos );
			Vector2D.Add( in emitterContext.Position, in emitPos, out ( *particle ).EmitPosition );
			//Emit position
			layer.EmitterFunction.Emit( random, layer.EmitterFunctionParameters, out emitterPosition );
			position.X = random.NextFloat();
			// Jitter within ±PositionVariance, then an offset from origin; the 2x2 part of
			// transform maps it into Position, which stays relative to EmitPosition.
			emitterPosition.X += ( position.X * 2f - 1f ) * emitter.PositionVariance.X;
			emitterPosition.X += emitter.EmitterPosition.X - origin.X;
			position.Y = random.NextFloat();
			emitterPosition.Y += ( position.Y * 2f - 1f ) * emitter.PositionVariance.Y;
			emitterPosition.Y += emitter.EmitterPosition.Y - origin.Y;
			( *particle ).Position.X = transform.A * emitterPosition.X + transform.B * emitterPosition.Y;
			( *particle ).Position.Y = transform.C * emitterPosition.X + transform.D * emitterPosition.Y;
			( *particle ).RenderPosition.X = ( *particle ).EmitPosition.X + ( *particle ).Position.X;
			( *particle ).RenderPosition.Y = ( *particle ).EmitPosition.Y + ( *particle ).Position.Y;
			//Direction
			var = 1f - random.NextFloat() * 2f;
			// No speed factor is applied in this variant, so the initial velocity is the
			// transformed unit vector at the jittered angle; radial and tangential accelerations
			// are rolled per particle below.
			MathHelper.CosSin( MathHelper.ToRadians( emitter.Angle + emitter.AngleVariance * var ), out float cos, out float sin );
			( *particle ).Direction.X = transform.A * cos + transform.B * sin;
			( *particle ).Direction.Y = transform.C * cos + transform.D * sin;
			//Radial speed
			var = 1f - random.NextFloat() * 2f;
			( *particle ).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;
			//Tangential speed
			var = 1f - random.NextFloat() * 2f;
			( *particle ).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;
			//Color reset			
			var = 1f - random.NextFloat() * 2f;
					( *particle ).ColorA = layer.KeyFrames[0].Color.A;
					( *particle ).ColorA += layer.KeyFrames[0].ColorVariance.A * var;
			//Size reset
			var = 1f - random.NextFloat() * 2f;
					( *particle ).SizeX = layer.KeyFrames[0].Size.X;
					( *particle ).SizeX += layer.KeyFrames[0].SizeVariance.X * var;
		}
		public override unsafe void Update( Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime ) {
			// Milliseconds to seconds; invDt lets a leftover time become a share of the frame for
			// InitParticle.
			float dT = frameTime * 0.001f;
			float invDt = 1f / dT;
			layer.ElapsedTime += dT;
			fixed ( byte* ptr = layer.ParticlesData ) {
				Particle1179720* particles = (Particle1179720*)ptr;
				PhysicsEnvironmentContext* physicsCtx = stackalloc PhysicsEnvironmentContext[1];
				physicsCtx->ElapsedTime = layer.ElapsedTime;
				// Runs before the particle loop because StepParticle adds context->Gravity to
				// every particle.
				TransformPhysicsParameters( layer.PhysicsEnvironment, scale, physicsCtx );
				for ( int i = 0 ; i < layer.ParticlesCount ; i++ ) {
					if ( ProcessLifeTime( &particles[i], layer.KeyFrames, dT ) ) {
						StepParticle( layer.PhysicsEnvironment, physicsCtx, &particles[i], dT );
					}
					else {
						// No next keyframe: the particle is removed by copying the last live
						// particle into slot i.
						if ( !NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[i] ) ) {
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The retry at i adds dT back, so the clock is unchanged but is now
							// compared against the new target.
							particles[i].ElapsedTime -= dT;
						}
						i--;
					}
				}
				layer.EmitterFunction.Prepare( layer.EmitterFunctionParameters );
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				// Keeps new particle indices below Capacity even when ParticleLimit is larger.
				particleLimit = particleLimit > layer.Capacity ? layer.Capacity : particleLimit;
				ref EmitterEnvironment envtCtx = ref layer.EmitterEnvironment;
				float emitPeriod = envtCtx.EmissionRate;
				if ( emitPeriod > 0f ) {
					for ( int k = 0 ; k < layer.EmittersCount ; k++ ) {
						ref EmitterContext emitterCtx = ref emitterContexts[k];
						// Each context keeps its own clock, advanced even when it then skips
						// emitting.
						float elapsed = emitterCtx.ElapsedTime += dT;
						// A context that failed its probability roll never emits over time.
						if ( elapsed < 0 )
							continue;
						if ( envtCtx.Duration != -1f && elapsed > envtCtx.Duration )
							continue;
						// The window check is skipped when the window spans the whole life, 0 to
						// 1.
						if ( envtCtx.StartEmitTimePercent != 0f || envtCtx.EndEmitTimePercent != 1f ) {
							float startEmitTime = envtCtx.StartEmitTimePercent * emitterCtx.LifeTime;
							float endEmitTime = envtCtx.EndEmitTimePercent * emitterCtx.LifeTime;
							if ( emitterCtx.ElapsedTime < startEmitTime || emitterCtx.ElapsedTime > endEmitTime )
								continue;
						}
						float emitCount = emitterCtx.EmitCount + dT;
						// One particle per EmissionRate seconds of owed time, until that time or
						// the layer's free slots run out.
						while ( emitCount >= emitPeriod && layer.ParticlesCount < particleLimit ) {
							emitCount -= emitPeriod;
							// emitCount now equals the particle's age at frame end; 0.006 s of a
							// 0.016 s frame gives delta 0.375.
							InitParticle( random, layer, ref emitterCtx, origin, transform, &particles[layer.ParticlesCount], emitCount * invDt );
							NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount] );
							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							// Passing 0 only re-tests the same clock against the keyframe
							// NextKeyFrame just chose.
							while (!kept && NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount] ))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if ( kept ) {
								// Brings the new particle up to its leftover age with the same
								// physics that live particles get.
								StepParticle( layer.PhysicsEnvironment, physicsCtx, &particles[layer.ParticlesCount], emitCount );
								layer.ParticlesCount++;
							}
						}
						// Drops the backlog left when the particle limit stopped emission, keeping
						// it under one period.
						if ( emitCount >= emitPeriod )
							emitCount %= emitPeriod;
						emitterCtx.EmitCount = emitCount;
					}
				}
			}
		}
		protected unsafe bool ProcessLifeTime( Particle1179720* particle, KeyFrame2[] keyFrames, float timeInSeconds ) {
			( *particle ).ElapsedTime += timeInSeconds;
			// The segment ends at the target keyframe's StartTimePercent of LifeTime; false means
			// the boundary was reached.
			return ( *particle ).ElapsedTime < keyFrames[( *particle ).KeyFrameIndex].StartTimePercent * ( *particle ).LifeTime;
		}
		/// <summary>
		/// Gravity is combined with the layer scale through Vector2D.Multiply and stored in the
		/// context for StepParticle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context ) {
			//Gravity need scale
			Vector2D.Multiply( in scale, in environment.Gravity, out context->Gravity );
		}
		protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1179720* particle, float timeInSeconds ) {
			Vector2D acceleration = new Vector2D();
			( *particle ).ColorA += ( *particle ).DeltaColorA * timeInSeconds;
			( *particle ).SizeX += ( *particle ).DeltaSizeX * timeInSeconds;
			( *particle ).RenderSizeX = ( *particle ).SizeX;
			
			// Radial and tangential terms need a direction from the emit point, so they are
			// skipped at Position (0,0), where normalizing has no meaning; gravity still applies.
			if ( ( *particle ).Position.X != 0f || ( *particle ).Position.Y != 0f ) {
				Vector2D particlePosition = new Vector2D();
				Vector2D.Normalize( in ( *particle ).Position, out particlePosition );
				// v2 is the unit position turned a quarter turn, (y, −x), which gives the
				// tangential direction.
				Vector2D v2 = new Vector2D( particlePosition.Y, -particlePosition.X );
				//acceleration += ( *particle ).radialAccel * particlePosition
				particlePosition.X *= ( *particle ).RadialAccel;
				particlePosition.Y *= ( *particle ).RadialAccel;
				//acceleration += ( *particle ).tangentialAccel * v2
				v2.X *= ( *particle ).TangentialAccel;
				v2.Y *= ( *particle ).TangentialAccel;
				// Acceleration is RadialAccel along the unit offset plus TangentialAccel across
				// it; a positive RadialAccel pushes away from the emit point.
				acceleration.X = particlePosition.X + v2.X;
				acceleration.Y = particlePosition.Y + v2.Y;
			}
			// Velocity is updated before position, so this frame's acceleration already moves the
			// particle in this step.
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;
			( *particle ).Direction.X += acceleration.X * timeInSeconds;
			( *particle ).Direction.Y += acceleration.Y * timeInSeconds;
			( *particle ).Position.X += ( *particle ).Direction.X * timeInSeconds;
			( *particle ).Position.Y += ( *particle ).Direction.Y * timeInSeconds;

			( *particle ).RenderPosition.X = ( *particle ).EmitPosition.X + ( *particle ).Position.X;
			( *particle ).RenderPosition.Y = ( *particle ).EmitPosition.Y + ( *particle ).Position.Y;
		}
		protected unsafe bool NextKeyFrame( XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1179720* particle ) {
			if ( ( *particle ).KeyFrameIndex >= keyframes.Length - 1 ) {
				
				// Ends the particle unless it can loop: Loopback on, at least two keyframes and a
				// positive LifeTime; a loop restarts at keyframe 0 with the clock reset.
				if ( !emitter.Loopback || keyframes.Length < 2 || ( *particle ).LifeTime <= 0f ) {
					return false;
				}
				( *particle ).KeyFrameIndex = 0;
				( *particle ).ElapsedTime = 0f;

			}
			ref KeyFrame2 keyframe = ref keyframes[( *particle ).KeyFrameIndex];
			// The flags of the keyframe being left decide which channels animate toward the next
			// one.
			ParticlesFlags flags = keyframe.UpdateFlags;
			( *particle ).KeyFrameIndex++;
			float timeToEndKeyframe, rVar, color;
			ref KeyFrame2 endKeyframe = ref keyframes[( *particle ).KeyFrameIndex];
			// Per-second factor of 1 over the seconds left; alpha 1.0 heading to 0.0 with 0.5 s
			// left gives DeltaColorA −2.0.
			timeToEndKeyframe = 1f / ( endKeyframe.StartTimePercent * ( *particle ).LifeTime - ( *particle ).ElapsedTime );
			if ( ( flags & ParticlesFlags.ColorA ) != 0 ) {
				rVar = 1f - random.NextFloat() * 2f;
						color = endKeyframe.Color.A;
						( *particle ).DeltaColorA = ( color + endKeyframe.ColorVariance.A * rVar - ( *particle ).ColorA ) * timeToEndKeyframe;
			}
			else {
				( *particle ).DeltaColorA = 0f;
			}
			if ( ( flags & ParticlesFlags.SizeX ) != 0 ) {
				rVar = 1f - random.NextFloat() * 2f;
						( *particle ).DeltaSizeX = ( endKeyframe.Size.X + endKeyframe.SizeVariance.X * rVar - ( *particle ).SizeX ) * timeToEndKeyframe;
			}
			else {
				( *particle ).DeltaSizeX = 0f;
			}
			return true;
		}
	}
}
