/*
 * Advances one particle layer by one frame: it ages and moves the particles stored in the layer's
 * raw byte buffer, removes those whose keyframe timeline has ended, and emits new particles in
 * bursts and at a steady rate. Update drives the frame. InitParticle fills a new particle from the
 * emitter and an emitter context, NextKeyFrame sets per-second rates that carry a particle to its
 * next keyframe, ProcessLifeTime ages a particle and reports whether it is still before that
 * keyframe, and StepParticle applies color, size, frame and physics. Update treats birth-layer
 * emitter context i as belonging to particle i: it adds one with each new particle, removes it
 * when that particle ends, and refreshes it every frame. A particle that ends passes its final
 * state to a new context in the death layer.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater
    /// </summary>
    public class LayerUpdater2127807999 : LayerUpdater
    {
        /// <summary>
        /// Particle size
        /// </summary>
		public unsafe override int ParticleSize
        {
            // This is the stride Update uses when it reads the layer's byte buffer as an array of
            // these structs.
            get { return sizeof(Particle13877320); }
        }

        /// <summary>
        /// Initialize the particle
        /// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
			Vector2D rnd, tmp;
            ref Emitter emitter = ref layer.Emitter;
            // Maps a draw r to 1 - 2r, so for r between 0 and 1 it gives a signed factor between
            // -1 and 1. Each variance below scales a factor made this way.
            float d = 1.0f - (random.NextFloat() * 2);

			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * d;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0f;

			Vector2D p = default;
			// Sets the spawn point between the context's current and previous position, with delta
			// as the fraction back toward the previous one. For example, delta 0.25 places it a
			// quarter of the way back, and delta 0 places it at the current position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out p);
			Vector2D.Multiply(in p, delta, out p);
			Vector2D.Add(in emitterContext.Position, in p, out (*particle).EmitPosition);

			// The emitter function's offset gets a uniform jitter of up to PositionVariance on
			// each axis. The raw draws in rnd are kept and later pick the color-mask pixel, so the
			// mask color follows the position jitter.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out tmp);
            rnd.X = random.NextFloat();
			tmp.X += (rnd.X * 2 - 1) * emitter.PositionVariance.X;
			// The offset is taken relative to origin and then turned by the 2x2 part of transform
			// only. Position stays an offset from EmitPosition, and RenderPosition is the sum of
			// the two.
			tmp.X += emitter.EmitterPosition.X - origin.X;

            rnd.Y = random.NextFloat();
			tmp.Y += (rnd.Y * 2 - 1) * emitter.PositionVariance.Y;
			tmp.Y += emitter.EmitterPosition.Y - origin.Y;
			(*particle).Position.X = transform.A * tmp.X + transform.B * tmp.Y;
			(*particle).Position.Y = transform.C * tmp.X + transform.D * tmp.Y;

			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            d = 1.0f - (random.NextFloat() * 2);
            // Angle and its variance are in degrees. The unit direction is turned by the same
            // matrix as the position and then scaled by the randomized speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * d), out float cos, out float sin);
			(*particle).Direction.X = transform.A * cos + transform.B * sin;
			(*particle).Direction.Y = transform.C * cos + transform.D * sin;

            d = 1.0f - (random.NextFloat() * 2);
            float speed = emitter.Speed + emitter.SpeedVariance * d;
			(*particle).Direction.X *= speed;
			(*particle).Direction.Y *= speed;

            // The radial and tangential accelerations are fixed per particle here, and
            // StepParticle applies them relative to the particle's offset.
            d = 1.0f - (random.NextFloat() * 2);
			(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * d;

            d = 1.0f - (random.NextFloat() * 2);
			(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * d;

			(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// The pixel is picked by the jitter draws scaled to the last index. For example, width
			// 64 and rnd.X 0.5 give column (int)(0.5*63) = 31. The image needs at least one pixel
			// on each axis.
			int colorMaskX = (int)(rnd.X * (emitter.ColorMaskImageSize.Width - 1));
			int colorMaskY = (int)(rnd.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* colorMaskPixelPtr = (uint*)((IntPtr)emitter.ColorMaskImage).ToPointer();
			// The image is read as row-major 32-bit pixels with a stride of Width pixels.
			colorMaskPixelPtr += colorMaskX + colorMaskY * emitter.ColorMaskImageSize.Width;
			Color colorMask;
			colorMask.Argb = *colorMaskPixelPtr;
			// Each 0–255 channel becomes 0–1, so the mask scales the keyframe color.
			const float vFrac = 1.0f / 255.0f;
			ColorF colorMaskF;
			colorMaskF.R = colorMask.R * vFrac;
			colorMaskF.G = colorMask.G * vFrac;
			colorMaskF.B = colorMask.B * vFrac;
			colorMaskF.A = colorMask.A * vFrac;

            // Each channel starts from keyframe 0's color times the mask, blends toward the
            // context's color by ColorInheritance, and then adds variance. For example, 0.8 after
            // the mask, parent 0.4 and inheritance 0.25 give 0.8*0.75 + 0.4*0.25 = 0.7. The mask
            // is also stored because NextKeyFrame applies it to each later keyframe's color.
            d = 1.0f - (random.NextFloat() * 2);
			(*particle).ColorR = layer.KeyFrames[0].Color.R;
			(*particle).ColorMaskR = colorMaskF.R;
			(*particle).ColorR *= colorMaskF.R;
			(*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * d;

            d = 1.0f - (random.NextFloat() * 2);
			(*particle).ColorG = layer.KeyFrames[0].Color.G;
			(*particle).ColorMaskG = colorMaskF.G;
			(*particle).ColorG *= colorMaskF.G;
			(*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * d;

            d = 1.0f - (random.NextFloat() * 2);
			(*particle).ColorB = layer.KeyFrames[0].Color.B;
			(*particle).ColorMaskB = colorMaskF.B;
			(*particle).ColorB *= colorMaskF.B;
			(*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * d;

			d = 1.0f - (random.NextFloat() * 2);
			(*particle).ColorA = layer.KeyFrames[0].Color.A;
			(*particle).ColorMaskA = colorMaskF.A;
			(*particle).ColorA *= colorMaskF.A;
			(*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * d;

			// Size is blended with the context's size but is not masked. RenderSizeX starts equal
			// to SizeX.
			d = 1.0f - (random.NextFloat() * 2);
			(*particle).SizeX = layer.KeyFrames[0].Size.X;
			(*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * d;
			(*particle).RenderSizeX = (*particle).SizeX;

			d = 1.0f - (random.NextFloat() * 2);
			(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * d;

			d = 1.0f - (random.NextFloat() * 2);
			(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * d;
		}

		/// <summary>
		/// The order matters. Existing particles are aged, stepped or ended first, and their
		/// birth-layer contexts are refreshed. Burst emission follows, then rate emission, and both
		/// are capped by the particle limit.
		/// </summary>
		public unsafe override void Update( Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime )
		{
			// frameTime is in milliseconds.
			float timeInSeconds = frameTime * 0.001f;
			// Turns leftover seconds into a fraction of this frame, which InitParticle uses to
			// place a particle back along the emitter's motion.
			float timeDamper = 1f / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;

			// Pins the byte array so the particle pointers stay valid for the whole frame.
			fixed ( byte* pParticlesData = layer.ParticlesData )
			{
				Particle13877320* pParticles = ( Particle13877320* )pParticlesData;
				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;

				// Holds gravity and wind scaled once per frame and is shared by every StepParticle
				// call below.
				PhysicsEnvironmentContext* pPhysicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];

				pPhysicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters( in layer.PhysicsEnvironment, in scale, pPhysicsEnvironmentContext );

				for ( int i = 0; i < layer.ParticlesCount; i++ )
				{
					// While the particle has not reached its current keyframe's start time, it is
					// simply stepped.
					if ( ProcessLifeTime( &pParticles[ i ], layer.KeyFrames, timeInSeconds ) )
					{
						StepParticle( layer.PhysicsEnvironment, pPhysicsEnvironmentContext, &pParticles[ i ], timeInSeconds );
					}
					else
					{
						// If no keyframe follows, the particle ends. Its birth-layer context goes,
						// and a death-layer context starts at the particle's final render position
						// with its direction, color, size and lifetime.
						if ( !NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &pParticles[ i ] ) )
						{
							birthLayer.RemoveEmitter( i );

							ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
							emitterContext.Position = pParticles[ i ].RenderPosition;
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = pParticles[ i ].Direction;
							emitterContext.Color.R = pParticles[ i ].ColorR;
							emitterContext.Color.G = pParticles[ i ].ColorG;
							emitterContext.Color.B = pParticles[ i ].ColorB;
							emitterContext.Color.A = pParticles[ i ].ColorA;
							emitterContext.Size.X = pParticles[ i ].RenderSizeX;
							emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0;
							emitterContext.LifeTime = pParticles[ i ].LifeTime;
							// Emission starts at 0 only with EmitProbability. Otherwise it starts
							// at float.MinValue, the most negative float, so frame time added to
							// it keeps it negative.
							emitterContext.ElapsedTime = ( random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ) ? 0f : float.MinValue;

							// Swap-remove: the last particle moves into slot i, and the i-- below
							// makes the loop visit it at this index.
							layer.ParticlesCount--;
							pParticles[ i ] = pParticles[ layer.ParticlesCount ];
						}
						else
						{
							// The particle has moved to its next keyframe. Undoing this frame's
							// time lets the revisit add it once more, so its age ends up counted
							// once and is checked against the new keyframe.
							pParticles[i].ElapsedTime -= timeInSeconds;
						}

						i--;
						continue;
					}

					// Shifts Position into PrevPosition before writing the new one, so particles
					// emitted from this context can be spread along the path moved this frame.
					ref EmitterContext emitterContextBirthLayer = ref birthLayer.EmitterContexts[ i ];
					emitterContextBirthLayer.PrevPosition = emitterContextBirthLayer.Position;
					emitterContextBirthLayer.Position = pParticles[ i ].RenderPosition;
					emitterContextBirthLayer.Direction = pParticles[ i ].Direction;
					emitterContextBirthLayer.Color.R = pParticles[ i ].ColorR;
					emitterContextBirthLayer.Color.G = pParticles[ i ].ColorG;
					emitterContextBirthLayer.Color.B = pParticles[ i ].ColorB;
					emitterContextBirthLayer.Color.A = pParticles[ i ].ColorA;
					emitterContextBirthLayer.Size.X = pParticles[ i ].RenderSizeX;
				}

				// Prepares the emitter function before any Emit call in the two emission passes.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				// These are this layer's own contexts, not the birth layer's.
				EmitterContext[] birthLayerEmitterContexts = layer.EmitterContexts;
				// A negative ParticleLimit becomes a large unsigned value and is then cut to
				// Capacity like any limit above it.
				uint particleLimit = ( uint )layer.EmitterEnvironment.ParticleLimit;

				if ( particleLimit > layer.Capacity )
				{
					particleLimit = layer.Capacity;
				}

				// Burst pass: each context emits its remaining EmitParticleCount at its current
				// position. What the limit stops stays counted and is emitted in a later frame
				// when room frees up.
				for ( int i = 0; i < layer.EmittersCount; i++ )
				{
					ref EmitterContext emitterContext = ref birthLayerEmitterContexts[ i ];

					while ( emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit )
					{
						InitParticle( random, layer, ref emitterContext, origin, transform, &pParticles[ layer.ParticlesCount ], 0 );
						// Sets the rates from keyframe 0 toward keyframe 1.
						NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &pParticles[ layer.ParticlesCount ] );

						ref EmitterContext emitterContextBirthLayer = ref birthLayer.AddEmitter();
						emitterContextBirthLayer.Position = pParticles[ layer.ParticlesCount ].RenderPosition;
						emitterContextBirthLayer.PrevPosition = emitterContextBirthLayer.Position;
						emitterContextBirthLayer.Direction = pParticles[ layer.ParticlesCount ].Direction;
						emitterContextBirthLayer.Color.R = pParticles[ layer.ParticlesCount ].ColorR;
						emitterContextBirthLayer.Color.G = pParticles[ layer.ParticlesCount ].ColorG;
						emitterContextBirthLayer.Color.B = pParticles[ layer.ParticlesCount ].ColorB;
						emitterContextBirthLayer.Color.A = pParticles[ layer.ParticlesCount ].ColorA;
						emitterContextBirthLayer.Size.X = pParticles[ layer.ParticlesCount ].RenderSizeX;
						emitterContextBirthLayer.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						emitterContextBirthLayer.EmitCount = 0f;
						emitterContextBirthLayer.LifeTime = pParticles[ layer.ParticlesCount ].LifeTime;
						emitterContextBirthLayer.ElapsedTime = ( random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ) ? 0f : float.MinValue;

						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				// Rate pass: EmissionRate is the time between particles, and EmitCount carries
				// time left over from earlier frames.
				ref var environment = ref layer.EmitterEnvironment;
				float emissionRate = environment.EmissionRate;

				if ( emissionRate > 0 )
				{
					for ( int i = 0; i < layer.EmittersCount; i++ )
					{
						ref EmitterContext emitterContext = ref birthLayerEmitterContexts[ i ];
						float lastElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if ( lastElapsedTime < 0 )
						{
							continue;
						}

						// A Duration of -1 means the context emits for as long as it lasts.
						if ( environment.Duration != -1 && lastElapsedTime > environment.Duration )
						{
							continue;
						}

						// Limits emission to a window given as fractions of the context's
						// LifeTime. The check is skipped for the full window of 0 to 1.
						if ( environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f )
						{
							float f = environment.StartEmitTimePercent * emitterContext.LifeTime;
							float t = environment.EndEmitTimePercent * emitterContext.LifeTime;

							if ( emitterContext.ElapsedTime < f || emitterContext.ElapsedTime > t )
							{
								continue;
							}
						}

						// For example, with rate 0.01, a carried value of 0.003 and a frame of
						// 0.016, the total is 0.019. One particle is emitted, leaving 0.009, which
						// is less than 0.01, so the loop stops and 0.009 is carried.
						float elapsedTime = emitterContext.EmitCount + timeInSeconds;

						while ( elapsedTime >= emissionRate && layer.ParticlesCount < particleLimit )
						{
							elapsedTime -= emissionRate;

							// The leftover time is how long ago within this frame the particle
							// should have been born. In the example, 0.009/0.016 = 0.5625 of the
							// way back toward PrevPosition.
							InitParticle( random, layer, ref emitterContext, origin, transform, &pParticles[ layer.ParticlesCount ], elapsedTime * timeDamper );
							NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &pParticles[ layer.ParticlesCount ] );

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&pParticles[ layer.ParticlesCount ], layer.KeyFrames, elapsedTime);
							while (!kept && NextKeyFrame( random, layer.Emitter, layer.KeyFrames, &pParticles[ layer.ParticlesCount ] ))
								kept = ProcessLifeTime(&pParticles[ layer.ParticlesCount ], layer.KeyFrames, 0);
							if ( kept )
							{
								ref EmitterContext emitterContextBirthLayer = ref birthLayer.AddEmitter();
								// PrevPosition is taken before the particle is stepped by its
								// leftover age, so its birth-layer context records that first
								// movement.
								emitterContextBirthLayer.PrevPosition = pParticles[ layer.ParticlesCount ].RenderPosition;

								StepParticle( layer.PhysicsEnvironment, pPhysicsEnvironmentContext, &pParticles[ layer.ParticlesCount ], elapsedTime );

								emitterContextBirthLayer.Position = pParticles[ layer.ParticlesCount ].RenderPosition;
								emitterContextBirthLayer.Direction = pParticles[ layer.ParticlesCount ].Direction;
								emitterContextBirthLayer.Color.R = pParticles[ layer.ParticlesCount ].ColorR;
								emitterContextBirthLayer.Color.G = pParticles[ layer.ParticlesCount ].ColorG;
								emitterContextBirthLayer.Color.B = pParticles[ layer.ParticlesCount ].ColorB;
								emitterContextBirthLayer.Color.A = pParticles[ layer.ParticlesCount ].ColorA;
								emitterContextBirthLayer.Size.X = pParticles[ layer.ParticlesCount ].RenderSizeX;
								emitterContextBirthLayer.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								// The negative value plus one frame's time equals the particle's
								// age, so a child context emits as if its time began at the
								// particle's birth.
								emitterContextBirthLayer.EmitCount = elapsedTime - timeInSeconds;
								emitterContextBirthLayer.LifeTime = pParticles[ layer.ParticlesCount ].LifeTime;
								emitterContextBirthLayer.ElapsedTime = ( random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ) ? 0f : float.MinValue;

								layer.ParticlesCount++;
							}
						}

						// Reached only when the limit stopped the loop. Leftover time beyond one
						// interval is dropped, so for example 0.035 at rate 0.01 keeps 0.005 and
						// no backlog builds.
						if ( elapsedTime >= emissionRate )
						{
							elapsedTime %= emissionRate;
						}

						emitterContext.EmitCount = elapsedTime;
					}
				}
			}
		}

		protected unsafe bool ProcessLifeTime( Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds )
		{
			(*particle).ElapsedTime += timeInSeconds;

			// KeyFrameIndex points at the keyframe being approached. The particle stays in the
			// current segment until its age reaches that keyframe's start fraction times its
			// lifetime.
			return ( *particle ).ElapsedTime < keyFrames[ ( *particle ).KeyFrameIndex ].StartTimePercent * ( *particle ).LifeTime;
		}

		protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context )
		{
			// Scaled once per frame from the unscaled environment, so every step in the frame
			// reads the same gravity and wind.
			Vector2D.Multiply( in scale, in environment.Gravity, out (*context).Gravity );
			Vector2D.Multiply( in scale, in environment.Wind, out (*context).Wind );
		}

		protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds )
		{
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;

			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

			// Net acceleration for this step. Radial and tangential terms apply only when the
			// particle is off its emit point, because a zero offset has no direction to normalize.
			Vector2D result = Vector2D.Zero;

			if ( ( *particle ).Position.X != 0 || ( *particle ).Position.Y != 0 )
			{
                Vector2D rotation = default;
                Vector2D.Normalize(in (*particle).Position, out rotation);
				Vector2D radialAccel = rotation;
				// The tangent is the unit offset turned by a right angle, and the radial term
				// points along the offset itself.
				Vector2D tangentialAccel = new Vector2D( rotation.Y, -rotation.X );

				radialAccel.X *= (*particle).RadialAccel;
				radialAccel.Y *= (*particle).RadialAccel;

				tangentialAccel.X *= (*particle).TangentialAccel;
				tangentialAccel.Y *= (*particle).TangentialAccel;

				result.X = radialAccel.X + tangentialAccel.X;
				result.Y = radialAccel.Y + tangentialAccel.Y;
			}

			result.X += (*context).Gravity.X;
			result.Y += (*context).Gravity.Y;

			Vector2D magneticForce;
            // The pull grows with the distance from the magnetic point to the unblended position,
            // EmitPosition plus Position.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in result, in magneticForce, out result);

			Vector2D airResistance;
            // Drag opposes the current velocity in proportion to it.
            airResistance.X = (-(*particle).Direction.X) * physicsEnvironment.AirResistance;
            airResistance.Y = (-(*particle).Direction.Y) * physicsEnvironment.AirResistance;

            Vector2D.Add(in result, in airResistance, out result);

			(*particle).Direction.X += result.X * timeInSeconds;
			(*particle).Direction.Y += result.Y * timeInSeconds;

			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

			(*particle).Position.X += (*context).Wind.X * timeInSeconds;
			(*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

			//Mix Blend
			float zeroBlend = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // Blend and Bezier act on RenderPosition only. Position is not changed, so neither
            // builds up across frames. The blend amount is the particle's life fraction times
            // BlendAlphaMultiplier.
            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, zeroBlend, out (*particle).RenderPosition);

            //bezier interpolation
            float bezierTime = (*particle).ElapsedTime / (*particle).LifeTime;

            Vector2D bezierPosition = default;
            // The curve is sampled at the life fraction and added as an offset.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, bezierTime, out bezierPosition);

            Vector2D.Add(in (*particle).RenderPosition, in bezierPosition, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Returns false when the particle has finished its last keyframe and the emitter does not
        /// loop. Otherwise it sets per-second rates that reach the next keyframe's values when that
        /// keyframe starts. With fewer than two keyframes it returns false.
        /// </summary>
        protected unsafe bool NextKeyFrame( XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle )
		{
			// The index is at the last keyframe. With Loopback the particle restarts its timeline
			// at keyframe 0. A particle with no lifetime ends even with Loopback.
			if ( ( *particle ).KeyFrameIndex >= keyframes.Length - 1 )
			{
				if ( !emitter.Loopback || keyframes.Length < 2 || ( *particle ).LifeTime <= 0f )
				{
					return false;
				}

				( *particle ).KeyFrameIndex = 0;
				( *particle ).ElapsedTime = 0f;
			}

			// The current keyframe's flags decide which values are carried toward the next
			// keyframe.
			ref KeyFrame2 currentKeyframe = ref keyframes[ ( *particle ).KeyFrameIndex ];
			ParticlesFlags updateFlags = currentKeyframe.UpdateFlags;

			( *particle ).KeyFrameIndex++;

			float u;
			float d;

			ref KeyFrame2 nextKeyframe = ref keyframes[ ( *particle ).KeyFrameIndex ];
			// The inverse of the time left until the next keyframe starts. For example, lifetime
			// 2, start fraction 0.5 and age 0.2 leave 0.8 s, so u is 1.25, and red going from 0.2
			// to 1.0 changes at 1.0 per second.
			u = 1.0f / ( nextKeyframe.StartTimePercent * ( *particle ).LifeTime - ( *particle ).ElapsedTime );

			if ( ( updateFlags & ParticlesFlags.ColorR ) != 0 )
			{
				d = 1.0f - ( random.NextFloat() * 2 );
				// The target color is masked with the particle's stored mask, so it stays on the
				// same scale as the starting color.
				float f = nextKeyframe.Color.R * ( *particle ).ColorMaskR;
				( *particle ).DeltaColorR = ( f + nextKeyframe.ColorVariance.R * d - ( *particle ).ColorR ) * u;
			}
			else
			{
				( *particle ).DeltaColorR = 0;
			}

			if ( ( updateFlags & ParticlesFlags.ColorG ) != 0 )
			{
				d = 1.0f - ( random.NextFloat() * 2 );
				float f = nextKeyframe.Color.G * ( *particle ).ColorMaskG;
				( *particle ).DeltaColorG = ( f + nextKeyframe.ColorVariance.G * d - ( *particle ).ColorG ) * u;
			}
			else
			{
				( *particle ).DeltaColorG = 0;
			}

			if ( ( updateFlags & ParticlesFlags.ColorB ) != 0 )
			{
				d = 1.0f - ( random.NextFloat() * 2 );
				float f = nextKeyframe.Color.B * ( *particle ).ColorMaskB;
				( *particle ).DeltaColorB = ( f + nextKeyframe.ColorVariance.B * d - ( *particle ).ColorB ) * u;
			}
			else
			{
				( *particle ).DeltaColorB = 0;
			}

			if ( ( updateFlags & ParticlesFlags.ColorA ) != 0 )
			{
				d = 1.0f - ( random.NextFloat() * 2 );
				float f = nextKeyframe.Color.A * ( *particle ).ColorMaskA;
				( *particle ).DeltaColorA = ( f + nextKeyframe.ColorVariance.A * d - ( *particle ).ColorA ) * u;
			}
			else
			{
				( *particle ).DeltaColorA = 0;
			}

			// Size targets are not masked, as when the particle is created.
			if ( ( updateFlags & ParticlesFlags.SizeX ) != 0 )
			{
				d = 1.0f - ( random.NextFloat() * 2 );
				( *particle ).DeltaSizeX = ( nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * d - ( *particle ).SizeX ) * u;
			}
			else
			{
				( *particle ).DeltaSizeX = 0;
			}

			// Drawn before the flag test and used in both branches. It gives either a rate toward
			// the next frame value or a fresh frame speed from the emitter.
			d = 1.0f - ( random.NextFloat() * 2 );

			if ( ( updateFlags & ParticlesFlags.Frame ) != 0 )
			{
				( *particle ).FrameSpeed = ( nextKeyframe.Frame + nextKeyframe.FrameVariance * d - ( *particle ).Frame ) * u;
			}
			else
			{
				( *particle ).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * d;
			}

			return true;
		}
	}
}
