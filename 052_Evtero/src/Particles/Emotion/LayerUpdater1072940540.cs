/*
 * Runs one particle layer whose particles are fixed-size Particle15974472 records packed in the
 * layer's byte buffer. Update turns the frame time from milliseconds into seconds and ages each
 * live particle through its keyframes and physics. It removes particles whose keyframes run out,
 * then adds burst particles and evenly spaced stream particles from each emitter context, up to
 * the particle limit. InitParticle sets a new particle's starting state from the emitter and the
 * first keyframe, and NextKeyFrame then sets per-second rates toward the next keyframe.
 * ProcessLifeTime tells when that keyframe is reached, and StepParticle applies the rates, forces
 * and turbulence, so a particle is always built by InitParticle and NextKeyFrame before it is
 * stepped.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
        /// <summary>
        /// Overrides the LayerUpdater members for one particle layout; every method works on raw
        /// pointers into layer.ParticlesData and the class holds no fields of its own.
        /// </summary>
        public class LayerUpdater1072940540 : LayerUpdater
        {
                /// <summary>
                /// Byte size of one particle record; Update reads layer.ParticlesData as a packed
                /// array of records of this size, indexed by particle number.
                /// </summary>
                public override unsafe int ParticleSize
                {
                        get { return sizeof(Particle15974472); }
                }
                /// <summary>
                /// Fills the particle's starting state; the per-second colour, size and frame rates
                /// are left for NextKeyFrame, which callers run right after. delta is a 0..1
                /// fraction that places the particle between the context's current and previous
                /// positions: 0 for bursts, and for stream particles the share of the frame that
                /// has passed since the particle was due.
                /// </summary>
                protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
                                            Particle15974472* particle, float delta)
                {
                        Vector2D randomVar;

                        ref Emitter emitter = ref layer.Emitter;

                        // 1 - 2r turns a random r in 0..1 into a step from 1 down to -1, so each
                        // value lands within plus or minus its variance; r = 0.25 gives 0.5, the
                        // base plus half the variance. The same pattern repeats for every
                        // randomised value below.
                        float randomStep = 1 - random.NextFloat() * 2;
                        (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomStep;

                        (*particle).KeyFrameIndex = 0;
                        (*particle).ElapsedTime = 0;

                        // EmitPosition = Position + (PrevPosition - Position) * delta, walking
                        // back toward where the emitter was; delta 0.25 with Position (10,0) and
                        // PrevPosition (0,0) gives (7.5,0), which spreads stream particles along
                        // the emitter's path within one frame.
                        Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out Vector2D delta2);
                        Vector2D.Multiply(delta2, delta, out delta2);
                        Vector2D.Add(emitterContext.Position, delta2, out (*particle).EmitPosition);

                        // emission
                        layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D emittedPosition);

                        // The X and Y draws are kept in randomVar because the colour-mask lookup
                        // further down reuses them, so the mask image is laid over the
                        // position-variance box: r = 0 gives the most negative offset and mask
                        // column 0.
                        randomVar.X = random.NextFloat();
                        emittedPosition.X += (randomVar.X * 2 - 1) * emitter.PositionVariance.X;
                        // The emitter's own position is taken relative to origin, and the whole
                        // offset is then run through the transform.
                        emittedPosition.X += emitter.EmitterPosition.X - origin.X;

                        randomVar.Y = random.NextFloat();
                        emittedPosition.Y += (randomVar.Y * 2 - 1) * emitter.PositionVariance.Y;
                        // After this the offset goes through the 2x2 transform (A and B make the X
                        // row, C and D the Y row) to give Position, which stays relative to
                        // EmitPosition; RenderPosition is their sum, the absolute place drawn, and
                        // StepParticle rebuilds it every step.
                        emittedPosition.Y += emitter.EmitterPosition.Y - origin.Y;

                        // assignment position
                        (*particle).Position.X = emittedPosition.X * transform.A + emittedPosition.Y * transform.B;
                        (*particle).Position.Y = emittedPosition.X * transform.C + emittedPosition.Y * transform.D;
                        (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
                        (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

                        // assignment direction
                        randomStep = 1 - random.NextFloat() * 2;
                        // Angle and its variance are in degrees; the unit vector (cos, sin) goes
                        // through the same transform as the position, so a rotated or mirrored
                        // emitter turns its particles' launch direction too.
                        MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomStep), out float cs, out float sn);

                        (*particle).Direction.X = cs * transform.A + sn * transform.B;
                        (*particle).Direction.Y = cs * transform.C + sn * transform.D;

                        // From here Direction holds velocity, the transformed unit vector times
                        // speed, in position units per second since StepParticle works in seconds.
                        randomStep = 1 - random.NextFloat() * 2;
                        float speed = emitter.Speed + emitter.SpeedVariance * randomStep;

                        (*particle).Direction.X *= speed;
                        (*particle).Direction.Y *= speed;

                        // assignment radial and tangential acceleration
                        randomStep = 1 - random.NextFloat() * 2;
                        (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomStep;

                        // Radial and tangential accelerations are stored per particle and applied
                        // in StepParticle along and across the particle's offset from
                        // EmitPosition.
                        randomStep = 1 - random.NextFloat() * 2;
                        (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomStep;

                        // speed inheritance
                        (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
                        (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

                        // Mask pixel from the saved random draws, scaled to Width - 1 and
                        // truncated; Width 64 and randomVar.X 0.5 give column 31. The image must
                        // hold Width * Height 32-bit ARGB pixels.
                        int colorX = (int)(randomVar.X * (emitter.ColorMaskImageSize.Width - 1));
                        int colorY = (int)(randomVar.Y * (emitter.ColorMaskImageSize.Height - 1));

                        // Each colour channel is the first keyframe colour times the mask, blended
                        // with the emitter context's colour by ColorInheritance (0 keeps the
                        // keyframe colour, 1 takes the context colour, 0.5 averages), then shifted
                        // by the keyframe's variance. The mask is kept per particle so
                        // NextKeyFrame applies it to later targets; inheritance is not reapplied
                        // there. Size below uses the same blend with SizeInheritance but no mask.
                        unsafe
                        {
                                uint* buf = (uint*)emitter.ColorMaskImage;
                                // Row-major offset: column plus row times Width.
                                buf += colorX + colorY * emitter.ColorMaskImageSize.Width;
                                Color colorMask;
                                colorMask.Argb = *buf;

                                // Each 0..255 channel becomes 0..1, so a 255 mask channel leaves
                                // the keyframe colour unchanged and 0 zeroes it.
                                ColorF colorFMask;
                                colorFMask.R = colorMask.R * (1 / 255.0f);
                                colorFMask.G = colorMask.G * (1 / 255.0f);
                                colorFMask.B = colorMask.B * (1 / 255.0f);
                                colorFMask.A = colorMask.A * (1 / 255.0f);

                                // assignment red
                                randomStep = 1 - random.NextFloat() * 2;
                                (*particle).ColorR = layer.KeyFrames[0].Color.R;
                                (*particle).ColorMaskR = colorFMask.R;
                                (*particle).ColorR *= colorFMask.R;
                                (*particle).ColorR = (*particle).ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                                (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * randomStep;

                                // assignment green
                                randomStep = 1 - random.NextFloat() * 2;
                                (*particle).ColorG = layer.KeyFrames[0].Color.G;
                                (*particle).ColorMaskG = colorFMask.G;
                                (*particle).ColorG *= colorFMask.G;
                                (*particle).ColorG = (*particle).ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                                (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * randomStep;

                                // assignment blue
                                randomStep = 1 - random.NextFloat() * 2;
                                (*particle).ColorB = layer.KeyFrames[0].Color.B;
                                (*particle).ColorMaskB = colorFMask.B;
                                (*particle).ColorB *= colorFMask.B;
                                (*particle).ColorB = (*particle).ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                                (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * randomStep;

                                // assignment alpha
                                randomStep = 1 - random.NextFloat() * 2;
                                (*particle).ColorA = layer.KeyFrames[0].Color.A;
                                (*particle).ColorMaskA = colorFMask.A;
                                (*particle).ColorA *= colorFMask.A;
                                (*particle).ColorA = (*particle).ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                                (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * randomStep;
                        }

                        // assignment size X
                        randomStep = 1 - random.NextFloat() * 2;
                        (*particle).SizeX = layer.KeyFrames[0].Size.X;
                        (*particle).SizeX = (*particle).SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
                        (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * randomStep;

                        // assignment size Y
                        randomStep = 1 - random.NextFloat() * 2;
                        (*particle).SizeY = layer.KeyFrames[0].Size.Y;
                        (*particle).SizeY = (*particle).SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
                        (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * randomStep;

                        // assignment frame
                        randomStep = 1 - random.NextFloat() * 2;
                        (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomStep;

                        // assignment frame speed
                        randomStep = 1 - random.NextFloat() * 2;
                        (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomStep;
                }
                /// <summary>
                /// Advances the layer by frameTime milliseconds in three passes that must stay in
                /// this order: live particles are aged, stepped or removed, then burst particles
                /// and stream particles are appended. New particles go straight to index
                /// ParticlesCount, so the first pass never touches them in the frame they are born;
                /// stream particles are instead aged and stepped by their own share of the frame.
                /// </summary>
                public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
                {
                        // 16 ms gives delta 0.016 s and invDelta 62.5; invDelta turns a leftover
                        // time into a share of the frame.
                        float delta = frameTime * 0.001f;
                        float invDelta = 1 / delta;
                        // Layer time is passed to the physics context, where it sets how far the
                        // turbulence sampling point has drifted.
                        layer.ElapsedTime += delta;

                        // Pinning the buffer keeps the particle pointers valid for the whole
                        // update; none of them may be kept after the block.
                        fixed (byte* particlesData = layer.ParticlesData)
                        {
                                Particle15974472* particles = (Particle15974472*)particlesData;

                                // One context on the stack carries the per-frame physics values
                                // (layer time, scaled gravity and wind) so they are worked out
                                // once rather than per particle.
                                PhysicsEnvironmentContext* physics = stackalloc PhysicsEnvironmentContext[1];
                                physics->ElapsedTime = layer.ElapsedTime;
                                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physics);

                                // ParticlesCount is read again on each pass because removals
                                // shrink it inside the loop.
                                for (int i = 0; i < layer.ParticlesCount; i++)
                                {
                                        //process lifetime
                                        if (ProcessLifeTime(particles + i, layer.KeyFrames, delta))
                                        {
                                                // Still before its next keyframe: apply rates and
                                                // forces for the full frame.
                                                StepParticle(layer.PhysicsEnvironment, physics, particles + i, delta);
                                        }
                                        else
                                        {
                                                // Segment finished: NextKeyFrame either sets up the
                                                // next segment, looping back to the first where
                                                // allowed, or reports that the particle has no
                                                // keyframes left.
                                                if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
                                                {
                                                        //kill particle
                                                        layer.ParticlesCount--;

                                                        // Swap-remove: the last particle fills the hole in
                                                        // constant time, at the cost of particle order.
                                                        particles[i] = particles[layer.ParticlesCount];
                                                }
                                                else
                                                {
                                                    particles[i].ElapsedTime -= delta;
                                                }
                                                // Runs for both the keyframe advance and the kill.
                                                // After an advance the same particle is checked
                                                // again with the time taken back above re-added,
                                                // so it counts once and the particle can pass
                                                // several keyframes in one frame. After a kill the
                                                // swapped-in particle gets its turn.
                                                i--;
                                        }
                                }

                                //emit burst particles
                                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                                EmitterContext[] emitters = layer.EmitterContexts;
                                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                                // Capping at Capacity keeps both emission loops from writing past
                                // the records the buffer holds.
                                if (particleLimit > (uint)layer.Capacity)
                                {
                                        particleLimit = (uint)layer.Capacity;
                                }

                                for (int i = 0; i < layer.EmittersCount; i++)
                                {
                                        ref EmitterContext emitterContext = ref emitters[i];

                                        // A burst drains the context's pending count; when the
                                        // limit stops it early, the rest stays in
                                        // EmitParticleCount and comes out in a later frame once
                                        // slots free up.
                                        while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                                        {
                                                // delta 0 places burst particles at the context's
                                                // current position.
                                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, 0);

                                                // Sets the rates toward the second keyframe before
                                                // the particle is counted.
                                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                                                layer.ParticlesCount++;
                                                emitterContext.EmitParticleCount--;
                                        }
                                }

                                //emit stream particles
                                ref EmitterEnvironment emittersEnvironment = ref layer.EmitterEnvironment;
                                // EmissionRate serves as the time in seconds between two stream
                                // particles of one context; zero or less turns streaming off.
                                float emitInterval = emittersEnvironment.EmissionRate;
                                if (emitInterval > 0)
                                {
                                        for (int i = 0; i < layer.EmittersCount; i++)
                                        {
                                                ref EmitterContext emitterContext = ref emitters[i];

                                                // Each context keeps its own clock, which is
                                                // advanced here even when the checks below skip
                                                // emission.
                                                float newTime = (emitterContext.ElapsedTime += delta);
                                                // A context that failed its probability roll never emits over time.
                                                if (newTime < 0) continue;
                                                // Duration -1 means no end; otherwise streaming
                                                // stops once the context's clock passes Duration
                                                // seconds.
                                                if (emittersEnvironment.Duration == -1 || newTime <= emittersEnvironment.Duration)
                                                {
                                                        // The window test is skipped for the full 0..1
                                                        // range. Otherwise the window is a share of the
                                                        // context's LifeTime: LifeTime 2 with 0.25 and 0.75
                                                        // emits only while the clock is between 0.5 and 1.5.
                                                        if (emittersEnvironment.StartEmitTimePercent != 0.0f || emittersEnvironment.EndEmitTimePercent != 1.0f)
                                                        {
                                                                float startTime = emittersEnvironment.StartEmitTimePercent * emitterContext.LifeTime,
                                                                           endTime = emittersEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                                                if (emitterContext.ElapsedTime < startTime || emitterContext.ElapsedTime > endTime)
                                                                {
                                                                        continue;
                                                                }
                                                        }

                                                        // EmitCount carries the time owed since the last
                                                        // stream particle, and after each subtraction
                                                        // particleTime is the age the new particle has at
                                                        // the end of this frame. Interval 0.01, carry 0.004
                                                        // and delta 0.016 give 0.02: one particle aged 0.01,
                                                        // one aged 0, and 0 carried over.
                                                        float particleTime = emitterContext.EmitCount + delta;
                                                        while (particleTime >= emitInterval && layer.ParticlesCount < particleLimit)
                                                        {
                                                                particleTime -= emitInterval;
                                                                // particleTime * invDelta is the share of the frame
                                                                // since the particle was due, so InitParticle places
                                                                // it that far back along the emitter's path.
                                                                InitParticle(random, layer, ref emitterContext, origin, transform, particles + layer.ParticlesCount, particleTime * invDelta);
                                                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                                                                // The new particle is aged by
                                                                // particleTime so that a stream
                                                                // looks even at low frame rates. If
                                                                // that time passes a keyframe, the
                                                                // particle moves on to its next
                                                                // keyframe as a live particle does,
                                                                // and it is not counted only when
                                                                // NextKeyFrame ends it.
                                                                bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, particleTime);
                                                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                                                    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                                                                if (kept)
                                                                {
                                                                        // Stepping by the particle's own age gives its
                                                                        // physics the same head start. A particle that is
                                                                        // not kept leaves ParticlesCount unchanged, so the
                                                                        // next iteration writes over the same slot.
                                                                        StepParticle(layer.PhysicsEnvironment, physics, particles + layer.ParticlesCount, particleTime);
                                                                        layer.ParticlesCount++;
                                                                }
                                                        }
                                                        // When the limit stopped the loop, the unspent
                                                        // backlog is cut to less than one interval, so freed
                                                        // slots do not get a sudden clump of stream
                                                        // particles; 0.035 with interval 0.01 becomes 0.005.
                                                        if (particleTime >= emitInterval)
                                                        {
                                                                particleTime %= emitInterval;
                                                        }
                                                        emitterContext.EmitCount = particleTime;
                                                }
                                        }
                                }
                        }
                }
                /// <summary>
                /// Ages the particle and reports whether it is still before the start of the
                /// keyframe at KeyFrameIndex, which after NextKeyFrame is the one it is moving
                /// toward. StartTimePercent is a share of the particle's own LifeTime: LifeTime 2
                /// and 0.5 stay true until ElapsedTime reaches 1.0. KeyFrameIndex must be a valid
                /// index into keyFrames.
                /// </summary>
                protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
                {
                        (*particle).ElapsedTime += timeInSeconds;
                        return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
                }

                /// <summary>
                /// Scales gravity and wind by the layer scale once per Update; StepParticle reads
                /// every other physics value straight from the environment.
                /// </summary>
                protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
                {
                        Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
                        Vector2D.Multiply(scale, environment.Wind, out context->Wind);
                }

                /// <summary>
                /// Advances one particle by timeInSeconds. Colour, size and frame move at the rates
                /// NextKeyFrame set; forces then change the velocity in Direction, and the new
                /// velocity moves Position. Blending and turbulence act only on RenderPosition and
                /// RenderSize, which are rebuilt from Position and Size on every call, so their
                /// offsets never pile up across frames.
                /// </summary>
                protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
                {
                        // update color
                        particle->ColorR += particle->DeltaColorR * timeInSeconds;
                        particle->ColorG += particle->DeltaColorG * timeInSeconds;
                        particle->ColorB += particle->DeltaColorB * timeInSeconds;
                        particle->ColorA += particle->DeltaColorA * timeInSeconds;

                        // update size
                        particle->SizeX += particle->DeltaSizeX * timeInSeconds;
                        particle->RenderSizeX = particle->SizeX;

                        particle->SizeY += particle->DeltaSizeY * timeInSeconds;
                        particle->RenderSizeY = particle->SizeY;

                        // update frame
                        particle->Frame += timeInSeconds * particle->FrameSpeed;

                        // apply physics

                        // general physics
                        Vector2D pointPosition = Vector2D.Zero;

                        // radial and tangential acceleration
                        if (particle->Position.X != 0 || particle->Position.Y != 0)
                        {
                                // The guard above skips a zero offset, which has no direction to
                                // normalize. Positive radial acceleration pushes along the offset,
                                // away from EmitPosition; tangential acceleration pushes along the
                                // perpendicular (y, -x).
                                Vector2D.Normalize(particle->Position, out Vector2D adjustDirection);

                                Vector2D perpendicularDirection = new Vector2D(adjustDirection.Y, -adjustDirection.X);
                                adjustDirection.X *= particle->RadialAccel;
                                adjustDirection.Y *= particle->RadialAccel;
                                perpendicularDirection.X *= particle->TangentialAccel;
                                perpendicularDirection.Y *= particle->TangentialAccel;

                                // pointPosition collects the total acceleration from here on; it
                                // starts as radial plus tangential, or zero.
                                pointPosition.X = adjustDirection.X + perpendicularDirection.X;
                                pointPosition.Y = adjustDirection.Y + perpendicularDirection.Y;
                        }

                        // gravity
                        pointPosition.X += context->Gravity.X;
                        pointPosition.Y += context->Gravity.Y;

                        // magnetic
                        Vector2D magneticDirection;

                        // Magnetic pull grows linearly with distance and uses the unblended
                        // absolute position EmitPosition + Position; a particle 10 units from
                        // MagneticPoint with force 0.5 gets an acceleration of 5 toward it.
                        magneticDirection.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
                        magneticDirection.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

                        Vector2D.Add(pointPosition, magneticDirection, out pointPosition);

                        // air resistance
                        Vector2D airResistance;
                        // Air resistance is proportional to the current velocity and opposite to
                        // it, a linear drag.
                        airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
                        airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

                        Vector2D.Add(pointPosition, airResistance, out pointPosition);

                        // position += direction * time
                        particle->Direction.X += pointPosition.X * timeInSeconds;
                        // Velocity is updated first and the new velocity then moves Position in
                        // the same step.
                        particle->Direction.Y += pointPosition.Y * timeInSeconds;

                        particle->Position.X += particle->Direction.X * timeInSeconds;
                        particle->Position.Y += particle->Direction.Y * timeInSeconds;

                        // position += wind * time
                        particle->Position.X += context->Wind.X * timeInSeconds;
                        // Wind moves Position directly rather than through Direction, so air
                        // resistance does not slow it and it does not build up speed.
                        particle->Position.Y += context->Wind.Y * timeInSeconds;

                        // assigment position
                        particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                        particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

                        // blend position
                        float timePercentPassed = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
                        // The blend weight is the share of life used times BlendAlphaMultiplier,
                        // so half the LifeTime with multiplier 1 gives 0.5. It pulls only
                        // RenderPosition toward BlendPosition; Position and the physics are
                        // unaffected.
                        Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, timePercentPassed, out particle->RenderPosition);

                        // turbulence
                        int turbulenceX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
                        // Sampling point: the render position drifted by TurbulenceEvolution times
                        // the layer's elapsed time, truncated to whole pixels.
                        int turbulenceY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

                        // Negative coordinates are folded onto their absolute value.
                        turbulenceX = turbulenceX < 0 ? -turbulenceX : turbulenceX;
                        turbulenceY = turbulenceY < 0 ? -turbulenceY : turbulenceY;

                        // Mirror tiling: odd tiles are read reversed so the map repeats without
                        // seams. With Width 100, 250 falls in tile 2 and reads column 50; 150
                        // falls in tile 1, and its remainder 50 is reversed to 100 - 1 - 50 = 49.
                        int xTimes = turbulenceX / physicsEnvironment.TurbulenceMapImageSize.Width;
                        int yTimes = turbulenceY / physicsEnvironment.TurbulenceMapImageSize.Height;
                        turbulenceX = turbulenceX - xTimes * physicsEnvironment.TurbulenceMapImageSize.Width;
                        turbulenceY = turbulenceY - yTimes * physicsEnvironment.TurbulenceMapImageSize.Height;
                        turbulenceX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (turbulenceX << 1)) * (xTimes & 1);
                        turbulenceY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (turbulenceY << 1)) * (yTimes & 1);

                        // Turbulence fades in linearly over TurbulenceFadeInTime seconds of
                        // particle age, then stays at full strength.
                        float turbulenceAffectMultipler = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
                        if (turbulenceAffectMultipler > 1)
                        {
                                turbulenceAffectMultipler = 1;
                        }

                        // The map is one byte per pixel in rows of Width bytes. X comes from row
                        // turbulenceY and Y from the vertically mirrored row, so one greyscale
                        // image yields two different components.
                        byte* turbulenceMap = (byte*)physicsEnvironment.TurbulenceMapImage;
                        Vector2D turbulenceMapValue;
                        turbulenceMapValue.X = (turbulenceMap + turbulenceX)[turbulenceY * physicsEnvironment.TurbulenceMapImageSize.Width];
                        turbulenceMapValue.Y = (turbulenceMap + turbulenceX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - turbulenceY) * physicsEnvironment.TurbulenceMapImageSize.Width];
                        // Bytes 0..255 become -1..1: 0 gives -1 and 255 gives 1.
                        Vector2D.Multiply(turbulenceMapValue, 2.0f / 255, out turbulenceMapValue);
                        Vector2D.Subtract(turbulenceMapValue, 1, out turbulenceMapValue);

                        // The turbulence offset is added to RenderPosition only.
                        Vector2D.Multiply(turbulenceMapValue, physicsEnvironment.TurbulenceAffectPosition * turbulenceAffectMultipler, out Vector2D turbulencePosition);
                        Vector2D.Add(particle->RenderPosition, turbulencePosition, out particle->RenderPosition);

                        // The same map value also grows or shrinks the render size, which is
                        // clamped at 0 so turbulence never yields a negative size.
                        float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceAffectMultipler;
                        particle->RenderSizeX += turbulenceMapValue.X * turbulenceAffectSize;
                        if (particle->RenderSizeX < 0)
                        {
                                particle->RenderSizeX = 0;
                        }

                        particle->RenderSizeY += turbulenceMapValue.Y * turbulenceAffectSize;
                        if (particle->RenderSizeY < 0)
                        {
                                particle->RenderSizeY = 0;
                        }
                }

                /// <summary>
                /// Starts the particle's next keyframe segment, or returns false when it has none.
                /// The keyframe being left supplies UpdateFlags, which choose the properties that
                /// change. For each one, the new keyframe's target with its variance, minus the
                /// current value, times invTime, becomes a per-second rate, so StepParticle's
                /// linear steps land on the target when ProcessLifeTime reports the boundary.
                /// Colour and size that are not chosen get rate 0 and hold.
                /// </summary>
                protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
                {
                        // process keyframes
                        if (particle->KeyFrameIndex >= keyframes.Length - 1)
                        {
                                // At the last keyframe the particle ends unless the emitter loops.
                                // With Loopback, at least two keyframes and a positive LifeTime,
                                // its index and age go back to 0, and a fresh segment from
                                // keyframe 0 to 1 is built from its current values.
                                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0)
                                {
                                        particle->KeyFrameIndex = 0;
                                        particle->ElapsedTime = 0;
                                }
                                else
                                {
                                        return false;
                                }
                        }

                        ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];
                        ParticlesFlags updateFlags = keyframe.UpdateFlags;

                        particle->KeyFrameIndex++;

                        float invTime,
                              randomValue;

                        ref KeyFrame2 newKeyframe = ref keyframes[particle->KeyFrameIndex];
                        // invTime is 1 over the seconds left until the new keyframe starts:
                        // LifeTime 2, StartTimePercent 0.75 and ElapsedTime 0.5 give 1 / 1.0 = 1.
                        invTime = 1 / (newKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

                        if ((updateFlags & ParticlesFlags.ColorR) != 0)
                        {
                                randomValue = 1 - random.NextFloat() * 2;

                                float startColor, deltaColor;
                                // Colour targets are multiplied by the mask kept from
                                // InitParticle; the size targets below are not.
                                startColor = newKeyframe.Color.R * particle->ColorMaskR;
                                deltaColor = startColor + newKeyframe.ColorVariance.R * randomValue;
                                // Current 0.2, target 0.6 and invTime 2 give a rate of 0.8 per
                                // second, which reaches 0.6 after the 0.5 s left.
                                particle->DeltaColorR = (deltaColor - particle->ColorR) * invTime;
                        }
                        else
                        {
                                particle->DeltaColorR = 0;
                        }

                        if ((updateFlags & ParticlesFlags.ColorG) != 0)
                        {
                                randomValue = 1 - random.NextFloat() * 2;

                                float startColor, deltaColor;
                                startColor = newKeyframe.Color.G * particle->ColorMaskG;
                                deltaColor = startColor + newKeyframe.ColorVariance.G * randomValue;
                                particle->DeltaColorG = (deltaColor - particle->ColorG) * invTime;
                        }
                        else
                        {
                                particle->DeltaColorG = 0;
                        }

                        if ((updateFlags & ParticlesFlags.ColorB) != 0)
                        {
                                randomValue = 1 - random.NextFloat() * 2;

                                float startColor, deltaColor;
                                startColor = newKeyframe.Color.B * particle->ColorMaskB;
                                deltaColor = startColor + newKeyframe.ColorVariance.B * randomValue;
                                particle->DeltaColorB = (deltaColor - particle->ColorB) * invTime;
                        }
                        else
                        {
                                particle->DeltaColorB = 0;
                        }

                        if ((updateFlags & ParticlesFlags.ColorA) != 0)
                        {
                                randomValue = 1 - random.NextFloat() * 2;

                                float startColor, deltaColor;
                                startColor = newKeyframe.Color.A * particle->ColorMaskA;
                                deltaColor = startColor + newKeyframe.ColorVariance.A * randomValue;
                                particle->DeltaColorA = (deltaColor - particle->ColorA) * invTime;
                        }
                        else
                        {
                                particle->DeltaColorA = 0;
                        }

                        if ((updateFlags & ParticlesFlags.SizeX) != 0)
                        {
                                randomValue = 1 - random.NextFloat() * 2;

                                float startSize, deltaSize;
                                startSize = newKeyframe.Size.X;
                                deltaSize = startSize + newKeyframe.SizeVariance.X * randomValue;
                                particle->DeltaSizeX = (deltaSize - particle->SizeX) * invTime;
                        }
                        else
                        {
                                particle->DeltaSizeX = 0;
                        }

                        if ((updateFlags & ParticlesFlags.SizeY) != 0)
                        {
                                randomValue = 1 - random.NextFloat() * 2;

                                float startSize, deltaSize;
                                startSize = newKeyframe.Size.Y;
                                deltaSize = startSize + newKeyframe.SizeVariance.Y * randomValue;
                                particle->DeltaSizeY = (deltaSize - particle->SizeY) * invTime;
                        }
                        else
                        {
                                particle->DeltaSizeY = 0;
                        }

                        // One random value is drawn whichever branch runs, so the number of draws
                        // does not depend on the Frame flag.
                        randomValue = 1 - random.NextFloat() * 2;
                        if ((updateFlags & ParticlesFlags.Frame) != 0)
                        {
                                float endFrame;
                                endFrame = newKeyframe.Frame + newKeyframe.FrameVariance * randomValue;
                                // With the flag, the frame speed is set to reach the target frame
                                // at the keyframe; without it, the speed is drawn again from the
                                // emitter's base speed and variance.
                                particle->FrameSpeed = (endFrame - particle->Frame) * invTime;
                        }
                        else
                        {
                                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
                        }

                        return true;
                }
        }
}
