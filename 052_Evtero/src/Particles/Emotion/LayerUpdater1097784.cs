/*
 * Advances one particle layer by a frame, for particles whose red and green color and width follow
 * keyframes while they fly at a fixed velocity. Update pins the layer's byte buffer as
 * Particle1097736 records and ages each live one with ProcessLifeTime. It then either moves the
 * particle with StepParticle or hands it to NextKeyFrame, which sets per-second rates toward the
 * next keyframe or ends the particle. New particles are written past ParticlesCount: InitParticle
 * sets their start state, NextKeyFrame aims them at keyframe 1, and they are aged by their
 * leftover frame time before being counted.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
	public class LayerUpdater1097784 : LayerUpdater {
		public override unsafe int ParticleSize => sizeof(Particle1097736);
		protected unsafe void InitParticle( XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1097736* particle, float delta ) {
			Vector2D position, emitterPosition;
			ref Emitter emitter = ref layer.Emitter;
			// var = 1 - 2·NextFloat is the signed factor for each variance below; a draw of 0.25
			// gives 0.5, which adds half of LifeTimeVariance.
			float var = 1f - random.NextFloat() * 2f;
			( *particle ).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
			( *particle ).KeyFrameIndex = 0;
			( *particle ).ElapsedTime = 0f;
			Vector2D emitPos = new Vector2D();
			// EmitPosition moves back from Position toward PrevPosition by delta, the share of the
			// frame the particle has already lived, so particles spawned in one frame spread along
			// the emitter's path; delta 0.5 puts the particle halfway.
			Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out emitPos );
			Vector2D.Multiply( in emitPos, delta, out emitPos );
			Vector2D.Add( in emitterContext.Position, in emitPos, out ( *particle ).EmitPosition );
			//Emit position
			layer.EmitterFunction.Emit( random, layer.EmitterFunctionParameters, out emitterPosition );
			position.X = random.NextFloat();
			// Adds up to PositionVariance of jitter either side, then makes the point relative to
			// origin; only the 2x2 part of transform is applied, so Position stays an offset from
			// EmitPosition.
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
			// Angle and AngleVariance are in degrees; the transformed unit vector is then
			// multiplied by speed, so Direction holds a velocity per second.
			MathHelper.CosSin( MathHelper.ToRadians( emitter.Angle + emitter.AngleVariance * var ), out float cos, out float sin );
			( *particle ).Direction.X = transform.A * cos + transform.B * sin;
			( *particle ).Direction.Y = transform.C * cos + transform.D * sin;

			//Static speed
			var = 1f - random.NextFloat() * 2f;
			float speed = emitter.Speed + emitter.SpeedVariance * var;
			( *particle ).Direction.X *= speed;
			( *particle ).Direction.Y *= speed;
			//Color reset
			var = 1f - random.NextFloat() * 2f;
					( *particle ).ColorR = layer.KeyFrames[0].Color.R;
					( *particle ).ColorR += layer.KeyFrames[0].ColorVariance.R * var;var = 1f - random.NextFloat() * 2f;
					( *particle ).ColorG = layer.KeyFrames[0].Color.G;
					( *particle ).ColorG += layer.KeyFrames[0].ColorVariance.G * var;
			//Size reset
			var = 1f - random.NextFloat() * 2f;
					( *particle ).SizeX = layer.KeyFrames[0].Size.X;
					( *particle ).SizeX += layer.KeyFrames[0].SizeVariance.X * var;
		}
		public override unsafe void Update( Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime ) {
			// frameTime is in milliseconds, so 16 gives dT 0.016 s; invDt turns leftover emission
			// time into a share of this frame.
			float dT = frameTime * 0.001f;
			float invDt = 1f / dT;
			layer.ElapsedTime += dT;
			fixed ( byte* ptr = layer.ParticlesData ) {
				Particle1097736* particles = (Particle1097736*)ptr;
				PhysicsEnvironmentContext* physicsCtx = stackalloc PhysicsEnvironmentContext[1];
				physicsCtx->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters( layer.PhysicsEnvironment, scale, physicsCtx );
				for ( int i = 0 ; i < layer.ParticlesCount ; i++ ) {
					if ( ProcessLifeTime( &particles[i], layer.KeyFrames, dT ) ) {
						StepParticle( layer.PhysicsEnvironment, physicsCtx, &particles[i], dT );
					}
					else {
						// With no next keyframe the particle dies: the last live record is copied
						// into slot i and the count shrinks, so particle order is not kept.
						if ( !NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[i] ) ) {
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Takes back this frame's aging so that the retry adds dT again, now
							// measured against the new target keyframe.
							particles[i].ElapsedTime -= dT;
						}
						// Re-runs slot i, which holds either the swapped-in particle, not yet
						// updated this frame, or the same particle with its new target.
						i--;
					}
				}
				layer.EmitterFunction.Prepare( layer.EmitterFunctionParameters );
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				// A negative ParticleLimit wraps to a huge uint in the cast, so the cap then falls
				// back to Capacity.
				particleLimit = particleLimit > layer.Capacity ? layer.Capacity : particleLimit;
				ref EmitterEnvironment envtCtx = ref layer.EmitterEnvironment;
				// EmissionRate acts as a period in seconds: each context spawns one particle per
				// full period of accumulated time, and a value of zero or less disables emission.
				float emitPeriod = envtCtx.EmissionRate;
				if ( emitPeriod > 0f ) {
					for ( int k = 0 ; k < layer.EmittersCount ; k++ ) {
						ref EmitterContext emitterCtx = ref emitterContexts[k];
						float elapsed = emitterCtx.ElapsedTime += dT;
						// A context that failed its probability roll never emits over time.
						if ( elapsed < 0 )
							continue;
						if ( envtCtx.Duration != -1f && elapsed > envtCtx.Duration )
							continue;
						// Emission window as fractions of the context's LifeTime: 0.2 to 0.5 of 2
						// s emits only between 0.4 s and 1.0 s.
						if ( envtCtx.StartEmitTimePercent != 0f || envtCtx.EndEmitTimePercent != 1f ) {
							float startEmitTime = envtCtx.StartEmitTimePercent * emitterCtx.LifeTime;
							float endEmitTime = envtCtx.EndEmitTimePercent * emitterCtx.LifeTime;
							if ( emitterCtx.ElapsedTime < startEmitTime || emitterCtx.ElapsedTime > endEmitTime )
								continue;
						}
						float emitCount = emitterCtx.EmitCount + dT;
						// Period 0.01, dT 0.016 and a stored 0.005 give 0.021: two particles spawn
						// with leftovers 0.011 and 0.001, and 0.001 is kept. A full layer ends the
						// loop early.
						while ( emitCount >= emitPeriod && layer.ParticlesCount < particleLimit ) {
							emitCount -= emitPeriod;
							InitParticle( random, layer, ref emitterCtx, origin, transform, &particles[layer.ParticlesCount], emitCount * invDt );
							NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount] );
							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount] ))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if ( kept ) {
								StepParticle( layer.PhysicsEnvironment, physicsCtx, &particles[layer.ParticlesCount], emitCount );
								layer.ParticlesCount++;
							}
						}
						// Only reached when the particle limit stopped the loop: the backlog drops
						// below one period, e.g. 0.035 % 0.01 = 0.005, so freed slots are not
						// filled in a burst.
						if ( emitCount >= emitPeriod )
							emitCount %= emitPeriod;
						emitterCtx.EmitCount = emitCount;
					}
				}
			}
		}
		protected unsafe bool ProcessLifeTime( Particle1097736* particle, KeyFrame2[] keyFrames, float timeInSeconds ) {
			( *particle ).ElapsedTime += timeInSeconds;
			// KeyFrameIndex is the keyframe being approached; its StartTimePercent times LifeTime
			// ends the segment, so 0.5 of 2 s ends it at 1 s.
			return ( *particle ).ElapsedTime < keyFrames[( *particle ).KeyFrameIndex].StartTimePercent * ( *particle ).LifeTime;
		}
		protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context ) {
		}
		protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1097736* particle, float timeInSeconds ) {
			( *particle ).ColorR += ( *particle ).DeltaColorR * timeInSeconds;
			( *particle ).ColorG += ( *particle ).DeltaColorG * timeInSeconds;
			( *particle ).SizeX += ( *particle ).DeltaSizeX * timeInSeconds;
			( *particle ).RenderSizeX = ( *particle ).SizeX;
			// No forces act in this variant: acceleration is zero, so Direction keeps its initial
			// velocity and the particle moves in a straight line.
			Vector2D acceleration = Vector2D.Zero;
			( *particle ).Direction.X += acceleration.X * timeInSeconds;
			( *particle ).Direction.Y += acceleration.Y * timeInSeconds;
			( *particle ).Position.X += ( *particle ).Direction.X * timeInSeconds;
			( *particle ).Position.Y += ( *particle ).Direction.Y * timeInSeconds;

			( *particle ).RenderPosition.X = ( *particle ).EmitPosition.X + ( *particle ).Position.X;
			( *particle ).RenderPosition.Y = ( *particle ).EmitPosition.Y + ( *particle ).Position.Y;
		}
		protected unsafe bool NextKeyFrame( XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1097736* particle ) {
			if ( ( *particle ).KeyFrameIndex >= keyframes.Length - 1 ) {

				// The particle ends unless Loopback is set, there are two or more keyframes and
				// LifeTime is positive; a looping particle restarts at keyframe 0 with its clock
				// at zero.
				if ( !emitter.Loopback || keyframes.Length < 2 || ( *particle ).LifeTime <= 0f ) {
					return false;
				}
				( *particle ).KeyFrameIndex = 0;
				( *particle ).ElapsedTime = 0f;

			}
			ref KeyFrame2 keyframe = ref keyframes[( *particle ).KeyFrameIndex];
			ParticlesFlags flags = keyframe.UpdateFlags;
			( *particle ).KeyFrameIndex++;
			float timeToEndKeyframe, rVar, color;
			ref KeyFrame2 endKeyframe = ref keyframes[( *particle ).KeyFrameIndex];
			// Reciprocal of the seconds left until the new target, so each delta reaches its
			// target exactly at the boundary: ColorR 0.2, target 1.0 and 0.4 s left give
			// DeltaColorR 2.0 per second. Flags come from the keyframe being left.
			timeToEndKeyframe = 1f / ( endKeyframe.StartTimePercent * ( *particle ).LifeTime - ( *particle ).ElapsedTime );
			if ( ( flags & ParticlesFlags.ColorR ) != 0 ) {
				rVar = 1f - random.NextFloat() * 2f;
				color = endKeyframe.Color.R;
				( *particle ).DeltaColorR = ( color + endKeyframe.ColorVariance.R * rVar - ( *particle ).ColorR ) * timeToEndKeyframe;
			}
			else {
				( *particle ).DeltaColorR = 0f;
			}
			if ( ( flags & ParticlesFlags.ColorG ) != 0 ) {
				rVar = 1f - random.NextFloat() * 2f;
				color = endKeyframe.Color.G;
				( *particle ).DeltaColorG = ( color + endKeyframe.ColorVariance.G * rVar - ( *particle ).ColorG ) * timeToEndKeyframe;
			}
			else {
				( *particle ).DeltaColorG = 0f;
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
