/*
 * Advances and spawns the particles of one layer each frame, working directly on the layer's raw
 * particle bytes viewed as Particle15974472 structs. Update first steps the living particles and
 * moves each one across key frames with NextKeyFrame. Once a particle has no key frame left,
 * Update removes it and opens an emitter context for it in the death layer. It then spawns burst
 * particles from each emitter context's pending count, and finally spawns particles at the
 * emitter's rate. Every new particle is set up by InitParticle and given interpolation speeds
 * toward key frame 1 by NextKeyFrame; rate spawns are also stepped for the part of the frame since
 * their birth.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1072941054 : LayerUpdater
    {
        /// <summary>
        /// Bytes per particle record, for the same struct type that Update reinterprets the layer's
        /// ParticlesData bytes as.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// Fills every starting field of a new particle from the emitter, its key frame 0 and the
        /// emitter context. delta is the fraction by which the spawn point is pulled back from
        /// Position toward PrevPosition. Update passes 0 for bursts, and the leftover time over the
        /// frame time for rate spawns, so particles born earlier in a frame start nearer the
        /// emitter's old position.
        /// </summary>
        protected unsafe void InitParticle( XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext,
                                           in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta )
        {
            Vector2D colorCoordinate, position;
            // Each variance is 1 minus twice a NextFloat draw, so a draw of 0.25 gives 0.5, and
            // each varied field takes a fresh draw. Example: LifeTime 2 with LifeTimeVariance 0.5
            // and variance 0.5 gives a lifetime of 2.25.
            float variance = 1.0f - random.NextFloat() * 2.0f;

            // Vars.

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
            // The particle starts before key frame 1; NextKeyFrame, which Update calls right
            // after, moves the index to 1 and sets the interpolation speeds.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // Setup initial particle.

            Vector2D emitDelta;
            // The spawn point is Position + (PrevPosition - Position) * delta, so a delta of 0.75
            // places it three quarters of the way back toward PrevPosition.
            Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out emitDelta );
            Vector2D.Multiply( in emitDelta, delta, out emitDelta );
            Vector2D.Add( in emitterContext.Position, in emitDelta, out particle->EmitPosition );

            // Position.

            emitter.Function.Function( random, emitter, out position );

            // This draw is used twice: as the jitter inside PositionVariance, and below as the
            // column coordinate into the colour mask. A particle's mask colour therefore follows
            // where it fell inside the jitter box; the Y draw does the same for rows.
            colorCoordinate.X = random.NextFloat();
            // A draw of 0.75 gives 0.75 * 2 - 1 = 0.5, which adds half of PositionVariance.X.
            position.X += ( colorCoordinate.X * 2.0f - 1.0f ) * emitter.PositionVariance.X;
            // The emitter position is measured from origin, and this offset is added before the
            // transform is applied.
            position.X += emitter.EmitterPosition.X - origin.X;

            colorCoordinate.Y = random.NextFloat();
            position.Y += ( colorCoordinate.Y * 2.0f - 1.0f ) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform (A, B, C, D) is applied, with no translation.
            // Position stays an offset from EmitPosition, and StepParticle relies on that for its
            // radial and tangential forces.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // RenderPosition is the drawn position; StepParticle rebuilds it on every step from
            // EmitPosition + Position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction.

            variance = 1.0f - random.NextFloat() * 2.0f;
            // Angle and AngleVariance are in degrees. The resulting vector is rotated by the same
            // transform as the offset and then scaled by the speed.
            MathHelper.CosSin( MathHelper.ToRadians(emitter.Angle) + MathHelper.ToRadians(emitter.AngleVariance) * variance,
                               out float x, out float y );
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            variance = 1.0f - random.NextFloat() * 2.0f;
            // After this scaling, Direction holds the velocity, not a unit vector.
            float velocity = emitter.Speed + emitter.SpeedVariance * variance;
            particle->Direction.X *= velocity;
            particle->Direction.Y *= velocity;

            // Acceleration.

            variance = 1.0f - random.NextFloat() * 2.0f;
            // StepParticle applies this along the line from EmitPosition out through the particle,
            // and applies TangentialAccel perpendicular to that line.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // Add emitter direction so particles are placed in a vector near the emitter's direction.

            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Color mask

            int maskX, maskY;
            unsafe
            {
                // The mask pixel comes from the two position draws: column = draw * (Width - 1),
                // truncated, so 0.5 on a 64-pixel-wide mask gives 31, and rows work the same way.
                // The image is read as packed 32-bit ARGB, row-major, with Width pixels per row.
                maskX = (int)( colorCoordinate.X * ( emitter.ColorMaskImageSize.Width  - 1 ) );
                maskY = (int)( colorCoordinate.Y * ( emitter.ColorMaskImageSize.Height - 1 ) );

                uint* maskPixel = (uint*)emitter.ColorMaskImage;
                maskPixel += maskX + maskY * emitter.ColorMaskImageSize.Width;

                Color mask;
                mask.Argb = *maskPixel;

                ColorF maskNormalized;
                // Channels are scaled from 0..255 to 0..1. They are also kept in the ColorMask
                // fields so that NextKeyFrame masks each later key frame colour the same way.
                maskNormalized.R = mask.R / 255.0f;
                maskNormalized.G = mask.G / 255.0f;
                maskNormalized.B = mask.B / 255.0f;
                maskNormalized.A = mask.A / 255.0f;

                // For each channel: the key frame 0 colour times the mask, then a lerp toward the
                // context's colour by ColorInheritance, then the variance. With ColorInheritance 1
                // the inherited colour fully replaces the masked one, so the mask does not apply
                // to inherited colour.
                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->ColorR = emitter.KeyFrames[ 0 ].Color.R;
                particle->ColorMaskR = maskNormalized.R;
                particle->ColorR *= maskNormalized.R;
                particle->ColorR = particle->ColorR * ( 1.0f - emitter.ColorInheritance ) +
                                   emitterContext.Color.R * emitter.ColorInheritance;
                particle->ColorR += emitter.KeyFrames[ 0 ].ColorVariance.R * variance;

                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->ColorG = emitter.KeyFrames[ 0 ].Color.G;
                particle->ColorMaskG = maskNormalized.G;
                particle->ColorG *= maskNormalized.G;
                particle->ColorG = particle->ColorG * ( 1.0f - emitter.ColorInheritance ) +
                                   emitterContext.Color.G * emitter.ColorInheritance;
                particle->ColorG += emitter.KeyFrames[ 0 ].ColorVariance.G * variance;

                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->ColorB = emitter.KeyFrames[ 0 ].Color.B;
                particle->ColorMaskB = maskNormalized.B;
                particle->ColorB *= maskNormalized.B;
                particle->ColorB = particle->ColorB * ( 1.0f - emitter.ColorInheritance ) +
                                   emitterContext.Color.B * emitter.ColorInheritance;
                particle->ColorB += emitter.KeyFrames[ 0 ].ColorVariance.B * variance;

                variance = 1.0f - random.NextFloat() * 2.0f;
                particle->ColorA = emitter.KeyFrames[ 0 ].Color.A;
                particle->ColorMaskA = maskNormalized.A;
                particle->ColorA *= maskNormalized.A;
                particle->ColorA = particle->ColorA * ( 1.0f - emitter.ColorInheritance ) +
                                   emitterContext.Color.A * emitter.ColorInheritance;
                particle->ColorA += emitter.KeyFrames[ 0 ].ColorVariance.A * variance;
            }

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = emitter.KeyFrames[ 0 ].Size.X;
            // Size blends toward the context's size in the same way as colour, but without a mask.
            particle->SizeX = particle->SizeX * ( 1.0f - emitter.SizeInheritance ) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[ 0 ].SizeVariance.X * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = emitter.KeyFrames[ 0 ].Size.Y;
            particle->SizeY = particle->SizeY * ( 1.0f - emitter.SizeInheritance ) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[ 0 ].SizeVariance.Y * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            // Frame is the animation position and FrameSpeed its rate per second; NextKeyFrame,
            // called right after, sets FrameSpeed again.
            particle->Frame = emitter.KeyFrames[ 0 ].Frame + emitter.KeyFrames[ 0 ].FrameVariance * variance;

            variance = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        // обновление идет абстрактных частиц с помощью адаптера Layer.

        public override unsafe void Update( Layer layer, XorshiftRandom random, in Vector2D origin,
                                            in Matrix2D transform, float frameTime )
        {
            // frameTime is in milliseconds, and every particle time below is in seconds.
            // inverseDelta turns leftover spawn time into a fraction of the frame.
            float delta = frameTime * 0.001f;
            float inverseDelta = 1.0f / delta;

            // Pins the byte buffer so it can be walked as an array of particle structs; the
            // pointers below are valid only inside this block.
            fixed( byte* particlesData = layer.ParticlesData )
            {
                Particle15974472* particles = (Particle15974472*)particlesData;
                Layer deathLayer = layer.DeathLayer;
                Emitter emitter = layer.Emitter;

                // ParticlesCount changes inside the loop, so the bound is read again on each pass.
                for( int i = 0; i < layer.ParticlesCount; i++ )
                {
                    // ProcessLifeTime has already added delta to ElapsedTime. True means the
                    // particle is still short of its current target key frame.
                    if( ProcessLifeTime( &particles[ i ], emitter.KeyFrames, delta ) )
                    {
                        StepParticle( emitter, &particles[ i ], delta );
                    }
                    else
                    {
                        // Process while have frames.

                        if( !NextKeyFrame( random, emitter, &particles[ i ] ) )
                        {
                            // With no key frame left, the particle dies. Its final render
                            // position, velocity, colour, size and lifetime seed a new emitter
                            // context in the death layer. PrevPosition equals Position, so that
                            // context's spawns get no spread along a path.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[ i ].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[ i ].Direction;
                            emitterContext.Color.R = particles[ i ].ColorR;
                            emitterContext.Color.G = particles[ i ].ColorG;
                            emitterContext.Color.B = particles[ i ].ColorB;
                            emitterContext.Color.A = particles[ i ].ColorA;
                            emitterContext.Size.X = particles[ i ].SizeX;
                            emitterContext.Size.Y = particles[ i ].SizeY;
                            // The death emitter's initial burst is queued in every case;
                            // EmitProbability only gates its rate emission further down.
                            emitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[ i ].LifeTime;
                            // float.MinValue keeps ElapsedTime far below any start time, because
                            // adding frame times to a value that large does not change it.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability 
                                                       ? 0 : float.MinValue; // Skip infinite.

                            // Swap-remove: the last particle moves into slot i, so order is not
                            // kept. If i was already the last slot, it copies onto itself.
                            layer.ParticlesCount--;
                            particles[ i ] = particles[ layer.ParticlesCount ];
                        }
                        else
                        {
                            // Takes back the delta that ProcessLifeTime added. The i-- below runs
                            // this same slot again, and ProcessLifeTime then adds delta once more
                            // against the new key frame.
                            particles[i].ElapsedTime -= delta;
                        }

                        // Revisits slot i, which now holds either the moved-in particle, not yet
                        // processed, or the same particle with a new target. So a particle can
                        // cross several close key frames in one frame before it is finally
                        // stepped.
                        i--;
                    }
                }

                // Initialize particles from "imported" emitters. They have highest
                // priority over emitted particles.

                EmitterContext[] emitters = layer.EmitterContexts;
                // The spawn limit is the smaller of ParticleLimit and the layer's Capacity. A
                // negative ParticleLimit becomes a large unsigned value and so yields Capacity.
                uint maxParticlesCount = (uint)emitter.ParticleLimit;
                if( maxParticlesCount > layer.Capacity )
                    maxParticlesCount = layer.Capacity;

                // Bursts run before rate emission, so they claim free slots first. Each burst
                // particle starts at the context's current Position (delta 0) and is not stepped
                // until the next Update.
                for( int i = 0; i < layer.EmittersCount; i++ )
                {
                    ref EmitterContext emitterContext = ref emitters[ i ];

                    // If the limit is reached, the rest of EmitParticleCount stays queued for
                    // later frames.
                    while( emitterContext.EmitParticleCount > 0 &&
                           layer.ParticlesCount < maxParticlesCount )
                    {
                        // Initial particle.

                        InitParticle( random, emitter, ref emitterContext, origin, transform,
                                      &particles[ layer.ParticlesCount ], 0.0f );

                        // Key frame 0.

                        NextKeyFrame( random, emitter, &particles[ layer.ParticlesCount ] );

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Initialize particles.

                float emissionRate = emitter.EmissionRate;
                // EmissionRate acts as the seconds between particles, not particles per second:
                // each EmissionRate of accumulated time spawns one particle.
                if( emissionRate > 0.0f )
                {
                    for( int i = 0; i < layer.EmittersCount; i++ )
                    {
                        ref EmitterContext emitterContext = ref emitters[ i ];

                        // determine duration

                        ref float elapsedTime = ref emitterContext.ElapsedTime;
                        // A context's ElapsedTime advances only here, so with EmissionRate 0 it
                        // never moves. A Duration of -1 means no time limit; otherwise Duration is
                        // compared in the same seconds as delta.
                        float timeInMiliseconds = elapsedTime += delta;
                        if( emitter.Duration == -1.0f ||
                            timeInMiliseconds <= emitter.Duration )
                        {
                            // The emission window is a fraction range of the context's LifeTime.
                            // For example, 0.2 and 0.8 of 5 s emit between 1 s and 4 s.
                            float startTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float endTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            if( emitterContext.ElapsedTime >= startTime &&
                                emitterContext.ElapsedTime < endTime )
                            {
                                // EmitCount carries the unused time from earlier frames. Example:
                                // EmitCount 0.002, delta 0.016 and EmissionRate 0.005 give 0.018.
                                // Three particles then spawn with 0.013, 0.008 and 0.003 s left,
                                // and 0.003 is stored back.
                                float totalAvailableDelta = emitterContext.EmitCount + delta;

                                while( totalAvailableDelta >= emissionRate &&
                                       layer.ParticlesCount < maxParticlesCount )
                                {
                                    // After the subtraction, the remainder is how long ago in this
                                    // frame the particle was born. It sets the spawn fraction
                                    // (0.013 / 0.016, about 0.81 back toward PrevPosition) and the
                                    // time the particle is stepped by.
                                    totalAvailableDelta -= emissionRate;

                                    // Initial particle.

                                    InitParticle( random, emitter, ref emitterContext, origin, transform,
                                                  &particles[ layer.ParticlesCount ], totalAvailableDelta * inverseDelta );

                                    // Key frame 0.

                                    NextKeyFrame( random, emitter, &particles[ layer.ParticlesCount ] );

                                    // Step.

                                    bool alive = ProcessLifeTime( &particles[ layer.ParticlesCount ], emitter.KeyFrames,
                                                                  totalAvailableDelta );
                                    // A particle that is already past its first key frame boundary
                                    // is dropped. The count is not raised, so the next spawn
                                    // reuses the slot.
                                    if( alive )
                                    {
                                        StepParticle( emitter, &particles[ layer.ParticlesCount ], totalAvailableDelta );
                                        layer.ParticlesCount++;
                                    }
                                }

                                // This holds only when the loop stopped at the particle limit.
                                // Dropping whole intervals keeps the backlog below one interval;
                                // for example, 0.018 with rate 0.005 becomes 0.003.
                                if( totalAvailableDelta >= emissionRate )
                                    totalAvailableDelta %= emissionRate;

                                emitterContext.EmitCount = totalAvailableDelta;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances the particle's clock and reports whether it is still before its target key
        /// frame's start, StartTimePercent times LifeTime; a frame start of 0.5 with LifeTime 2
        /// ends the segment at 1 s. The added time stays even when this returns false.
        /// </summary>
        protected unsafe bool ProcessLifeTime( Particle15974472* particle, KeyFrame2[] keyFrames,
                                               float timeInSeconds )
        {
            particle->ElapsedTime += timeInSeconds;
            return ( particle->ElapsedTime < keyFrames[ particle->KeyFrameIndex ].StartTimePercent * particle->LifeTime );
        }

        /// <summary>
        /// Moves a particle forward by timeInSeconds using the per-second speeds that NextKeyFrame
        /// set. It then integrates the forces into Direction and Position, and derives the drawn
        /// RenderPosition and RenderSize.
        /// </summary>
        protected unsafe void StepParticle( Emitter description, Particle15974472* particle, float timeInSeconds )
        {
            // Fast version.
            particle->ColorR      += particle->DeltaColorR * timeInSeconds;
            particle->ColorG      += particle->DeltaColorG * timeInSeconds;
            particle->ColorB      += particle->DeltaColorB * timeInSeconds;
            particle->ColorA      += particle->DeltaColorA * timeInSeconds;
            particle->SizeX       += particle->DeltaSizeX  * timeInSeconds;
            // RenderSize restarts from Size on every step, so the turbulence added below does not
            // build up across frames.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY       += particle->DeltaSizeY  * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame       += timeInSeconds * particle->FrameSpeed;

            // Slow version.
            Vector2D acceleration = Vector2D.Zero;

            // Обновление вектора движения частицы.
            if( particle->Position.X != 0.0f ||
                particle->Position.Y != 0.0f )
            {
                // Radial points from EmitPosition out through the particle, and the zero check
                // above avoids normalising a zero vector. Tangential is radial turned a quarter
                // turn, so the sign of TangentialAccel sets the direction of circling.
                Vector2D.Normalize( in particle->Position, out Vector2D radialDelta );
                Vector2D tangentialDelta = new Vector2D( radialDelta.Y, -radialDelta.X );

                radialDelta.X *= particle->RadialAccel;
                radialDelta.Y *= particle->RadialAccel;

                tangentialDelta.X *= particle->TangentialAccel;
                tangentialDelta.Y *= particle->TangentialAccel;

                acceleration.X = radialDelta.X + tangentialDelta.X;
                acceleration.Y = radialDelta.Y + tangentialDelta.Y;
            }

            // Gravity applies whatever the particle's offset, including at the spawn point.
            acceleration.X += description.Gravity.X;
            acceleration.Y += description.Gravity.Y;

            // Основываясь на силах из диапазона ( 0.0f; 1.0f ].
            Vector2D magneticDelta;
            // The pull toward MagneticPoint grows with the distance from the particle's unblended
            // position, EmitPosition + Position, not from its render position.
            magneticDelta.X = ( description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X ) * description.MagneticForce;
            magneticDelta.Y = ( description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y ) * description.MagneticForce;
            Vector2D.Add( in acceleration, in magneticDelta, out acceleration );

            // Основываясь на старом направлении.
            Vector2D resistDelta;
            // Drag opposes the current velocity and grows in proportion to it.
            resistDelta.X = -particle->Direction.X * description.AirResistance;
            resistDelta.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add( in acceleration, in resistDelta, out acceleration );
            
            // Обновление позиции.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            // Вязкость.
            float viscosity = MathHelper.Power( description.Viscosity, (int)( timeInSeconds * 1000.0f ) );
            // The exponent is the step's length in whole milliseconds, so 16.7 ms gives 16 and a
            // step under 1 ms gives 0.
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            // Wind below moves Position directly and is not part of Direction, so drag and
            // viscosity never reduce it.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Ветер.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend.
            float blendWeight = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            // The blend weight rises with the share of lifetime elapsed; half the lifetime with
            // BlendAlphaMultiplier 0.4 gives 0.2. Only RenderPosition is pulled toward
            // BlendPosition, so the pull never carries into Position.
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendWeight, out particle->RenderPosition);

            // Turbulence.
            Vector2D turbulenceCoord;
            // RenderPosition is mapped into TurbulenceArea as 0..1 coordinates; points outside the
            // rectangle get no turbulence.
            turbulenceCoord.X = ( particle->RenderPosition.X - description.TurbulenceArea.X ) / description.TurbulenceArea.Width;
            turbulenceCoord.Y = ( particle->RenderPosition.Y - description.TurbulenceArea.Y ) / description.TurbulenceArea.Height;
            // Activate if position is in allowed rectangle.
            if( turbulenceCoord.X >= 0.0f && turbulenceCoord.Y >= 0.0f &&
                turbulenceCoord.X < 1.0f && turbulenceCoord.Y < 1.0f )
            {
                // Turbulence ramps in over TurbulenceFadeInTime seconds of particle age and then
                // stays at full strength.
                float turbulenceFadeIn = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if( turbulenceFadeIn > 1.0f )
                    turbulenceFadeIn = 1.0f;

                byte* turbulence = (byte*)description.TurbulenceMapImage;
                // The map is read as one byte per pixel with Width pixels per row. r comes from
                // the particle's cell, and g from the cell with the two coordinates swapped,
                // giving a second value from the same map.
                float r = turbulence[ (int)( turbulenceCoord.X * description.TurbulenceMapImageSize.Width  )
                                    + (int)( turbulenceCoord.Y * description.TurbulenceMapImageSize.Height )
                                    * description.TurbulenceMapImageSize.Width ];

                float g = turbulence[ (int)( turbulenceCoord.Y * description.TurbulenceMapImageSize.Width  )
                                    + (int)( turbulenceCoord.X * description.TurbulenceMapImageSize.Height )
                                    * description.TurbulenceMapImageSize.Width ];

                r *= ( 1.0f / 255.0f );
                g *= ( 1.0f / 255.0f );

                // Bytes map to -1..1: 255 gives 1 and 0 gives -1.
                turbulenceCoord.X = r * 2.0f - 1.0f;
                turbulenceCoord.Y = g * 2.0f - 1.0f;
                Vector2D.Multiply( in turbulenceCoord, description.TurbulenceAffectPosition * turbulenceFadeIn, out turbulenceCoord );
                Vector2D.Add( in particle->RenderPosition, in turbulenceCoord, out particle->RenderPosition );

                // The same two samples also change the drawn size, and negative results are
                // clamped to 0.
                float turbulenceAffectSize = description.TurbulenceAffectSize * turbulenceFadeIn;
                r = r * 2.0f - 1.0f;
                r *= turbulenceAffectSize;
                particle->RenderSizeX += r;
                if( particle->RenderSizeX < 0.0f )
                    particle->RenderSizeX = 0.0f;

                g = g * 2.0f - 1.0f;
                g *= turbulenceAffectSize;
                particle->RenderSizeY += g;
                if( particle->RenderSizeY < 0.0f )
                    particle->RenderSizeY = 0.0f;
            }
        }

        /// <summary>
        /// Moves a particle onto its next key frame and sets per-second speeds that carry colour,
        /// size and frame from their current values to the new frame's values by that frame's start
        /// time.
        /// </summary>
        protected unsafe bool NextKeyFrame( XorshiftRandom random, Emitter emitter, Particle15974472* particle )
        {
            // On the last key frame there is nothing to interpolate toward. Without Loopback, or
            // with no lifetime, the particle expires (false). With Loopback it restarts at frame 0
            // with elapsed time reset, and then moves at once toward frame 1.
            if( particle->KeyFrameIndex >= ( emitter.KeyFrames.Length - 1 ) )
            {
                if( !emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f )
                    return false;

                particle->KeyFrameIndex = 0; // First frame won't execute.
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 currentFrame = ref emitter.KeyFrames[ particle->KeyFrameIndex ];
            // The flags come from the frame being left, and they decide which properties change
            // over the coming segment.
            ParticlesFlags flags = currentFrame.UpdateFlags;

            particle->KeyFrameIndex++;
            // inverseDelta below is one over the seconds left until this frame starts, so each
            // speed reaches its target exactly then. For example, ColorR 0.2 heading to 0.8 with
            // 0.5 s left gives 1.2 per second.
            ref KeyFrame2 nextFrame = ref emitter.KeyFrames[ particle->KeyFrameIndex ];

            // Override delta.
            float inverseDelta = 1.0f / ( nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime );

            // Color.
            if( ( flags & ParticlesFlags.ColorR ) != 0 )
            {
                float variance = 1.0f - random.NextFloat() * 2.0f;
                // The target colour is scaled by the mask stored at spawn, matching how key frame
                // 0 was masked.
                float value = nextFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ( value + nextFrame.ColorVariance.R * variance - particle->ColorR ) * inverseDelta;
            }
            else
            {
                // Without the flag, the channel holds its current value for this segment.
                particle->DeltaColorR = 0.0f;
            }
            if( ( flags & ParticlesFlags.ColorG) != 0 )
            {
                float variance = 1.0f - random.NextFloat() * 2.0f;
                float value = nextFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ( value + nextFrame.ColorVariance.G * variance - particle->ColorG ) * inverseDelta;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if( ( flags & ParticlesFlags.ColorB ) != 0 )
            {
                float variance = 1.0f - random.NextFloat() * 2.0f;
                float value = nextFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ( value + nextFrame.ColorVariance.B * variance - particle->ColorB ) * inverseDelta;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if( ( flags & ParticlesFlags.ColorA ) != 0 )
            {
                float variance = 1.0f - random.NextFloat() * 2.0f;
                float value = nextFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ( value + nextFrame.ColorVariance.A * variance - particle->ColorA ) * inverseDelta;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            // Size.
            if( ( flags & ParticlesFlags.SizeX ) != 0 )
            {
                float variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ( nextFrame.Size.X + nextFrame.SizeVariance.X * variance - particle->SizeX ) * inverseDelta;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            if( ( flags & ParticlesFlags.SizeY ) != 0 )
            {
                float variance = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = ( nextFrame.Size.Y + nextFrame.SizeVariance.Y * variance - particle->SizeY ) * inverseDelta;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }

            // Frame.
            float falseVariance = 1.0f - random.NextFloat() * 2.0f;
            // The frame draw is taken whether or not the flag is set, and both branches use it.
            if( ( flags & ParticlesFlags.Frame ) != 0 )
            {
                particle->FrameSpeed = ( nextFrame.Frame + nextFrame.FrameVariance * falseVariance - particle->Frame ) * inverseDelta;
            }
            else
            {
                // Without the Frame flag, the animation runs at a freshly varied emitter
                // FrameSpeed instead of aiming at the next frame's value.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * falseVariance;
            }

            return true;
        }
    }
}
