/*
 * Advances one layer of particles per frame and emits new ones into it, storing each particle as a
 * Particle5750856 struct inside the layer's byte buffer. Update first ages every live particle.
 * ProcessLifeTime says whether the particle is still inside its current keyframe segment,
 * StepParticle then integrates its physics and interpolated properties, and NextKeyFrame otherwise
 * moves it to the next segment or ends it. An ended particle queues a death emitter on the death
 * layer, and the last particle is moved into its slot. Update then emits burst and rate-based
 * particles through InitParticle followed by NextKeyFrame, capped by the smaller of the particle
 * limit and the layer capacity.
 */
#region Using Directives

using Evtero.Utils;

using System;

using static System.Math;

#endregion

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Every method here reinterprets the layer's raw particle bytes as Particle5750856, and
    /// ParticleSize reports that struct's size in bytes.
    /// </summary>
    public class LayerUpdater2136458750 : LayerUpdater
    {

        /// <inheritdoc />
        public unsafe override int ParticleSize { get { return sizeof(Particle5750856); } }

        /// <summary>
        /// Fills a fresh particle from the emitter and keyframe 0, but leaves the per-second deltas
        /// unset. Every caller runs NextKeyFrame right after, which sets those deltas and points
        /// the particle at keyframe 1. delta picks where along the emitter's last move the particle
        /// is born: 0 is the current position and 1 is the previous one.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            ref Emitter emitter = ref layer.Emitter;
            // If NextFloat returns 0 this is 1, and if it returns 1 it is -1, so each variance
            // below is spread evenly around its base value.
            float randomVariance = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomVariance;

            // Index 0 together with zero elapsed time makes NextKeyFrame interpolate from keyframe
            // 0 toward keyframe 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0.25 the
            // particle spawns a quarter of the way back along the emitter's last move, which
            // spreads rate-emitted particles over the frame instead of stacking them.
            Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D diff );
            Vector2D.Multiply( in diff, delta, out diff );
            Vector2D.Add( in emitterContext.Position, in diff, out particle->EmitPosition );

            // The emitter function supplies a shape offset here, after Update has called Prepare
            // once for this frame.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D emitPosition);
            float randomX = random.NextFloat();
            // A uniform jitter within ±PositionVariance is added, plus the emitter position
            // measured from origin.
            emitPosition.X += ( randomX * 2 - 1 ) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;
            float randomY = random.NextFloat();
            emitPosition.Y += ( randomY * 2 - 1 ) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is the offset from EmitPosition, rotated or scaled by the 2x2 transform.
            // The rows are (A, B) and (C, D).
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;
            // RenderPosition must be valid immediately, because a death emitter or the renderer
            // may read it before StepParticle runs.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomVariance = 1 - random.NextFloat() * 2;
            // The angle is in degrees. The resulting unit vector is passed through the same
            // transform as the position, so emission direction follows the layer's orientation.
            MathHelper.CosSin( MathHelper.ToRadians( emitter.Angle + emitter.AngleVariance * randomVariance ), out float sinV, out float cosV );
            particle->Direction.X = transform.A * sinV + transform.B * cosV;
            particle->Direction.Y = transform.C * sinV + transform.D * cosV;

            randomVariance = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * randomVariance;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomVariance;

            // Inheritance is added after the speed scaling. With SpeedInheritance 0.5 the particle
            // also carries half the emitter's own velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            #region Color

            // Each channel blends keyframe 0 with the emitter context colour by ColorInheritance
            // and then adds variance. With inheritance 0.25, key R 1 and context R 0, the start R
            // is 0.75 plus or minus the variance. Death emitters carry the dying particle's
            // colour, so a death layer can inherit it.
            randomVariance = 1 - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * ( 1 - emitter.ColorInheritance ) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * ( 1 - emitter.ColorInheritance ) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * ( 1 - emitter.ColorInheritance ) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * ( 1 - emitter.ColorInheritance ) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomVariance;

            #endregion

            #region Size

            randomVariance = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * ( 1 - emitter.SizeInheritance ) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomVariance;
            // RenderSizeX starts equal to SizeX. StepParticle later resets it from SizeX and adds
            // turbulence.
            particle->RenderSizeX = particle->SizeX;
            #endregion

            randomVariance = 1 - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomVariance;

            randomVariance = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomVariance;

        }

        /// <inheritdoc />
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001, so 16 becomes 0.016 seconds. fpsDelta is its
            // reciprocal and turns a leftover time into a fraction of the frame for InitParticle.
            float timeInSeconds = frameTime * 0.001f;
            float fpsDelta = 1 / timeInSeconds;

            // The layer clock drives the turbulence evolution offset in StepParticle.
            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned so raw pointers into it stay valid for the whole update.
            fixed ( byte* particlesData = layer.ParticlesData )
            {
                Particle5750856* particles = ( Particle5750856* )particlesData;
                Layer deathLayer = layer.DeathLayer;

                // Gravity and wind are scaled once per frame into this single stack slot, which
                // every StepParticle call then shares.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                for ( int particleIndex = 0; particleIndex < layer.ParticlesCount; ++particleIndex )
                {
                    // A particle still inside its segment is stepped. Otherwise it either changes
                    // keyframe or dies, and the same index is processed again.
                    if ( ProcessLifeTime( particles + particleIndex, layer.KeyFrames, timeInSeconds ) )
                    {
                        StepParticle( layer.PhysicsEnvironment, physicsEnvironmentContext, particles + particleIndex, timeInSeconds );
                    }
                    else
                    {
                        // NextKeyFrame returns false only when the particle has no keyframe left
                        // to move to. The particle then spawns an emitter on the death layer at
                        // its render position, with its velocity, colour, size and lifetime.
                        if ( !NextKeyFrame( random, layer.Emitter, layer.KeyFrames, particles + particleIndex ) )
                        {
                            ref EmitterContext deathEmitterContext = ref deathLayer.AddEmitter();
                            deathEmitterContext.Position = particles[particleIndex].RenderPosition;
                            // Setting PrevPosition equal to Position makes the InitParticle
                            // interpolation a no-op, so every death particle starts at the same
                            // point.
                            deathEmitterContext.PrevPosition = deathEmitterContext.Position;
                            deathEmitterContext.Direction = particles[particleIndex].Direction;
                            deathEmitterContext.Color.R = particles[particleIndex].ColorR;
                            deathEmitterContext.Color.G = particles[particleIndex].ColorG;
                            deathEmitterContext.Color.B = particles[particleIndex].ColorB;
                            deathEmitterContext.Color.A = particles[particleIndex].ColorA;
                            deathEmitterContext.Size.X = particles[particleIndex].RenderSizeX;
                            // The burst loop below spends this count on the death layer's next
                            // update.
                            deathEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deathEmitterContext.EmitCount = 0;
                            // The emit window percentages on the death layer are measured against
                            // this lifetime.
                            deathEmitterContext.LifeTime = particles[particleIndex].LifeTime;
                            deathEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                            // Swap-remove: the last particle takes this slot and order is not
                            // kept. The revisit below processes the moved particle, which has not
                            // yet been aged this frame.
                            --layer.ParticlesCount;
                            particles[particleIndex] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This undoes the time ProcessLifeTime added, so the revisit re-adds
                            // it against the new segment. After a loopback reset to 0 the time
                            // becomes -t, then t is added back, giving 0.
                            particles[particleIndex].ElapsedTime -= timeInSeconds;
                        }
                        // The decrement cancels the loop increment so this slot is handled again,
                        // whether it now holds a moved particle or the same particle in its next
                        // segment.
                        --particleIndex;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The emit cap is the smaller of ParticleLimit and Capacity, so writes at
                // particles + ParticlesCount stay inside the buffer.
                uint emitParticleLimit = ( uint )layer.EmitterEnvironment.ParticleLimit;
                if ( emitParticleLimit > layer.Capacity )
                    emitParticleLimit = ( uint )layer.Capacity;
                // Burst emission spends each emitter's pending EmitParticleCount, such as a death
                // emitter's initial count, until the cap is reached. Any count left over waits for
                // a later frame.
                for ( int emitterIndex = 0; emitterIndex < layer.EmittersCount; ++emitterIndex )
                {
                    ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                    while ( emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < emitParticleLimit )
                    {
                        // Burst particles get delta 0 and no aging, so they start at the emitter's
                        // current position.
                        InitParticle( random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0 );
                        NextKeyFrame( random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount );
                        ++layer.ParticlesCount;
                        --emitterContext.EmitParticleCount;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                // EmissionRate is used as seconds per particle. A value of 0 or below turns off
                // rate emission.
                float emitPeriod = environment.EmissionRate;
                if ( emitPeriod > 0 )
                {
                    for ( int emitterIndex = 0; emitterIndex < layer.EmittersCount; ++emitterIndex )
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
                        // Also stores the sum back; a death emitter seeded with float.MinValue
                        // stays negative, so the check below skips it and it never emits.
                        float elapedTime = emitterContext.ElapsedTime += timeInSeconds;
                        if ( elapedTime < 0 ) continue;
                        // A Duration of -1 means the emitter emits for as long as it exists.
                        if ( environment.Duration == -1 || elapedTime <= environment.Duration )
                        {
                            // The window check only runs when the window is narrower than the full
                            // lifetime. With percentages 0.2 and 0.5 and LifeTime 2, emission
                            // happens only between 0.4 s and 1.0 s.
                            if ( environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1 )
                            {
                                float starEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if ( emitterContext.ElapsedTime < starEmitTime || emitterContext.ElapsedTime > endEmitTime )
                                {
                                    continue;
                                }
                            }

                            // EmitCount holds the time carried over from the last frame. With a
                            // period of 0.01, a carry of 0.004 and a frame of 0.016, time is 0.02.
                            // The first particle is emitted with 0.01 left and the second with 0.
                            float time = emitterContext.EmitCount + timeInSeconds;
                            while ( time >= emitPeriod && layer.ParticlesCount < emitParticleLimit )
                            {
                                time -= emitPeriod;

                                // The leftover time says how long ago within this frame the
                                // particle was born. It sets the spawn point along the emitter's
                                // path, and 0.01 / 0.016 gives delta 0.625.
                                InitParticle( random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, time * fpsDelta );
                                NextKeyFrame( random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount );
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, time);
                                while (!kept && NextKeyFrame( random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount ))
                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if ( kept )
                                {
                                    StepParticle( layer.PhysicsEnvironment, physicsEnvironmentContext, particles + layer.ParticlesCount, time );
                                    ++layer.ParticlesCount;
                                }
                            }

                            // When the cap stopped emission early, the backlog is cut to less than
                            // one period so it cannot pile up. A time of 0.035 with a period of
                            // 0.01 becomes 0.005.
                            if ( time >= emitPeriod )
                                time %= emitPeriod;
                            emitterContext.EmitCount = time;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the elapsed time and reports whether the particle is still before the start of the
        /// keyframe it is heading to. With LifeTime 2 and a StartTimePercent of 0.5, it returns
        /// true until 1.0 s has elapsed.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by scale so forces match the layer's scaling.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds. Stored properties move at the rates
        /// NextKeyFrame chose. Velocity and the offset Position then follow the forces, and
        /// RenderPosition is rebuilt from scratch with blend, curve and turbulence offsets, so
        /// those offsets never accumulate across steps.
        /// </summary>
        protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds )
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX is rebuilt from SizeX so the turbulence added below applies to one step
            // only.
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D finalAccel = Vector2D.Zero;

            // The radial direction comes from the offset from the spawn point. A zero offset
            // cannot be normalized, so radial and tangential acceleration are skipped then. The
            // tangential vector is the radial one turned 90 degrees.
            if ( particle->Position.X != 0 || particle->Position.Y != 0 )
            {
                Vector2D.Normalize(particle->Position, out Vector2D radial);
                Vector2D tangential = new Vector2D( radial.Y, -radial.X );
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                finalAccel.X = radial.X + tangential.X;
                finalAccel.Y = radial.Y + tangential.Y;
            }

            finalAccel.X += context->Gravity.X;
            finalAccel.Y += context->Gravity.Y;

            // The magnetic pull is proportional to the distance from the particle's physical
            // position to MagneticPoint, not its render position.
            var mag = new Vector2D
            {
                X = ( physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X ) * physicsEnvironment.MagneticForce,
                Y = ( physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y ) * physicsEnvironment.MagneticForce,
            };
            Vector2D.Add(finalAccel, mag, out finalAccel);

            // Drag is proportional to velocity and points against it.
            var airRes = new Vector2D
            {
                X = -particle->Direction.X * physicsEnvironment.AirResistance,
                Y = -particle->Direction.Y * physicsEnvironment.AirResistance
            };
            Vector2D.Add(finalAccel, airRes, out finalAccel);

            // Velocity is updated first and the new velocity then moves the position. Wind shifts
            // the position directly without changing velocity.
            particle->Direction.X += finalAccel.X * timeInSeconds;
            particle->Direction.Y += finalAccel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The weight grows linearly with age. At half the lifetime with a multiplier of 1 it
            // is 0.5.
            float blend = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blend, out particle->RenderPosition);

            float percentTime = particle->ElapsedTime / particle->LifeTime;
            // The curve point at the particle's life fraction is added as an offset, so a curve
            // starting at zero begins at the particle's own position.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, percentTime, out Vector2D position);
            Vector2D.Add(particle->RenderPosition, position, out particle->RenderPosition);

            // Turbulence map coordinates come from the render position, drifted by the layer
            // clock. They are truncated and made non-negative.
            int linearX = ( int )( particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime );
            int linearY = ( int )( particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime );
            if ( linearX < 0 ) linearX = -linearX;
            if ( linearY < 0 ) linearY = -linearY;

            // The map is tiled across space. u and v are the positions within the current tile.
            int lMapImageRepeatedHorizon = linearX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int lMapImageRepeatedVertical = linearY / physicsEnvironment.TurbulenceMapImageSize.Height;
            int u = linearX - lMapImageRepeatedHorizon * physicsEnvironment.TurbulenceMapImageSize.Width;
            int v = linearY - lMapImageRepeatedVertical * physicsEnvironment.TurbulenceMapImageSize.Height;

            // On odd tiles the coordinate is mirrored so neighbouring tiles meet without a seam.
            // With width 64 and x 70 the tile is 1 and u is 6, which becomes 57.
            u += ( ( physicsEnvironment.TurbulenceMapImageSize.Width - 1 ) - ( u << 1 ) ) * ( lMapImageRepeatedHorizon % 2 );
            v += ( ( physicsEnvironment.TurbulenceMapImageSize.Height - 1 ) - ( v << 1 ) ) * ( lMapImageRepeatedVertical % 2 );

            // Turbulence fades in linearly over TurbulenceFadeInTime of the particle's age and is
            // then held at full strength.
            float fadeInParameter = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if ( fadeInParameter > 1 ) fadeInParameter = 1;

            var pixelBase = ( byte* )physicsEnvironment.TurbulenceMapImage;
            // Pixels are read 4 bytes apart, using the first byte of each pixel. X comes from row
            // v and Y from the vertically flipped row.
            var referenceColor = new Vector2D
            {
                X = *( pixelBase + ( u + v * physicsEnvironment.TurbulenceMapImageSize.Width ) * 4 ),
                Y = *( pixelBase + ( u + ( physicsEnvironment.TurbulenceMapImageSize.Height - 1 - v ) * physicsEnvironment.TurbulenceMapImageSize.Width ) * 4 ),
            };
            // This maps a byte to -1..1: 0 gives -1, 255 gives 1, and 127.5 gives 0.
            Vector2D.Multiply(referenceColor, 4 / 510.0f, out  referenceColor);
            Vector2D.Subtract(referenceColor, 1, out  referenceColor);
            Vector2D.Multiply(referenceColor, physicsEnvironment.TurbulenceAffectPosition * fadeInParameter, out  Vector2D turbulence);
            Vector2D.Add(particle->RenderPosition, turbulence, out  particle->RenderPosition);

            float turbAffectSize = physicsEnvironment.TurbulenceAffectSize * fadeInParameter;
            particle->RenderSizeX += referenceColor.X * turbAffectSize;
            // Negative sizes are clamped to 0.
            if ( particle->RenderSizeX < 0 ) particle->RenderSizeX = 0;
        }

        /// <summary>
        /// Starts the segment from the current keyframe to the next one. For each property enabled
        /// in the current keyframe's flags, it sets a per-second rate that lands on the next
        /// keyframe's value plus variance exactly at that keyframe's start time. Returns false when
        /// the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // On the last keyframe a particle dies unless the emitter loops back, which restarts
            // its timeline at keyframe 0 with zero elapsed time. A particle with no lifetime dies
            // even with Loopback.
            if ( particle->KeyFrameIndex >= keyframes.Length - 1 )
            {
                if ( !emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0 )
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // After the check above, the index is below Length - 1, or it was reset to 0 with at
            // least two keyframes, so the index + 1 read below is in range.
            ref KeyFrame2 k1 = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags flags = k1.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 k2 = ref keyframes[particle->KeyFrameIndex];

            // This is the inverse of the time left until the next keyframe. With LifeTime 2, a
            // StartTimePercent of 0.5 and 0.2 s elapsed, it is 1 / 0.8 = 1.25. Alpha going from 1
            // to 0 then falls at 1.25 per second.
            float invTime = 1 / ( k2.StartTimePercent * particle->LifeTime - particle->ElapsedTime );

            if ( ( flags & ParticlesFlags.ColorR ) != 0 )
            {
                float randomVariance = 1 - random.NextFloat() * 2;
                float endR = k2.Color.R;
                particle->DeltaColorR = ( endR + k2.ColorVariance.R * randomVariance - particle->ColorR ) * invTime;
            }
            else
                particle->DeltaColorR = 0;

            if ( ( flags & ParticlesFlags.ColorG ) != 0 )
            {
                float randomVariance = 1 - random.NextFloat() * 2;
                float endG = k2.Color.G;
                particle->DeltaColorG = ( endG + k2.ColorVariance.G * randomVariance - particle->ColorG ) * invTime;
            }
            else
                particle->DeltaColorG = 0;

            if ( ( flags & ParticlesFlags.ColorB ) != 0 )
            {
                float randomVariance = 1 - random.NextFloat() * 2;
                float endB = k2.Color.B;
                particle->DeltaColorB = ( endB + k2.ColorVariance.B * randomVariance - particle->ColorB) * invTime;
            }
            else
                particle->DeltaColorB = 0;

            if ( ( flags & ParticlesFlags.ColorA ) != 0 )
            {
                float randomVariance = 1 - random.NextFloat() * 2;
                float endA = k2.Color.A;
                particle->DeltaColorA = ( endA + k2.ColorVariance.A * randomVariance - particle->ColorA ) * invTime;
            }
            else
                particle->DeltaColorA = 0;

            if ( ( flags & ParticlesFlags.SizeX ) != 0 )
            {
                float randomVariance = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = ( k2.Size.X + k2.SizeVariance.X * randomVariance - particle->SizeX ) * invTime;
            }
            else
                particle->DeltaSizeX = 0;

            if ( ( flags & ParticlesFlags.Rotate ) != 0 )
            {
                float randomVariance = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = ( k2.Rotate + k2.RotateVariance * randomVariance - particle->Rotate ) * invTime;
            }
            else
                particle->DeltaRotate = 0;

            // Unlike the other properties, this random value is drawn whether or not the flag is
            // set. With the flag set, FrameSpeed steers to the target frame; without it,
            // FrameSpeed is re-rolled from the emitter.
            float v = 1 - random.NextFloat() * 2;
            if ( ( flags & ParticlesFlags.Frame ) != 0 )
            {
                particle->FrameSpeed = ( k2.Frame + k2.FrameVariance * v - particle->Frame ) * invTime;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;

            return true;
        }

    }
}
