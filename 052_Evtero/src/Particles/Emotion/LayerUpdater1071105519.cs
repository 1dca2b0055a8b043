/*
 * Advances one particle layer per frame. Update turns the frame time from milliseconds into
 * seconds and moves each live particle through its keyframes. It removes particles whose keyframes
 * end, then creates new ones from the layer's emitter contexts, first as an initial burst and then
 * at a steady rate. Each particle feeds an emitter context on the birth layer while alive, and a
 * context on the death layer when it dies, which lets layers spawn other layers. InitParticle sets
 * the starting state, NextKeyFrame works out per-second changes toward the next keyframe,
 * ProcessLifeTime ages a particle and tests it against that keyframe, and StepParticle applies
 * physics and turbulence.
 */
using System;
namespace Evtero.Particles.Emotion {
	public class LayerUpdater1071105519 : LayerUpdater {
		/// <summary>
		/// Byte size of one particle record, so layer.ParticlesData can be read as a packed array
		/// of Particle14139464.
		/// </summary>
		public override unsafe int ParticleSize => sizeof( Particle14139464 );
		/// <summary>
		/// delta places the spawn point between the emitter context's current and previous
		/// position: 0 gives Position, 1 gives PrevPosition. For example, a leftover of 0.004 s in
		/// a 0.016 s frame gives 0.25, a quarter of the way back along last frame's path.
		/// </summary>
		protected unsafe void InitParticle( Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta ) {
			Vector2D emitPosition;
			Vector2D direction;
			ref Emitter emitter = ref layer.Emitter;
			// Maps a 0..1 draw to -1..1, so each variance spreads evenly on both sides of its base
			// value; the same pattern is used for every randomised property below.
			float value = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = ( emitter.LifeTime + emitter.LifeTimeVariance * value );
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			{
				Vector2D diffPosition;
				Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out diffPosition );
				Vector2D.Multiply( in diffPosition, delta, out diffPosition );
				Vector2D.Add( in emitterContext.Position, in diffPosition, out particle->EmitPosition );
			}
			// The emitter function writes a shape offset into direction. Position jitter and the
			// emitter's offset from origin are then added to it.
			layer.EmitterFunction.Emit( random, layer.EmitterFunctionParameters, out direction );
			// The raw 0..1 draws in emitPosition are kept and reused as the colour-mask lookup
			// coordinates, so a particle's mask colour matches where its jitter placed it.
			emitPosition.X = random.NextFloat();
			direction.X += ( ( emitPosition.X * 2.0f ) - 1.0f ) * emitter.PositionVariance.X;
			direction.X += emitter.EmitterPosition.X - origin.X;
			emitPosition.Y = random.NextFloat();
			direction.Y += ( ( emitPosition.Y * 2.0f ) - 1.0f ) * emitter.PositionVariance.Y;
			direction.Y += emitter.EmitterPosition.Y - origin.Y;
			// The offset is passed through transform to become Position, which stays relative to
			// EmitPosition; RenderPosition is their sum.
			particle->Position.X = transform.A * direction.X + transform.B * direction.Y;
			particle->Position.Y = transform.C * direction.X + transform.D * direction.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// Adding DirectionOrigin moves the point that the launch direction is measured from,
			// so the velocity need not point straight out of the emitter offset.
			direction.X += emitter.DirectionOrigin.X;
			direction.Y += emitter.DirectionOrigin.Y;
			// A zero vector is left as it is, so Normalize never gets a zero length; such a
			// particle starts at zero speed apart from inherited velocity.
			if( direction.X != 0.0f || direction.Y != 0.0f ) {
				Vector2D.Normalize( in direction, out direction );
			}
			particle->Direction.X = transform.A * direction.X + transform.B * direction.Y;
			particle->Direction.Y = transform.C * direction.X + transform.D * direction.Y;
			// Direction holds velocity: the unit direction is passed through transform and then
			// scaled by a randomised speed.
			value = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * value;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			value = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;
			value = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;
			// Part of the emitting context's own velocity is added, scaled by SpeedInheritance.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// Mask coordinates come from the 0..1 draws: 0.5 on a 64-pixel-wide mask gives
			// (int)(0.5 * 63) = 31.
			int colorMaskImageX = ( int )( emitPosition.X * ( emitter.ColorMaskImageSize.Width - 1 ) );
			int colorMakImageY = ( int )( emitPosition.Y * ( emitter.ColorMaskImageSize.Height - 1 ) );
			unsafe {
				// The mask is read as row-major 32-bit ARGB pixels, with a row stride equal to the
				// image width.
				uint* colorMaskImagePixels = ( uint* )emitter.ColorMaskImage;
				colorMaskImagePixels += colorMaskImageX + colorMakImageY * emitter.ColorMaskImageSize.Width;
				var colorMaskPixel = new Color { Argb = *colorMaskImagePixels };
				var colorMask = new ColorF {
					R = colorMaskPixel.R * ( 1.0f / 255.0f ),
					G = colorMaskPixel.G * ( 1.0f / 255.0f ),
					B = colorMaskPixel.B * ( 1.0f / 255.0f ),
					A = colorMaskPixel.A * ( 1.0f / 255.0f )
				};
				// Each channel starts from keyframe 0 times the mask, is blended toward the
				// context colour by ColorInheritance, and then gets its variance. With colour 1,
				// mask 0.5, inheritance 0.25 and context 0.2, the result is 0.5 * 0.75 + 0.2 *
				// 0.25 = 0.425 before variance. The masks are stored because NextKeyFrame scales
				// later targets by them.
				value = 1.0f - random.NextFloat() * 2.0f;
				particle->ColorR = layer.KeyFrames[ 0 ].Color.R;
				particle->ColorMaskR = colorMask.R;
				particle->ColorR *= colorMask.R;
				particle->ColorR = particle->ColorR * ( 1.0f - emitter.ColorInheritance ) + emitterContext.Color.R * emitter.ColorInheritance;
				particle->ColorR += layer.KeyFrames[ 0 ].ColorVariance.R * value;
				value = 1.0f - random.NextFloat() * 2.0f;
				particle->ColorG = layer.KeyFrames[ 0 ].Color.G;
				particle->ColorMaskG = colorMask.G;
				particle->ColorG *= colorMask.G;
				particle->ColorG = particle->ColorG * ( 1.0f - emitter.ColorInheritance ) + emitterContext.Color.G * emitter.ColorInheritance;
				particle->ColorG += layer.KeyFrames[ 0 ].ColorVariance.G * value;
				value = 1.0f - random.NextFloat() * 2.0f;
				particle->ColorB = layer.KeyFrames[ 0 ].Color.B;
				particle->ColorMaskB = colorMask.B;
				particle->ColorB *= colorMask.B;
				particle->ColorB = particle->ColorB * ( 1.0f - emitter.ColorInheritance ) + emitterContext.Color.B * emitter.ColorInheritance;
				particle->ColorB += layer.KeyFrames[ 0 ].ColorVariance.B * value;
				value = 1.0f - random.NextFloat() * 2.0f;
				particle->ColorA = layer.KeyFrames[ 0 ].Color.A;
				particle->ColorMaskA = colorMask.A;
				particle->ColorA *= colorMask.A;
				particle->ColorA = particle->ColorA * ( 1.0f - emitter.ColorInheritance ) + emitterContext.Color.A * emitter.ColorInheritance;
				particle->ColorA += layer.KeyFrames[ 0 ].ColorVariance.A * value;
			}
			// Size follows the same inheritance blend, without a mask. RenderSizeX starts equal to
			// SizeX; turbulence later changes only RenderSizeX.
			value = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[ 0 ].Size.X;
			particle->SizeX = particle->SizeX * ( 1.0f - emitter.SizeInheritance ) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[ 0 ].SizeVariance.X * value;
			particle->RenderSizeX = particle->SizeX;
			value = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[ 0 ].Rotate + ( layer.KeyFrames[ 0 ].RotateVariance * value );
			value = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[ 0 ].Frame + layer.KeyFrames[ 0 ].FrameVariance * value;
			value = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
		}
		/// <summary>
		/// frameTime is in milliseconds: 16 gives timeStep 0.016 s and invTimeStep 62.5, which is
		/// used to turn leftover emission time into InitParticle's delta.
		/// </summary>
		public override unsafe void Update( Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime ) {
			float timeStep = frameTime * 0.001f;
			float invTimeStep = 1.0f / timeStep;
			layer.ElapsedTime += timeStep;
			// The buffer is pinned for the whole update because every particle is reached through
			// raw pointers into it.
			fixed( byte* particlesDataPins = layer.ParticlesData ) {
				Particle14139464* particles = ( Particle14139464* )particlesDataPins;
				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;
				// One stack-allocated context holds this frame's scaled gravity and wind and the
				// layer's elapsed time, shared by every StepParticle call.
				var context = stackalloc PhysicsEnvironmentContext[ 1 ];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters( layer.PhysicsEnvironment, scale, context );
				EmitterContext[] emitterContexts;
				uint particleLimit;
				float emitRate;
				for( int i = 0; i < layer.ParticlesCount; i++ ) {
					// ProcessLifeTime adds timeStep before testing, so a particle that crosses a
					// keyframe boundary is stepped by physics only on the revisit below.
					if( ProcessLifeTime( &particles[ i ], layer.KeyFrames, timeStep ) ) {
						StepParticle( layer.PhysicsEnvironment, context, &particles[ i ], timeStep );
					} else {
						if( !NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[ i ] ) ) {
							// A dead particle drops its birth context and becomes a death-layer
							// context at its last render position, velocity, colour and size, with
							// the death layer's initial burst count still to emit.
							birthLayer.RemoveEmitter( i );
							ref var emitterContext = ref deathLayer.AddEmitter();
							emitterContext.Position = particles[ i ].RenderPosition;
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = particles[ i ].Direction;
							emitterContext.Color.R = particles[ i ].ColorR;
							emitterContext.Color.G = particles[ i ].ColorG;
							emitterContext.Color.B = particles[ i ].ColorB;
							emitterContext.Color.A = particles[ i ].ColorA;
							emitterContext.Size.X = particles[ i ].RenderSizeX;
							emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0.0f;
							emitterContext.LifeTime = particles[ i ].LifeTime;
							// float.MinValue as ElapsedTime stays below zero, so the rate loop's
							// skip of negative ElapsedTime stops a failed probability roll from
							// emitting by rate; the initial burst set above still fires.
							emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
							// Swap-remove: the last particle fills the gap, so particle order is
							// not kept.
							layer.ParticlesCount--;
							particles[ i ] = particles[ layer.ParticlesCount ];
						}
						else
						{
							particles[i].ElapsedTime -= timeStep;
						}
						// The same index is revisited. After a keyframe advance, ProcessLifeTime
						// adds back the frame time taken off above, so it counts once, and a
						// particle before its next keyframe is stepped by the full frame time.
						// After a removal, the swapped-in particle is processed.
						i--;
						continue;
					}
					// The birth context of a kept particle follows it. PrevPosition keeps last
					// frame's position so child emissions can be spread along the path.
					ref var birthEmitterContext = ref birthLayer.EmitterContexts[ i ];
					birthEmitterContext.PrevPosition = birthEmitterContext.Position;
					birthEmitterContext.Position = particles[ i ].RenderPosition;
					birthEmitterContext.Direction = particles[ i ].Direction;
					birthEmitterContext.Color.R = particles[ i ].ColorR;
					birthEmitterContext.Color.G = particles[ i ].ColorG;
					birthEmitterContext.Color.B = particles[ i ].ColorB;
					birthEmitterContext.Color.A = particles[ i ].ColorA;
					birthEmitterContext.Size.X = particles[ i ].RenderSizeX;
				}
				// Prepare runs once, before any InitParticle call of this frame uses the emitter
				// function.
				layer.EmitterFunction.Prepare( layer.EmitterFunctionParameters );
				emitterContexts = layer.EmitterContexts;
				// The limit is clamped to Capacity so new particles are never written past it.
				particleLimit = ( uint )layer.EmitterEnvironment.ParticleLimit;
				if( particleLimit > layer.Capacity ) {
					particleLimit = layer.Capacity;
				}
				// Burst pass: each context emits what remains of its EmitParticleCount. The count
				// drops only when a particle is made, so a burst cut short by the limit continues
				// in later frames.
				for( int i = 0; i < layer.EmittersCount; i++ ) {
					ref var emitterContext = ref emitterContexts[ i ];
					while( emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit ) {
						// Burst particles spawn at the context's current position with delta 0 and
						// are not stepped this frame.
						InitParticle( random, layer, ref emitterContext, origin, transform, &particles[ layer.ParticlesCount ], 0.0f );
						NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[ layer.ParticlesCount ] );
						ref var birthEmitterContext = ref birthLayer.AddEmitter();
						birthEmitterContext.Position = particles[ layer.ParticlesCount ].RenderPosition;
						birthEmitterContext.PrevPosition = birthEmitterContext.Position;
						birthEmitterContext.Direction = particles[ layer.ParticlesCount ].Direction;
						birthEmitterContext.Color.R = particles[ layer.ParticlesCount ].ColorR;
						birthEmitterContext.Color.G = particles[ layer.ParticlesCount ].ColorG;
						birthEmitterContext.Color.B = particles[ layer.ParticlesCount ].ColorB;
						birthEmitterContext.Color.A = particles[ layer.ParticlesCount ].ColorA;
						birthEmitterContext.Size.X = particles[ layer.ParticlesCount ].RenderSizeX;
						birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						birthEmitterContext.EmitCount = 0.0f;
						birthEmitterContext.LifeTime = particles[ layer.ParticlesCount ].LifeTime;
						birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is the time in seconds between emissions, not a count per second.
				// With rate 0.005, a stored EmitCount of 0.002 and a step of 0.016, the total is
				// 0.018. That emits three particles with leftovers 0.013, 0.008 and 0.003, and
				// 0.003 is stored.
				emitRate = emitterEnvironment.EmissionRate;
				if( emitRate > 0.0f ) {
					for( int j = 0; j < layer.EmittersCount; j++ ) {
						ref var emitterContext = ref emitterContexts[ j ];
						// ElapsedTime advances even after Duration has passed, which is why later
						// frames keep failing the Duration test.
						float elapsedTime = ( emitterContext.ElapsedTime += timeStep );
						// A context that failed its probability roll never emits over time.
						if( elapsedTime < 0 ) continue;
						// A Duration of -1 means emission never stops by time.
						if( emitterEnvironment.Duration == -1.0f || elapsedTime <= emitterEnvironment.Duration ) {
							float emitCount;
							// The window is a fraction of the context's LifeTime: LifeTime 2,
							// start 0.25 and end 0.5 allow emission only between 0.5 and 1.0 s.
							// Outside the window the continue also skips storing EmitCount, so
							// time does not build up there.
							if( emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f ) {
								float emitStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								float emitEndTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
								if( emitterContext.ElapsedTime < emitStartTime || emitterContext.ElapsedTime > emitEndTime ) {
									continue;
								}
							}
							emitCount = emitterContext.EmitCount + timeStep;
							while( emitCount >= emitRate && layer.ParticlesCount < particleLimit ) {
								emitCount -= emitRate;
								InitParticle( random, layer, ref emitterContext, origin, transform, &particles[ layer.ParticlesCount ], emitCount * invTimeStep );
								NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[ layer.ParticlesCount ] );
								// The new particle is aged by the leftover time, so particles
								// emitted in one frame are spread out rather than bunched. If that
								// time passes a keyframe, the particle moves on to its next
								// keyframe as a live particle does, and it is not counted only when
								// NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles[ layer.ParticlesCount ], layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &particles[ layer.ParticlesCount ] ))
									kept = ProcessLifeTime(&particles[ layer.ParticlesCount ], layer.KeyFrames, 0);
								if( kept ) {
									ref var birthEmitterContext = ref birthLayer.AddEmitter();
									// PrevPosition is taken before the aging step and Position
									// after it, so this particle's own children are spread over
									// the time it has already moved.
									birthEmitterContext.PrevPosition = particles[ layer.ParticlesCount ].RenderPosition;
									StepParticle( layer.PhysicsEnvironment, context, &particles[ layer.ParticlesCount ], emitCount );
									birthEmitterContext.Position = particles[ layer.ParticlesCount ].RenderPosition;
									birthEmitterContext.Direction = particles[ layer.ParticlesCount ].Direction;
									birthEmitterContext.Color.R = particles[ layer.ParticlesCount ].ColorR;
									birthEmitterContext.Color.G = particles[ layer.ParticlesCount ].ColorG;
									birthEmitterContext.Color.B = particles[ layer.ParticlesCount ].ColorB;
									birthEmitterContext.Color.A = particles[ layer.ParticlesCount ].ColorA;
									birthEmitterContext.Size.X = particles[ layer.ParticlesCount ].RenderSizeX;
									birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// Starting timeStep below zero means the birth layer's next
									// step brings it back to emitCount, the time this particle has
									// already lived.
									birthEmitterContext.EmitCount = emitCount - timeStep;
									birthEmitterContext.LifeTime = particles[ layer.ParticlesCount ].LifeTime;
									birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
									layer.ParticlesCount++;
								}
							}
							// When the particle limit stops the loop early, the backlog is cut to
							// less than one interval. For example, 0.023 with rate 0.005 becomes
							// 0.003, which stops a burst of catch-up emissions.
							if( emitCount >= emitRate ) {
								emitCount %= emitRate;
							}
							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}
		/// <summary>
		/// KeyFrameIndex here is the keyframe being moved toward. The result is true while age is
		/// before its start time: with LifeTime 2 and StartTimePercent 0.5, it stays true until
		/// ElapsedTime reaches 1.0.
		/// </summary>
		protected unsafe bool ProcessLifeTime( Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds ) {
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[ particle->KeyFrameIndex ].StartTimePercent * particle->LifeTime;
		}
		/// <summary>
		/// Gravity and wind are scaled per axis once per frame, not per particle.
		/// </summary>
		protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context ) {
			Vector2D.Multiply( scale, environment.Gravity, out context->Gravity );
			Vector2D.Multiply( scale, environment.Wind, out context->Wind );
		}
		/// <summary>
		/// Semi-implicit Euler step. Colour, size, rotation and frame change linearly by their
		/// per-second deltas. Acceleration is the sum of radial and tangential terms around the
		/// emit point, gravity, magnet pull and drag. Velocity is updated before position, and wind
		/// moves position directly without changing velocity.
		/// </summary>
		protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds ) {
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D gravity = Vector2D.Zero;
			// Radial and tangential acceleration are skipped at the emit point, where no radial
			// direction exists.
			if( particle->Position.X != 0.0f || particle->Position.Y != 0.0f ) {
				Vector2D.Normalize( particle->Position, out var radial );
				// The tangential direction is the radial one turned a quarter turn, so
				// TangentialAccel swirls the particle around its emit point.
				var tangential = new Vector2D( radial.Y, -radial.X );
				radial.X *= particle->RadialAccel;
				radial.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				gravity.X = radial.X + tangential.X;
				gravity.Y = radial.Y + tangential.Y;
			}
			gravity.X += context->Gravity.X;
			gravity.Y += context->Gravity.Y;
			{
				Vector2D magnetPosition;
				// Magnet pull grows with the distance from the particle's unblended position to
				// MagneticPoint, like a spring.
				magnetPosition.X = ( physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X ) * physicsEnvironment.MagneticForce;
				magnetPosition.Y = ( physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y ) * physicsEnvironment.MagneticForce;
				Vector2D.Add( gravity, magnetPosition, out gravity );
			}
			{
				Vector2D airResistance;
				// Drag is opposite to velocity and proportional to it.
				airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
				airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
				Vector2D.Add( gravity, airResistance, out gravity );
			}
			particle->Direction.X += gravity.X * timeInSeconds;
			particle->Direction.Y += gravity.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			{
				// The blend grows linearly with age: at half the lifetime with multiplier 1, the
				// render position sits halfway to BlendPosition. Only RenderPosition is blended,
				// so the physics state in Position is not affected.
				float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
				Vector2D.Mix( particle->RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition );
			}
			// The turbulence lookup drifts with layer time through TurbulenceEvolution and is
			// truncated to whole pixels.
			int turbulenceX = ( int )( particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime );
			int turbulenceY = ( int )( particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime );
			turbulenceX = turbulenceX < 0 ? -turbulenceX : turbulenceX;
			turbulenceY = turbulenceY < 0 ? -turbulenceY : turbulenceY;
			// Mirrored tiling: odd tiles are read flipped so the map repeats without seams. With
			// width 64 and x = 70, the tile is 1 and the remainder 6, and the odd flip gives 6 +
			// (63 - 12) = 57.
			int containerX = turbulenceX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int containerY = turbulenceY / physicsEnvironment.TurbulenceMapImageSize.Height;
			turbulenceX = turbulenceX - containerX * physicsEnvironment.TurbulenceMapImageSize.Width;
			turbulenceY = turbulenceY - containerY * physicsEnvironment.TurbulenceMapImageSize.Height;
			turbulenceX += ( physicsEnvironment.TurbulenceMapImageSize.Width - 1 - ( turbulenceX << 1 ) ) * ( containerX & 1 );
			turbulenceY += ( physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ( turbulenceY << 1 ) ) * ( containerY & 1 );
			// Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
			// is capped at full strength.
			float turbulenceActuality = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if( turbulenceActuality > 1.0f ) {
				turbulenceActuality = 1.0f;
			}
			{
				byte* turbulenceImagePixels = ( byte* )physicsEnvironment.TurbulenceMapImage;
				Vector2D turbulence;
				// Both axes come from the same byte map; Y is read from the vertically flipped
				// row. Dividing by 127 and subtracting 1 maps byte 0 to -1 and 127 to 0.
				turbulence.X = turbulenceImagePixels[ turbulenceY * physicsEnvironment.TurbulenceMapImageSize.Width + turbulenceX ];
				turbulence.Y = turbulenceImagePixels[ ( physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceY ) * physicsEnvironment.TurbulenceMapImageSize.Width + turbulenceX ];
				Vector2D.Multiply( turbulence, 1.0f / 127.0f, out turbulence );
				Vector2D.Subtract( turbulence, 1.0f, out turbulence );
				Vector2D turbulencePosition;
				Vector2D.Multiply( turbulence, physicsEnvironment.TurbulenceAffectPosition * turbulenceActuality, out turbulencePosition );
				Vector2D.Add( particle->RenderPosition, turbulencePosition, out particle->RenderPosition );
				float scaleFactor = physicsEnvironment.TurbulenceAffectSize * turbulenceActuality;
				// Only the X turbulence value changes size, and only RenderSizeX, so the change
				// never builds up in SizeX. A negative result is clamped to zero.
				particle->RenderSizeX += turbulence.X * scaleFactor;
				if( particle->RenderSizeX < 0.0f ) {
					particle->RenderSizeX = 0.0f;
				}
			}
		}
		protected unsafe bool NextKeyFrame( Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle ) {
			// On the final keyframe the particle either dies (returns false) or restarts at
			// keyframe 0 with its time reset, if Loopback is set. A particle with no lifetime dies
			// even with Loopback.
			if( particle->KeyFrameIndex >= keyframes.Length - 1 ) {
				if( !emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f ) {
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}
			// The update flags come from the keyframe being left, before the index advances.
			ref var currentKeyFrame = ref keyframes[ particle->KeyFrameIndex ];
			var flags = currentKeyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			float speed;
			float value;
			float colorR;
			float colorG;
			float colorB;
			float colorA;
			ref var nextKeyFrame = ref keyframes[ particle->KeyFrameIndex ];
			// speed is 1 over the seconds left until the next keyframe, so each delta reaches its
			// target exactly then. With LifeTime 2, StartTimePercent 0.5, ElapsedTime 0.2, current
			// 0.4 and target 1, speed is 1.25 and the delta is 0.75 per second over 0.8 s.
			speed = 1.0f / ( nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime );
			// Properties whose flag is clear get a zero delta and hold their value; colour targets
			// are scaled by the particle's stored mask.
			if( ( flags & ParticlesFlags.ColorR ) != 0 ) {
				value = 1.0f - random.NextFloat() * 2.0f;
				colorR = nextKeyFrame.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = ( colorR + nextKeyFrame.ColorVariance.R * value - particle->ColorR ) * speed;
			} else {
				particle->DeltaColorR = 0.0f;
			}
			if( ( flags & ParticlesFlags.ColorG ) != 0 ) {
				value = 1.0f - random.NextFloat() * 2.0f;
				colorG = nextKeyFrame.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = ( colorG + nextKeyFrame.ColorVariance.G * value - particle->ColorG ) * speed;
			} else {
				particle->DeltaColorG = 0.0f;
			}
			if( ( flags & ParticlesFlags.ColorB ) != 0 ) {
				value = 1.0f - random.NextFloat() * 2.0f;
				colorB = nextKeyFrame.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = ( colorB + nextKeyFrame.ColorVariance.B * value - particle->ColorB ) * speed;
			} else {
				particle->DeltaColorB = 0.0f;
			}
			if( ( flags & ParticlesFlags.ColorA ) != 0 ) {
				value = 1.0f - random.NextFloat() * 2.0f;
				colorA = nextKeyFrame.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = ( colorA + nextKeyFrame.ColorVariance.A * value - particle->ColorA ) * speed;
			} else {
				particle->DeltaColorA = 0.0f;
			}
			if( ( flags & ParticlesFlags.SizeX ) != 0 ) {
				value = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = ( nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * value - particle->SizeX ) * speed;
			} else {
				particle->DeltaSizeX = 0.0f;
			}
			if( ( flags & ParticlesFlags.Rotate ) != 0 ) {
				value = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = ( nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * value - particle->Rotate ) * speed;
			} else {
				particle->DeltaRotate = 0.0f;
			}
			// A single draw serves both branches. Without the Frame flag, FrameSpeed is re-rolled
			// from the emitter instead of being aimed at a target frame.
			value = 1.0f - random.NextFloat() * 2.0f;
			if( ( flags & ParticlesFlags.Frame ) != 0 ) {
				particle->FrameSpeed = ( nextKeyFrame.Frame + nextKeyFrame.FrameVariance * value - particle->Frame ) * speed;
			} else {
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
			}
			return true;
		}
	}
}
