/*
 * Simulates a particle layer whose particles are raw records packed into the layer's byte buffer.
 * Update converts the frame time to seconds, then ages and steps each live particle. It moves
 * particles across keyframes through NextKeyFrame and drops finished ones by swapping in the last
 * record. It then spawns burst particles from each emitter context and, when an emission interval
 * is set, timed particles whose spawn point and age are spread across the frame. InitParticle sets
 * starting values, NextKeyFrame computes per-second rates toward the next keyframe, and
 * StepParticle applies those rates plus physics; a new particle goes through InitParticle and then
 * NextKeyFrame before it is stepped.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1048036844 : LayerUpdater
    {
        /// <summary>
        /// Size in bytes of one particle record, matching the stride used when ParticlesData is
        /// cast to Particle7848008 pointers below.
        /// </summary>
        public override unsafe int ParticleSize => sizeof( Particle7848008 );


        /// <summary>
        /// delta picks the spawn point between the emitter's current position (0) and its previous
        /// one (1), so particles born earlier in a frame start nearer where the emitter was. Random
        /// numbers are drawn in a fixed order, so reordering the steps changes what a given seed
        /// produces.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin,
            in Matrix2D transform, Particle7848008* particle, float delta )
        {
            var emitPosition = new Vector2D();
            var position = new Vector2D();
            ref Emitter emitter = ref layer.Emitter;

            // With NextFloat in the range 0 to 1, this gives a signed factor from -1 to 1, so each
            // variance spreads evenly around its base value; the same pattern recurs below.
            float v = 1f - random.NextFloat() * 2f;

            particle->LifeTime = emitter.LifeTime + ( emitter.LifeTimeVariance * v );
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D deltaPos = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta; e.g. delta 0.25 places
            // it a quarter of the way back toward PrevPosition.
            Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out deltaPos );
            Vector2D.Multiply( in deltaPos, delta, out deltaPos );
            Vector2D.Add( in emitterContext.Position, in deltaPos, out particle->EmitPosition );
            // The emitter function supplies a shape offset, to which per-axis jitter and the
            // emitter's offset from origin are added below.
            layer.EmitterFunction.Emit( random, in layer.EmitterFunctionParameters, out position );
            emitPosition.X = random.NextFloat();
            position.X += ( emitPosition.X * 2 - 1 ) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            emitPosition.Y = random.NextFloat();
            position.Y += ( emitPosition.Y * 2 - 1 ) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of transform is applied: Position stays an offset relative to
            // EmitPosition, and RenderPosition is their sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction is taken from the untransformed offset shifted by DirectionOrigin, then
            // normalized and turned by the same matrix.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            // A zero vector is left as is, so the particle gets no launch velocity from speed and
            // moves only by inheritance and forces.
            if( position.X != 0f || position.Y != 0f )
            {
                Vector2D.Normalize( in position, out position );
            }

            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            v = 1f - random.NextFloat() * 2f;

            float speed = emitter.Speed + ( emitter.SpeedVariance * v );

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            v = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + ( emitter.RadialAccelVariance * v );

            v = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + ( emitter.TangentialAccelVariance * v );

            // Part of the emitter's own movement is added on top of the launch velocity;
            // SpeedInheritance 0 adds none.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            v = 1.0f - random.NextFloat() * 2.0f;
            // Each channel blends keyframe 0 with the emitter context's color by ColorInheritance
            // (0 keeps the keyframe, 1 takes the context), then adds variance; e.g. keyframe 0.8,
            // context 0.2 and inheritance 0.5 give 0.5 before variance.
            particle->ColorR = layer.KeyFrames[ 0 ].Color.R;
            particle->ColorR = particle->ColorR * ( 1f - emitter.ColorInheritance ) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[ 0 ].ColorVariance.R * v;

            v = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[ 0 ].Color.G;
            particle->ColorG = particle->ColorG * ( 1f - emitter.ColorInheritance ) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[ 0 ].ColorVariance.G * v;

            v = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[ 0 ].Color.B;
            particle->ColorB = particle->ColorB * ( 1f - emitter.ColorInheritance ) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[ 0 ].ColorVariance.B * v;

            v = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[ 0 ].Color.A;
            particle->ColorA = particle->ColorA * ( 1f - emitter.ColorInheritance ) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[ 0 ].ColorVariance.A * v;

            v = 1.0f - random.NextFloat() * 2.0f;
            // Size follows the same blend with SizeInheritance; the render size starts equal to
            // the simulated size.
            particle->SizeX = layer.KeyFrames[ 0 ].Size.X;
            particle->SizeX = particle->SizeX * ( 1f - emitter.SizeInheritance ) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[ 0 ].SizeVariance.X * v;
            particle->RenderSizeX = particle->SizeX;

            v = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[ 0 ].Size.Y;
            particle->SizeY = particle->SizeY * ( 1f - emitter.SizeInheritance ) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[ 0 ].SizeVariance.Y * v;
            particle->RenderSizeY = particle->SizeY;

            v = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[ 0 ].Rotate + ( layer.KeyFrames[ 0 ].RotateVariance * v );

            v = 1f - random.NextFloat() * 2f;
            // Frame and FrameSpeed get initial values here; NextKeyFrame, called right after by
            // Update, may replace FrameSpeed.
            particle->Frame = layer.KeyFrames[ 0 ].Frame + ( layer.KeyFrames[ 0 ].FrameVariance * v );

            v = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + ( emitter.FrameSpeedVariance * v );
        }


        /// <summary>
        /// frameTime is in milliseconds. Live particles are updated first, then burst emission,
        /// then timed emission, so particles spawned in this call are never reached by the first
        /// loop.
        /// </summary>
        public override unsafe void Update( Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime )
        {
            float deltaInSeconds = frameTime * 0.001f;
            float deltaInv = 1f / deltaInSeconds;
            layer.ElapsedTime += deltaInSeconds;

            // The buffer stays pinned for the whole update because all particle access goes
            // through raw pointers into it.
            fixed( byte* particlesDataPtr = layer.ParticlesData )
            {
                var particlesPtr = (Particle7848008*)particlesDataPtr;
                // Gravity and wind, scaled once for this update, are kept in a single stack
                // context shared by every StepParticle call.
                var envContext = stackalloc PhysicsEnvironmentContext[ 1 ];
                envContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters( in layer.PhysicsEnvironment, in scale, envContext );

                // update particles
                for( int j = 0; j < layer.ParticlesCount; j++ )
                {
                    // ProcessLifeTime adds the frame time and reports whether the particle is
                    // still before the end of its current keyframe segment.
                    if( ProcessLifeTime( &particlesPtr[ j ], layer.KeyFrames, deltaInSeconds ) )
                    {
                        StepParticle( in layer.PhysicsEnvironment, envContext, &particlesPtr[ j ], deltaInSeconds );
                    }
                    else
                    {
                        // remove dead particle (swap with last)
                        if( !NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &particlesPtr[ j ] ) )
                        {
                            // The last live record is copied into slot j, keeping live particles
                            // packed; the moved record has not been processed yet this frame.
                            layer.ParticlesCount--;
                            particlesPtr[ j ] = particlesPtr[ layer.ParticlesCount ];
                        }
                        else
                        {
                            // Undoes the aging from ProcessLifeTime, since slot j is processed
                            // again in its new segment and will be aged once more.
                            particlesPtr[ j ].ElapsedTime -= deltaInSeconds;
                        }

                        // Revisits slot j: either the swapped-in particle, or this particle in its
                        // new segment, which may pass yet another keyframe if that segment is
                        // already over.
                        --j;
                    }
                }



                // add new particles if possible
                layer.EmitterFunction.Prepare( layer.EmitterFunctionParameters );
                EmitterContext[] currentEmitters = layer.EmitterContexts;
                // The particle cap is the lower of the configured limit and the buffer capacity.
                uint maxCountParticles = ( uint )layer.EmitterEnvironment.ParticleLimit;

                if( maxCountParticles > layer.Capacity )
                    maxCountParticles = layer.Capacity;

                for( int i = 0; i < layer.EmittersCount; i++ )
                {
                    ref EmitterContext emitterContext = ref currentEmitters[ i ];

                    // Burst particles spawn at the emitter's current position (delta 0); whatever
                    // does not fit under the cap stays in EmitParticleCount for a later update.
                    while( emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxCountParticles )
                    {
                        InitParticle( random, layer, ref emitterContext, in origin, in transform, &particlesPtr[ layer.ParticlesCount ], 0 );
                        // Unless the layer has a single keyframe, this moves KeyFrameIndex to 1
                        // and sets the rates toward that keyframe.
                        NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &particlesPtr[ layer.ParticlesCount ] );
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }


                // add extra particles during emit procedure
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // EmissionRate acts as the interval in seconds between timed particles: one
                // particle is spawned for each full interval of accumulated time.
                float emitRate = environment.EmissionRate;
                if( emitRate > 0 )
                {
                    for( int i = 0; i < layer.EmittersCount; i++ )
                    {
                        ref EmitterContext emitterContext = ref currentEmitters[ i ];
                        float elapsedTime = emitterContext.ElapsedTime += deltaInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if( elapsedTime < 0 ) continue;

                        // A Duration of -1 lets the context emit without a time limit.
                        if( environment.Duration != -1 && elapsedTime > environment.Duration )
                        {
                            continue;
                        }

                        // The emit window is a fraction of the context's LifeTime; the default 0
                        // to 1 window skips the check.
                        if( environment.StartEmitTimePercent != .0f || environment.EndEmitTimePercent != 1f )
                        {
                            float start = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float end = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            float t = emitterContext.ElapsedTime;

                            if( t < start || t > end )
                            {
                                continue;
                            }
                        }

                        // EmitCount carries time left over from earlier updates that was not yet
                        // enough for another particle.
                        float totalDelta = emitterContext.EmitCount + deltaInSeconds;

                        // After each subtraction, totalDelta is how long before the end of this
                        // frame the particle was born, so totalDelta * deltaInv is how far back
                        // toward PrevPosition it spawns. E.g. delta 0.016, interval 0.005 and
                        // carry 0.002 give a total of 0.018, which spawns particles aged 0.013,
                        // 0.008 and 0.003 at fractions 0.8125, 0.5 and 0.1875, leaving 0.003.
                        while( totalDelta >= emitRate && layer.ParticlesCount < maxCountParticles )
                        {
                            totalDelta -= emitRate;
                            InitParticle( random, layer, ref emitterContext, in origin, in transform, &particlesPtr[ layer.ParticlesCount ], totalDelta * deltaInv );
                            NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &particlesPtr[ layer.ParticlesCount ] );

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particlesPtr[ layer.ParticlesCount ], layer.KeyFrames, totalDelta);
                            // Each ProcessLifeTime after NextKeyFrame adds no time and only
                            // rechecks the new segment's end; the loop stops once a segment
                            // contains the particle's age or the keyframes run out.
                            while (!kept && NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &particlesPtr[ layer.ParticlesCount ] ))
                                kept = ProcessLifeTime(&particlesPtr[ layer.ParticlesCount ], layer.KeyFrames, 0);
                            // An unkept particle leaves ParticlesCount unchanged, so its slot is
                            // overwritten by the next spawn, yet it has still used up one
                            // interval.
                            if( kept )
                            {
                                // Stepping by the leftover age places the new particle where it
                                // would be had it been born mid-frame.
                                StepParticle( in layer.PhysicsEnvironment, envContext, &particlesPtr[ layer.ParticlesCount ], totalDelta );
                                layer.ParticlesCount++;
                            }
                        }

                        // When the cap stopped the loop, whole missed intervals are dropped, so a
                        // backlog does not spawn all at once when room frees; e.g. 0.018 with
                        // interval 0.005 becomes 0.003.
                        if( totalDelta >= emitRate )
                            totalDelta %= emitRate;

                        emitterContext.EmitCount = totalDelta;
                    }
                }
            }
        }



        /// <summary>
        /// After NextKeyFrame, KeyFrameIndex points at the keyframe being approached, so this
        /// compares the age with the end of the current segment; e.g. StartTimePercent 0.5 and
        /// LifeTime 2 keep the particle in its segment until age 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime( Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds )
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[ particle->KeyFrameIndex ].StartTimePercent * particle->LifeTime;
        }


        /// <summary>
        /// Gravity and wind are combined with scale once per Update and stored in the context, so
        /// this is not repeated per particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale,
            PhysicsEnvironmentContext* context )
        {
            Vector2D.Multiply( in scale, in environment.Gravity, out context->Gravity );
            Vector2D.Multiply( in scale, in environment.Wind, out context->Wind );
        }



        /// <summary>
        /// Keyframe rates are applied linearly, then forces change velocity before velocity moves
        /// the position, so the move already uses the updated velocity.
        /// </summary>
        protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds )
        {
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



            var force = Vector2D.Zero;

            // Radial and tangential forces are measured from the emit point, since Position is
            // relative to EmitPosition; exactly at that point there is no direction, so both are
            // skipped.
            if( particle->Position.X != 0f || particle->Position.Y != 0f )
            {
                var result = new Vector2D();
                Vector2D.Normalize( in particle->Position, out result );
                // (Y, -X) is the normalized offset turned a quarter turn, giving the tangential
                // axis; positive RadialAccel pushes away from the emit point.
                var perp = new Vector2D( result.Y, -result.X );

                result.X *= particle->RadialAccel;
                result.Y *= particle->RadialAccel;
                perp.X *= particle->TangentialAccel;
                perp.Y *= particle->TangentialAccel;

                force.X = result.X + perp.X;
                force.Y = result.Y + perp.Y;
            }

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;
            // The magnetic pull grows with the distance between MagneticPoint and the particle's
            // absolute position, EmitPosition plus Position.
            var deltaForce = new Vector2D
            {
                X = ( physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X ) * physicsEnvironment.MagneticForce,
                Y = ( physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y ) * physicsEnvironment.MagneticForce
            };

            Vector2D.Add( in force, in deltaForce, out force );
            // Drag opposes the current velocity and is proportional to it.
            var drag = new Vector2D( -particle->Direction.X * physicsEnvironment.AirResistance, -particle->Direction.Y * physicsEnvironment.AirResistance );
            Vector2D.Add( in force, in drag, out force );

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly, not through velocity, so drag does not slow it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The render position is mixed toward BlendPosition by the particle's life fraction;
            // e.g. age 1, LifeTime 2 and multiplier 0.5 give a weight of 0.25. ElapsedTime resets
            // to 0 on loopback, so the weight restarts too.
            float blendAlphaLevel = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix( in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlphaLevel, out particle->RenderPosition );
        }


        /// <summary>
        /// Starts the next keyframe segment, or returns false when no segment is left. The flags of
        /// the keyframe being left choose which properties animate, each target gets its own
        /// variance, and rates are sized to reach it when the next keyframe starts.
        /// </summary>
        protected unsafe bool NextKeyFrame( XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle )
        {
            // check next keyframe
            if( particle->KeyFrameIndex >= keyframes.Length - 1 )
            {
                // Looping needs Loopback, at least two keyframes and a positive LifeTime; it
                // resets the age, so the particle replays from keyframe 0.
                if( !emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f )
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 keyframe = ref keyframes[ particle->KeyFrameIndex ];
            ParticlesFlags flags = keyframe.UpdateFlags;
            particle->KeyFrameIndex++;

            ref KeyFrame2 nextKeyframe = ref keyframes[ particle->KeyFrameIndex ];
            // Inverse of the time left until the next keyframe; e.g. LifeTime 2, StartTimePercent
            // 0.5 and age 0.2 leave 0.8 s, giving 1.25. A color of 0.2 with target 1.0 then gets a
            // rate of (1.0 - 0.2) * 1.25 = 1.0 per second, closing the gap in 0.8 s.
            float invDuration = 1f / ( nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime );
            float v;
            float animValue;

            // create delta color values
            if( ( flags & ParticlesFlags.ColorR ) != 0 )
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                animValue = nextKeyframe.Color.R;
                particle->DeltaColorR = ( animValue + nextKeyframe.ColorVariance.R * v - particle->ColorR ) * invDuration;
            }
            else
            {
                // A cleared flag holds the property at its current value for this segment.
                particle->DeltaColorR = 0f;
            }

            if( ( flags & ParticlesFlags.ColorG ) != 0 )
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                animValue = nextKeyframe.Color.G;
                particle->DeltaColorG = ( animValue + nextKeyframe.ColorVariance.G * v - particle->ColorG ) * invDuration;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if( ( flags & ParticlesFlags.ColorB ) != 0 )
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                animValue = nextKeyframe.Color.B;
                particle->DeltaColorB = ( animValue + nextKeyframe.ColorVariance.B * v - particle->ColorB ) * invDuration;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if( ( flags & ParticlesFlags.ColorA ) != 0 )
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                animValue = nextKeyframe.Color.A;
                particle->DeltaColorA = ( animValue + nextKeyframe.ColorVariance.A * v - particle->ColorA ) * invDuration;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }


            // create delta scale values
            if( ( flags & ParticlesFlags.SizeX ) != 0 )
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ( nextKeyframe.Size.X + ( nextKeyframe.SizeVariance.X * v ) - particle->SizeX ) * invDuration;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if( ( flags & ParticlesFlags.SizeY ) != 0 )
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = ( nextKeyframe.Size.Y + ( nextKeyframe.SizeVariance.Y * v ) - particle->SizeY ) * invDuration;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }


            // create delta rotate values
            if( ( flags & ParticlesFlags.Rotate ) != 0 )
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = ( nextKeyframe.Rotate + nextKeyframe.RotateVariance * v - particle->Rotate ) * invDuration;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // This value is drawn whether or not the Frame flag is set, so this draw happens on
            // every call.
            v = 1.0f - random.NextFloat() * 2.0f;

            if( ( flags & ParticlesFlags.Frame ) != 0 )
            {
                // With Frame set, FrameSpeed becomes the rate that reaches the target frame at the
                // next keyframe; otherwise a fresh emitter frame speed is drawn.
                particle->FrameSpeed = ( nextKeyframe.Frame + nextKeyframe.FrameVariance * v - particle->Frame ) * invDuration;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + ( emitter.FrameSpeedVariance * v );
            }

            return true;
        }


    }
}
