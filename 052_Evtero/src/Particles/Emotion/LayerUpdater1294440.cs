/*
 * Simulates one particle layer per frame: ages live particles, moves them through their keyframes,
 * integrates their motion and emits new particles from each emitter context. Update first walks
 * the live particles, with ProcessLifeTime ageing each one, StepParticle advancing colour, size
 * and motion, and NextKeyFrame starting the next keyframe segment or ending a finished particle.
 * It then spawns particles at a fixed interval per emitter, with InitParticle setting a new
 * particle's start state, NextKeyFrame its first interpolation rates, and ProcessLifeTime and
 * StepParticle applying its leftover time. Live records are packed at the front of ParticlesData,
 * ParticlesCount of them, and a removal moves the last record into the freed slot, so order is not
 * kept.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1294440: LayerUpdater
	{
		/// <summary>
		/// The stride at which Update reads ParticlesData as Particle1294408 records.
		/// </summary>
		public unsafe override int ParticleSize { get => sizeof( Particle1294408 ); }

		/// <summary>
		/// Fills the record at particle from the emitter settings and keyframe 0, so
		/// layer.KeyFrames needs at least one entry; delta is the fraction of this frame still left
		/// after the particle's emission moment.
		/// </summary>
		protected unsafe void InitParticle( XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1294408* particle, float delta )
		{
			ref var emitter = ref layer.Emitter;

			// r = 1 - 2 * NextFloat, so a draw of 0.25 gives r 0.5, and a LifeTime of 2 with
			// variance 1 becomes 2.5.
			float r = 1f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * r;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;

			// Places the spawn point between the context's current and previous positions by
			// delta, so particles emitted in one frame spread along the emitter's path instead of
			// stacking on its current position; delta 0.25 lands a quarter of the way from
			// Position toward PrevPosition.
			Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out var deltaVelocity );
			Vector2D.Multiply( in deltaVelocity, delta, out deltaVelocity );

			Vector2D.Add( in emitterContext.Position, in deltaVelocity, out particle->EmitPosition );

			// The shape offset from the emitter function is jittered per axis and then shifted by
			// EmitterPosition relative to origin.
			layer.EmitterFunction.Emit( random, layer.EmitterFunctionParameters, out var position );

			var randomVariance = random.NextFloat();
			position.X += ( randomVariance * 2f - 1f ) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;

			randomVariance = random.NextFloat();
			position.Y += ( randomVariance * 2f - 1f ) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the local offset goes through the 2x2 transform; EmitPosition stays
			// untransformed and RenderPosition is their sum.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The direction is the spawn offset shifted by DirectionOrigin; a zero vector is left
			// as it is, so such a particle starts with no velocity.
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;

			if ( position.X != 0f || position.Y != 0f )
				Vector2D.Normalize( in position, out position );

			particle->Direction.X = transform.A * position.X + transform.B * position.Y;
			particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

			// Direction now holds velocity: the transformed unit direction times a jittered speed.
			r = 1f - random.NextFloat() * 2f;
			float speed = emitter.Speed + emitter.SpeedVariance * r;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			r = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * r;

			r = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * r;

			// Each colour channel and the size take their own random draw around keyframe 0's
			// values.
			r = 1f - random.NextFloat() * 2f;
			particle->ColorR = layer.KeyFrames[ 0 ].Color.R;
			particle->ColorR += layer.KeyFrames[ 0 ].ColorVariance.R * r;

			r = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[ 0 ].Color.G;
			particle->ColorG += layer.KeyFrames[ 0 ].ColorVariance.G * r;

			r = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[ 0 ].Color.B;
			particle->ColorB += layer.KeyFrames[ 0 ].ColorVariance.B * r;

			r = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[ 0 ].Color.A;
			particle->ColorA += layer.KeyFrames[ 0 ].ColorVariance.A * r;

			r = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[ 0 ].Size.X;
			particle->SizeX += layer.KeyFrames[ 0 ].SizeVariance.X * r;
		}

		/// <summary>
		/// frameTime is in milliseconds and is converted to seconds first.
		/// </summary>
		public unsafe override void Update( Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime )
		{
			float timeInSeconds = frameTime * 0.001f;

			// Turns leftover emission time into the delta fraction InitParticle uses; 11 ms left
			// of a 16 ms frame gives 0.6875.
			float frameTimeInv = 1f / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;

			fixed ( byte* pLayerParticlesData = layer.ParticlesData )
			{
				var particles = ( Particle1294408* )pLayerParticlesData;
				var physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[ 1 ];

				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters( layer.PhysicsEnvironment, scale, physicsEnvironmentContext );

				// The bound is reread on each pass because removals shrink ParticlesCount.
				for ( int particleIndex = 0; particleIndex < layer.ParticlesCount; particleIndex++ )
				{
					// True means the particle is still short of its target keyframe's start time,
					// so it simply advances by the frame time.
					if ( ProcessLifeTime( particles + particleIndex, layer.KeyFrames, timeInSeconds ) )
						StepParticle( layer.PhysicsEnvironment, physicsEnvironmentContext, particles + particleIndex, timeInSeconds );
					else
					{
						// Past the keyframe: a particle with no further keyframe is removed by
						// copying the last live record into its slot.
						if ( !NextKeyFrame( random, layer.Emitter, layer.KeyFrames, particles + particleIndex ) )
						{
							--layer.ParticlesCount;
							particles[ particleIndex ] = particles[ layer.ParticlesCount ];
						}
						else
						{
							// Undoes this frame's ageing so that the retry through ProcessLifeTime
							// adds it again against the new keyframe.
							particles[particleIndex].ElapsedTime -= timeInSeconds;
						}

						// Revisits the slot, which now holds either the same particle aiming at a
						// new keyframe or the record moved from the end; a particle can cross
						// several keyframes in one frame this way.
						particleIndex--;
					}

				}

				uint particleLimit;
				float emissionRate;
				EmitterContext[] emitterContexts;

				layer.EmitterFunction.Prepare( layer.EmitterFunctionParameters );

				emitterContexts = layer.EmitterContexts;
				// The emitter's limit is clamped to the buffer capacity so new records never go
				// past it.
				particleLimit = ( uint )layer.EmitterEnvironment.ParticleLimit;
				if ( particleLimit > layer.Capacity )
					particleLimit = layer.Capacity;

				ref var emitterEnvironment = ref layer.EmitterEnvironment;

				// EmissionRate acts as the number of seconds between emissions; zero or less stops
				// emission for the whole layer.
				emissionRate = emitterEnvironment.EmissionRate;
				if ( emissionRate > 0f )
				{
					for ( int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++ )
					{
						ref var emitterContext = ref emitterContexts[ emitterIndex ];

						// Contexts skipped below do not store EmitCount, so their carried leftover
						// time stays as it was.
						float elapsed = emitterContext.ElapsedTime = emitterContext.ElapsedTime + timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if ( elapsed < 0 )
							continue;

						// A Duration of -1 lets the context emit with no time limit.
						if ( emitterEnvironment.Duration != -1f && elapsed > emitterEnvironment.Duration )
							continue;

						if ( emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f )
						{
							// The emit window is a fraction of the context's LifeTime; the check
							// is skipped for the default 0 to 1 window.
							float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if ( emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime )
								continue;
						}

						// EmitCount carries unspent seconds from earlier frames. Example: 0.005
						// carried, rate 0.01 and a 0.016 s frame give 0.021, so two particles are
						// emitted with 0.011 and 0.001 s left, and 0.001 is kept.
						float emitTime = emitterContext.EmitCount + timeInSeconds;

						while ( emitTime >= emissionRate && layer.ParticlesCount < particleLimit )
						{
							emitTime -= emissionRate;

							// The record is written one past the live ones and becomes live only
							// when ParticlesCount is raised below.
							InitParticle( random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, emitTime * frameTimeInv );

							// Sets the first interpolation rates toward keyframe 1 and moves
							// KeyFrameIndex to 1.
							NextKeyFrame( random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount );

							// The new particle is aged by the time left over after its emission
							// moment. If that time passes a keyframe, the particle moves on to its
							// next keyframe as a live particle does, and it is not counted only
							// when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitTime);
							while (!kept && NextKeyFrame( random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount ))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if ( kept )
							{
								StepParticle( layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, emitTime );
								layer.ParticlesCount++;
							}
						}

						// When the particle limit stopped emission, the backlog is cut below one
						// interval so it does not burst out later; 0.035 with rate 0.01 leaves
						// 0.005.
						if ( emitTime >= emissionRate )
							emitTime %= emissionRate;

						emitterContext.EmitCount = emitTime;
					}
				}
			}
		}

		/// <summary>
		/// Ages the particle and reports whether it is still before the start of keyframe
		/// KeyFrameIndex; with LifeTime 2 and StartTimePercent 0.5 it returns true until 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime( Particle1294408* particle, KeyFrame2[] keyFrames, float timeInSeconds )
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[ particle->KeyFrameIndex ].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context )
		{
		}

		/// <summary>
		/// Advances one particle by timeInSeconds: colour and size move linearly by their
		/// per-second rates, then velocity and position are integrated.
		/// </summary>
		protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1294408* particle, float timeInSeconds )
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			// RenderSizeX is refreshed from SizeX on every step.
			particle->RenderSizeX = particle->SizeX;

			Vector2D calculatedAccel = Vector2D.Zero;
			Vector2D radialAccel;

			// Radial acceleration points along the offset from EmitPosition and tangential
			// acceleration is that direction turned 90 degrees; at a zero offset there is no
			// direction, so neither applies.
			if ( particle->Position.X != 0f || particle->Position.Y != 0f )
			{
				Vector2D.Normalize( in particle->Position, out radialAccel );

				Vector2D tangentialAccel = new Vector2D( -radialAccel.Y, radialAccel.X );

				radialAccel.X *= particle->RadialAccel;
				radialAccel.Y *= particle->RadialAccel;
				tangentialAccel.X *= particle->TangentialAccel;
				tangentialAccel.Y *= particle->TangentialAccel;

				calculatedAccel.X = radialAccel.X + tangentialAccel.X;
				calculatedAccel.Y = radialAccel.Y + tangentialAccel.Y;
			}

			// Velocity is updated before position, so this step's acceleration already moves the
			// particle.
			particle->Direction.X += calculatedAccel.X * timeInSeconds;
			particle->Direction.Y += calculatedAccel.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// Starts the next keyframe segment: picks a jittered target for each flagged channel and
		/// stores per-second rates that reach it at the next keyframe's start time; returns false
		/// only when the particle is to be removed.
		/// </summary>
		protected unsafe bool NextKeyFrame( XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1294408* particle )
		{
			// At the last keyframe the particle either dies or, when Loopback is set, restarts
			// from keyframe 0 with its age reset. A particle with no lifetime dies even with
			// Loopback.
			if ( particle->KeyFrameIndex >= keyframes.Length - 1 )
			{
				if ( !emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f )
					return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			ref KeyFrame2 currentKeyframe = ref keyframes[ particle->KeyFrameIndex ];
			// The flags of the keyframe being left decide which channels change; the others get a
			// zero rate and hold their value.
			ParticlesFlags updateFlags = currentKeyframe.UpdateFlags;

			particle->KeyFrameIndex++;

			ref KeyFrame2 nextKeyframe = ref keyframes[ particle->KeyFrameIndex ];
			// Reciprocal of the seconds left until the next keyframe. Example: LifeTime 2, next
			// StartTimePercent 0.75 and 1 s elapsed leave 0.5 s, so timeLeft is 2 and a colour
			// going from 1 to 0 gets a rate of -2 per second.
			float timeLeft = 1f / ( nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime );

			float randomVariance;

			float color, colorVariance;

			if ( ( updateFlags & ParticlesFlags.ColorR ) != 0 )
			{
				randomVariance = 1f - random.NextFloat() * 2f;
				color = nextKeyframe.Color.R;
				colorVariance = nextKeyframe.ColorVariance.R * randomVariance;

				particle->DeltaColorR = ( color + colorVariance - particle->ColorR ) * timeLeft;
			}
			else
			{
				particle->DeltaColorR = 0f;
			}

			if ( ( updateFlags & ParticlesFlags.ColorG ) != 0 )
			{
				randomVariance = 1f - random.NextFloat() * 2f;
				color = nextKeyframe.Color.G;
				colorVariance = nextKeyframe.ColorVariance.G * randomVariance;

				particle->DeltaColorG = ( color + colorVariance - particle->ColorG ) * timeLeft;
			}
			else
			{
				particle->DeltaColorG = 0f;
			}

			if ( ( updateFlags & ParticlesFlags.ColorB ) != 0 )
			{
				randomVariance = 1f - random.NextFloat() * 2f;
				color = nextKeyframe.Color.B;
				colorVariance = nextKeyframe.ColorVariance.B * randomVariance;

				particle->DeltaColorB = ( color + colorVariance - particle->ColorB ) * timeLeft;
			}
			else
			{
				particle->DeltaColorB = 0f;
			}

			if ( ( updateFlags & ParticlesFlags.ColorA ) != 0 )
			{
				randomVariance = 1f - random.NextFloat() * 2f;
				color = nextKeyframe.Color.A;
				colorVariance = nextKeyframe.ColorVariance.A * randomVariance;

				particle->DeltaColorA = ( color + colorVariance - particle->ColorA ) * timeLeft;
			}
			else
			{
				particle->DeltaColorA = 0f;
			}

			if ( ( updateFlags & ParticlesFlags.SizeX ) != 0 )
			{
				randomVariance = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = ( nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * randomVariance - particle->SizeX ) * timeLeft;
			}
			else
			{
				particle->DeltaSizeX = 0f;
			}

			return true;
		}

	}
}
