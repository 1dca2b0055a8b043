/*
 * Advances one particle layer by a frame, for particles whose alpha, width and rotation follow
 * keyframes while they travel at a fixed velocity. Update ages and integrates live particles and
 * swaps out those that run past their last keyframe. It then emits new ones for each emitter
 * context whose timing allows, aging each by the part of the frame after its spawn moment.
 * NextKeyFrame turns the next keyframe's targets into per-second rates that StepParticle adds each
 * frame.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerUpdater1441848 : LayerUpdater {
		public override unsafe int ParticleSize => sizeof(Particle1441800);
		protected unsafe void InitParticle( XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1441800* particle, float delta ) {
			Vector2D emitPos = new Vector2D();
			Vector2D position, emitterPosition;
			ref Emitter emitter = ref layer.Emitter;
			// Each random property draws its own var = 1 − 2·NextFloat; a draw of 0.75 gives −0.5,
			// which subtracts half the variance.
			float var = 1f - random.NextFloat() * 2f;
			( *particle ).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
			( *particle ).KeyFrameIndex = 0;
			( *particle ).ElapsedTime = 0f;
			// delta is the leftover time divided by dT, so the emit point is placed where the
			// emitter was at the particle's spawn moment, taking a straight move from PrevPosition
			// to Position.
			Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out emitPos );
			Vector2D.Multiply( in emitPos, delta, out emitPos );
			Vector2D.Add( in emitterContext.Position, in emitPos, out ( *particle ).EmitPosition );
			//Emit position
			layer.EmitterFunction.Emit( random, layer.EmitterFunctionParameters, out emitterPosition );
			position.X = random.NextFloat();
			emitterPosition.X += ( position.X * 2f - 1f ) * emitter.PositionVariance.X;
			// The emitter function's offset is jittered and shifted by EmitterPosition − origin,
			// then mapped by transform's A, B, C, D with no translation.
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
			MathHelper.CosSin( MathHelper.ToRadians( emitter.Angle + emitter.AngleVariance * var ), out float cos, out float sin );
			( *particle ).Direction.X = transform.A * cos + transform.B * sin;
			( *particle ).Direction.Y = transform.C * cos + transform.D * sin;

			//Static speed
			var = 1f - random.NextFloat() * 2f;
			// Speed scales the transformed unit direction, making Direction the velocity per
			// second used by StepParticle; Rotate is reset below with its own variance draw.
			float speed = emitter.Speed + emitter.SpeedVariance * var;
			( *particle ).Direction.X *= speed;
			( *particle ).Direction.Y *= speed;
			//Color reset
			var = 1f - random.NextFloat() * 2f;
					( *particle ).ColorA = layer.KeyFrames[0].Color.A;
					( *particle ).ColorA += layer.KeyFrames[0].ColorVariance.A * var;
			//Size reset
			var = 1f - random.NextFloat() * 2f;
					( *particle ).SizeX = layer.KeyFrames[0].Size.X;
					( *particle ).SizeX += layer.KeyFrames[0].SizeVariance.X * var;
			//Rotate reset
			var = 1f - random.NextFloat() * 2f;
					( *particle ).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * var;
		}
		public override unsafe void Update( Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime ) {
			float dT = frameTime * 0.001f;
			float invDt = 1f / dT;
			layer.ElapsedTime += dT;
			fixed ( byte* ptr = layer.ParticlesData ) {
				Particle1441800* particles = (Particle1441800*)ptr;
				PhysicsEnvironmentContext* physicsCtx = stackalloc PhysicsEnvironmentContext[1];
				physicsCtx->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters( layer.PhysicsEnvironment, scale, physicsCtx );
				for ( int i = 0 ; i < layer.ParticlesCount ; i++ ) {
					// Adds dT and stays in the current segment while the particle has not reached
					// its target keyframe's start time.
					if ( ProcessLifeTime( &particles[i], layer.KeyFrames, dT ) ) {
						StepParticle( layer.PhysicsEnvironment, physicsCtx, &particles[i], dT );
					}
					else {
						// Past the keyframes without loopback: the last live particle is moved
						// here, and the i-- below makes that particle update this frame.
						if ( !NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[i] ) ) {
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Keeps the clock net unchanged across the retry, which re-adds dT
							// against the new target.
							particles[i].ElapsedTime -= dT;
						}
						i--;
					}
				}
				layer.EmitterFunction.Prepare( layer.EmitterFunctionParameters );
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				// The effective cap is min(ParticleLimit, Capacity) after the uint cast.
				particleLimit = particleLimit > layer.Capacity ? layer.Capacity : particleLimit;
				ref EmitterEnvironment envtCtx = ref layer.EmitterEnvironment;
				float emitPeriod = envtCtx.EmissionRate;
				if ( emitPeriod > 0f ) {
					for ( int k = 0 ; k < layer.EmittersCount ; k++ ) {
						ref EmitterContext emitterCtx = ref emitterContexts[k];
						// The context clock advances even for contexts that then skip emitting.
						float elapsed = emitterCtx.ElapsedTime += dT;
						// A context that failed its probability roll never emits over time.
						if ( elapsed < 0 )
							continue;
						if ( envtCtx.Duration != -1f && elapsed > envtCtx.Duration )
							continue;
						// StartEmitTimePercent 0.5 and EndEmitTimePercent 1 with a context
						// LifeTime of 4 emit only from 2 s to 4 s.
						if ( envtCtx.StartEmitTimePercent != 0f || envtCtx.EndEmitTimePercent != 1f ) {
							float startEmitTime = envtCtx.StartEmitTimePercent * emitterCtx.LifeTime;
							float endEmitTime = envtCtx.EndEmitTimePercent * emitterCtx.LifeTime;
							if ( emitterCtx.ElapsedTime < startEmitTime || emitterCtx.ElapsedTime > endEmitTime )
								continue;
						}
						// EmitCount carries unspent time between frames and is below one period at
						// the end of each pass, after the modulo below.
						float emitCount = emitterCtx.EmitCount + dT;
						while ( emitCount >= emitPeriod && layer.ParticlesCount < particleLimit ) {
							emitCount -= emitPeriod;
							// The leftover after subtracting one period is the particle's age at
							// frame end and sets its emit point along the emitter's path.
							InitParticle( random, layer, ref emitterCtx, origin, transform, &particles[layer.ParticlesCount], emitCount * invDt );
							// Points the fresh particle at keyframe 1, with rates chosen by
							// keyframe 0's flags.
							NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount] );
							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							// A zero step re-tests the same clock against each newly chosen
							// keyframe, so a long leftover can pass several segments.
							while (!kept && NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount] ))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if ( kept ) {
								// Advances a kept particle by its leftover age; a dropped one
								// leaves its slot free for the next spawn.
								StepParticle( layer.PhysicsEnvironment, physicsCtx, &particles[layer.ParticlesCount], emitCount );
								layer.ParticlesCount++;
							}
						}
						// After a limit stop, e.g. 0.027 % 0.01 = 0.007, the backlog stays under
						// one period.
						if ( emitCount >= emitPeriod )
							emitCount %= emitPeriod;
						emitterCtx.EmitCount = emitCount;
					}
				}
			}
		}
		protected unsafe bool ProcessLifeTime( Particle1441800* particle, KeyFrame2[] keyFrames, float timeInSeconds ) {
			( *particle ).ElapsedTime += timeInSeconds;
			// The segment boundary in seconds is the target keyframe's StartTimePercent times the
			// particle's LifeTime.
			return ( *particle ).ElapsedTime < keyFrames[( *particle ).KeyFrameIndex].StartTimePercent * ( *particle ).LifeTime;
		}
		/// <summary>
		/// Nothing to prepare: this variant's StepParticle reads no gravity or other context
		/// values.
		/// </summary>
		protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context ) {
		}
		protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1441800* particle, float timeInSeconds ) {
			( *particle ).ColorA += ( *particle ).DeltaColorA * timeInSeconds;
			( *particle ).SizeX += ( *particle ).DeltaSizeX * timeInSeconds;
			( *particle ).RenderSizeX = ( *particle ).SizeX;
			( *particle ).Rotate += ( *particle ).DeltaRotate * timeInSeconds;
			// Zero acceleration leaves Direction unchanged, so the particle moves in a straight
			// line at its initial velocity.
			Vector2D acceleration = Vector2D.Zero;
			( *particle ).Direction.X += acceleration.X * timeInSeconds;
			( *particle ).Direction.Y += acceleration.Y * timeInSeconds;
			( *particle ).Position.X += ( *particle ).Direction.X * timeInSeconds;
			( *particle ).Position.Y += ( *particle ).Direction.Y * timeInSeconds;

			( *particle ).RenderPosition.X = ( *particle ).EmitPosition.X + ( *particle ).Position.X;
			( *particle ).RenderPosition.Y = ( *particle ).EmitPosition.Y + ( *particle ).Position.Y;
		}
		protected unsafe bool NextKeyFrame( XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1441800* particle ) {
			if ( ( *particle ).KeyFrameIndex >= keyframes.Length - 1 ) {

				// At the final keyframe the particle ends unless Loopback, two or more keyframes
				// and a positive LifeTime all hold; then it restarts from keyframe 0 with its
				// clock at zero.
				if ( !emitter.Loopback || keyframes.Length < 2 || ( *particle ).LifeTime <= 0f ) {
					return false;
				}
				( *particle ).KeyFrameIndex = 0;
				( *particle ).ElapsedTime = 0f;

			}
			ref KeyFrame2 keyframe = ref keyframes[( *particle ).KeyFrameIndex];
			// Flags are read before the index moves, so the keyframe being left controls which
			// channels animate.
			ParticlesFlags flags = keyframe.UpdateFlags;
			( *particle ).KeyFrameIndex++;
			float timeToEndKeyframe, rVar, color;
			ref KeyFrame2 endKeyframe = ref keyframes[( *particle ).KeyFrameIndex];
			// One over the seconds left in the segment; multiplied by the gap to each target it
			// gives a linear rate, e.g. Rotate 0 to 90 over 0.5 s gives DeltaRotate 180 per
			// second.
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
			if ( ( flags & ParticlesFlags.Rotate ) != 0 ) {
				rVar = 1f - random.NextFloat() * 2f;
				( *particle ).DeltaRotate = ( endKeyframe.Rotate + endKeyframe.RotateVariance * rVar - ( *particle ).Rotate ) * timeToEndKeyframe;
			}
			else {
				( *particle ).DeltaRotate = 0f;
			}
			return true;
		}
	}
}
