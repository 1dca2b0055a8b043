/*
 * Advances one particle layer per frame and spawns its new particles, with each particle also
 * driving an emitter context in a linked birth layer and leaving a context in a linked death layer
 * when it expires. Update makes three passes over the packed Particle5488712 buffer: it steps or
 * retires existing particles, emits each context's initial burst, then emits at a steady rate with
 * sub-frame timing. InitParticle seeds a particle from the emitter settings and the emitting
 * context. NextKeyFrame turns the next key frame into per-second rates, ProcessLifeTime advances
 * the particle clock against that key frame's start, and StepParticle integrates colour, size,
 * frame and motion. A fresh particle needs InitParticle followed by NextKeyFrame before it is
 * stepped, because that call sets its rates and moves it to key frame 1.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater for the Particle5488712 layout. All per-particle state lives in the layer's
    /// byte buffer and is read through raw pointers, so the class itself holds no fields.
    /// </summary>
    public unsafe class LayerUpdater1045678079 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle, used to size the layer's ParticlesData buffer and index it in
        /// Particle5488712 units.
        /// </summary>
        public override int ParticleSize { get { return sizeof(Particle5488712); } }

        /// <summary>
        /// Fills one particle slot from the emitter settings and the emitting context. delta is the
        /// fraction of the current frame by which the birth lies in the past: 0 places it at the
        /// context's current position, 1 at its previous position, and values in between
        /// interpolate. Each random draw uses 1 - 2 * NextFloat, which gives a factor from 1 down
        /// to -1 when NextFloat lies in 0..1, so each Variance field acts as a plus-or-minus range
        /// around its base value.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
        {
            Vector2D variance;

            float value = 1.0f - random.NextFloat() * 2;
            
            // Lifetime in seconds is base ± LifeTimeVariance; with LifeTime 2 and variance 0.5 it
            // falls between 1.5 and 2.5.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * value;
            // Index 0 and a zero clock are placeholders; the caller's NextKeyFrame then moves the
            // particle to key frame 1 and sets its rates.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D emitDelta = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, the context's position
            // at the moment of birth. It stays fixed for the particle's life and is the origin
            // that Position is measured from.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitDelta);
            Vector2D.Multiply(in emitDelta, delta, out emitDelta);
            Vector2D.Add(in emitterContext.Position, in emitDelta, out particle->EmitPosition);

            EmitterFunction emitterFunction = emitter.Function;
            // The emitter's shape function supplies a local spawn point, which is then jittered by
            // up to ±PositionVariance per axis and shifted by EmitterPosition relative to origin.
            emitterFunction.Function(random, emitter, out var pos);
            variance.X = random.NextFloat();
            pos.X += (variance.X * 2 - 1) * emitter.PositionVariance.X + emitter.EmitterPosition.X - origin.X;

            variance.Y = random.NextFloat();
            pos.Y += (variance.Y * 2 - 1) * emitter.PositionVariance.Y + emitter.EmitterPosition.Y - origin.Y;

            // The 2x2 matrix rotates and scales the local offset but does not translate.
            // Translation comes only from EmitPosition, and RenderPosition is the sum of the two.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            value = 1.0f - random.NextFloat() * 2;
            // Emission angle in degrees ± AngleVariance. The unit vector goes through the same
            // matrix so directions turn with the emitter, and any scale in the matrix also scales
            // the speed applied next.
            float direction = emitter.Angle + emitter.AngleVariance * value;
            MathHelper.CosSin(MathHelper.ToRadians(direction), out var cos, out var sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            value = 1.0f - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * value;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            value = 1.0f - random.NextFloat() * 2;
            // Radial and tangential accelerations are fixed per particle here and applied each
            // step relative to the particle's offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * value;

            // A share of the context's Direction is added to the particle's own velocity; this
            // class stores particle velocities into the Direction of the contexts it creates.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            
            value = 1.0f - random.NextFloat() * 2;
            // Each colour channel starts at key frame 0's colour, is blended toward the context
            // colour by ColorInheritance (0 keeps the key frame, 1 takes the context), then offset
            // by ± the channel's variance. Example: key 1.0, context 0.2 and inheritance 0.25 give
            // 0.8 before variance.
            particle->ColorR = emitter.KeyFrames[0].Color.R; ;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R  * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;            
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA  * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * value;

            value = 1.0f - random.NextFloat() * 2;
            // Only the X size is tracked. It uses the same inherit-then-vary scheme with
            // SizeInheritance, and RenderSizeX starts equal to it.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * value;
            particle->RenderSizeX = particle->SizeX;
        

            value = 1.0f - random.NextFloat() * 2;
            // Starting animation frame and frame speed; NextKeyFrame may later replace FrameSpeed
            // with a rate that reaches the next key frame's frame.
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * value;

            value = 1.0f - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
        }

        /// <summary>
        /// Runs one frame for the layer, with frameTime in milliseconds. Pass 1 covers only the
        /// particles that existed before this frame, so particles emitted in passes 2 and 3 are not
        /// stepped by it. Every new particle is written at index ParticlesCount, the first free
        /// slot.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float deltaInSeconds = frameTime * 0.001f;
            // Inverse frame length in seconds, used to turn a leftover emit time into the frame
            // fraction that InitParticle interpolates with. Example: frameTime 16 gives 0.016 s
            // and an inverse of 62.5.
            float frameTimeInv = 1.0f / deltaInSeconds;

            // Pins the managed byte array so that pointers into it stay valid for the whole
            // update.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle5488712* particles = (Particle5488712*)particlesPtr;

                // Pass 1 reads the birth-layer context at the particle's own index and moves it
                // with the particle; the death layer receives one new context for each particle
                // that expires.
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                Emitter emitter = layer.Emitter;

                // 1. Update

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime advances the clock and reports whether the particle is still
                    // short of its current target key frame. If so, the particle is stepped by the
                    // full frame.
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, deltaInSeconds))
                    {
                        StepParticle(emitter, &particles[i], deltaInSeconds);
                    }
                    else
                    {
                        // Target key frame reached: NextKeyFrame either moves on to the following
                        // frame (or loops), or reports that the particle is finished.
                        if (NextKeyFrame(random, emitter, &particles[i]) == false)
                        {
                            // For a finished particle, its birth-layer context at the same index
                            // is removed. A death-layer context is then spawned at the particle's
                            // last render position, carrying its velocity, colour, size and
                            // lifetime.
                            birthLayer.RemoveEmitter(i);

                            ref EmitterContext context = ref deathLayer.AddEmitter();

                            context.Position = particles[i].RenderPosition;
                            // PrevPosition equal to Position means the death context starts
                            // without movement, so any interpolation in its first emission lands
                            // on this point.
                            context.PrevPosition = context.Position;
                            context.Direction = particles[i].Direction;
                            context.Color.R = particles[i].ColorR;
                            context.Color.G = particles[i].ColorG;
                            context.Color.B = particles[i].ColorB;
                            context.Color.A = particles[i].ColorA;
                            context.Size.X = particles[i].SizeX;

                            // The new context gets the death emitter's initial burst count and an
                            // empty rate accumulator. ElapsedTime 0 lets it emit by rate.
                            // float.MinValue keeps its clock far below the emit window, because
                            // adding frame times to it does not change it, so on a failed
                            // EmitProbability roll the context emits only its initial burst.
                            context.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            context.EmitCount = 0.0f;
                            context.LifeTime = particles[i].LifeTime;
                            context.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
                                                    
                            // Swap-remove: the last particle is copied into slot i and the count
                            // drops, so particle order is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back this frame's time. The retry through i-- adds it again,
                            // so the time is counted once against the new target key frame.
                            particles[i].ElapsedTime -= deltaInSeconds;
                        }

                        // Revisits slot i, which now holds either the swapped-in last particle or
                        // the same particle with its new key frame.
                        i--;
                        continue;
                    }

                    // Surviving particle: its birth context follows it. PrevPosition keeps last
                    // frame's position so that child emissions this frame can be interpolated
                    // along the path.
                    ref EmitterContext birthContext = ref birthLayer.EmitterContexts[i];
                    birthContext.PrevPosition = birthContext.Position;
                    birthContext.Position = particles[i].RenderPosition;
                    birthContext.Direction = particles[i].Direction;
                    birthContext.Color.R = particles[i].ColorR;
                    birthContext.Color.G = particles[i].ColorG;
                    birthContext.Color.B = particles[i].ColorB;
                    birthContext.Color.A = particles[i].ColorA;
                    birthContext.Size.X = particles[i].SizeX;
                }

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Clamps the configured limit to the layer's capacity so that writes at index
                // ParticlesCount stay inside the layer's storage.
                uint particleLimit = (uint)emitter.ParticleLimit;

                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // 2. Emit initial

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    // Pass 2: each context emits its remaining initial burst at once, as far as
                    // the limit allows. The count left over carries into later frames while the
                    // layer is full.
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // delta 0 spawns the particle at the context's current position. Each new
                        // particle immediately gets its own birth-layer context, seeded from its
                        // starting state.
                        InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                        ref EmitterContext birthContext = ref birthLayer.AddEmitter();
                        birthContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        birthContext.PrevPosition = birthContext.Position;
                        birthContext.Direction = particles[layer.ParticlesCount].Direction;
                        birthContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        birthContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        birthContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        birthContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        birthContext.Size.X = particles[layer.ParticlesCount].SizeX;

                        birthContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                        birthContext.EmitCount = 0.0f;
                        birthContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // Same probability roll as for death contexts: on a failed roll the child
                        // context keeps only its initial burst.
                        birthContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                // 3. Emit norm (delta)

                float emitRate = emitter.EmissionRate;

                // Pass 3: EmissionRate acts as the seconds between particles, and each context's
                // EmitCount accumulates frame time until another interval has passed. A rate of 0
                // or less turns rate emission off.
                if (emitRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // The context's clock advances here every frame, even outside the emit
                        // window. Duration -1 means no time limit; otherwise the context stops
                        // emitting by rate once its clock passes Duration.
                        float elapsedTime = emitterContext.ElapsedTime += deltaInSeconds;

                        if (emitter.Duration != -1 && elapsedTime > emitter.Duration)
                            continue;

                        // The emit window is a fraction of the context's LifeTime. With LifeTime
                        // 4, start 0.25 and end 0.75, particles come out only while its clock is
                        // in [1, 3).
                        float lowerEmit = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                        float upperEmit = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                        if (emitterContext.ElapsedTime >= lowerEmit && emitterContext.ElapsedTime < upperEmit)
                        {
                            float emit = emitterContext.EmitCount + deltaInSeconds;

                            // Example with EmitCount 0.01, a 0.016 s frame and EmissionRate 0.01:
                            // emit starts at 0.026, the first particle leaves 0.016, the second
                            // leaves 0.006, and 0.006 is stored for the next frame. The leftover
                            // after each subtraction is how long ago that particle should have
                            // been born.
                            while (emit >= emitRate && layer.ParticlesCount < particleLimit)
                            {
                                emit -= emitRate;
                                // emit * frameTimeInv turns that age into a frame fraction, so the
                                // spawn point slides back toward PrevPosition for older particles.
                                // In the example, 0.016 / 0.016 gives 1, which is the previous
                                // position.
                                InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emit * frameTimeInv);
                                NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                                // The particle is then aged by its leftover time. If that already
                                // passes its first target key frame, the count is not raised and
                                // the next particle overwrites the slot.
                                if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emit))
                                {
                                    ref EmitterContext birthContext = ref birthLayer.AddEmitter();
                                    // The birth context's PrevPosition is taken before the
                                    // catch-up step and its Position after it, so the child's path
                                    // covers the particle's movement since birth.
                                    birthContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(emitter, &particles[layer.ParticlesCount], emit);
                                    birthContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    birthContext.Direction = particles[layer.ParticlesCount].Direction;
                                    birthContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    birthContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    birthContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    birthContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    birthContext.Size.X = particles[layer.ParticlesCount].SizeX;

                                    birthContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                    // The child's accumulator starts at emit - deltaInSeconds, so
                                    // one later addition of a full frame brings it to emit, the
                                    // particle's age.
                                    birthContext.EmitCount = emit - deltaInSeconds;
                                    birthContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    birthContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }

                            }

                            // Only a stop at the particle limit can leave emit at or above one
                            // interval. Whole missed intervals are then dropped rather than
                            // stored: emit 0.035 with rate 0.01 keeps 0.005.
                            if (emit >= emitRate)
                                emit %= emitRate;

                            emitterContext.EmitCount = emit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle clock and returns true while the clock is still before the
        /// start of the key frame at KeyFrameIndex, the frame the particle is moving toward. Start
        /// times are fractions of LifeTime, so StartTimePercent 0.5 with LifeTime 2 ends the
        /// segment at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {            
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }


        /// <summary>
        /// Advances one particle by timeInSeconds. Colour, size and frame first change linearly at
        /// the rates NextKeyFrame set, then velocity and position are integrated.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D force = Vector2D.Zero;

            // Radial and tangential forces use the direction of Position, the offset from
            // EmitPosition. They are skipped when the particle sits exactly at the emit point,
            // which has no direction.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normalize = default;
                Vector2D.Normalize(in particle->Position, out normalize);

                Vector2D radial = normalize;

                Vector2D tangental;
                // (Y, -X) is the radial unit vector turned a quarter turn, so tangential
                // acceleration pushes around the emit point rather than away from it.
                tangental.X = normalize.Y;
                tangental.Y = -normalize.X;

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangental.X *= particle->TangentialAccel;
                tangental.Y *= particle->TangentialAccel;

                force.X = radial.X + tangental.X;
                force.Y = radial.Y + tangental.Y;
            }

            Vector2D temp;

            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;

            // The pull toward MagneticPoint grows with the distance from the particle's absolute
            // position. Air resistance then acts against the current velocity, in proportion to
            // it.
            temp.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            temp.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in force, in temp, out force);

            temp.X = -particle->Direction.X * description.AirResistance;
            temp.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in force, in temp, out force);

            // Forces change the velocity first, then the velocity moves the position: one forward
            // step per call.
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            // The viscosity exponent is the step length truncated to whole milliseconds, so a 16.7
            // ms step uses 16 and steps under 1 ms use 0.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts the position directly and is never added into the stored velocity, so
            // drag and viscosity do not act on it.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and Position on every step before
            // blending, so the blend toward BlendPosition does not build up across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight is the fraction of life used times BlendAlphaMultiplier; halfway
            // through life with multiplier 0.5 it is 0.25.
            float alpha = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, alpha, out particle->RenderPosition);

        }

        /// <summary>
        /// Moves the particle on to its next key frame and sets per-second rates that carry each
        /// flagged value to that frame's target, with variance, by the frame's start time. Returns
        /// false when the particle is at the last key frame and cannot loop. With Loopback on, at
        /// least two frames and a positive lifetime, it restarts at frame 0 with a zero clock.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5488712* particle)
        {
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (emitter.Loopback == false || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 currFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];

            // The flags of the frame being left, not the frame being reached, decide which values
            // change in this segment.
            ParticlesFlags flags = currFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 nextFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // Inverse of the time left until the next frame starts. Example: LifeTime 2, next
            // StartTimePercent 0.5 and clock 0.2 leave 0.8 s, so durationInv is 1.25, and alpha
            // going from 1 to a target of 0 gets DeltaColorA of -1.25 per second.
            float durationInv = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            var value = 0.0f;

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                var passiveValue = nextFrame.Color.R;
                particle->DeltaColorR = ((passiveValue + nextFrame.ColorVariance.R * value) - particle->ColorR) * durationInv;
            }
            else
            {
                // An unflagged channel gets a zero rate and holds its value through the segment.
                particle->DeltaColorR = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                var passiveValue = nextFrame.Color.G;
                particle->DeltaColorG = ((passiveValue + nextFrame.ColorVariance.G * value) - particle->ColorG) * durationInv;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                var passiveValue = nextFrame.Color.B;
                particle->DeltaColorB = ((passiveValue + nextFrame.ColorVariance.B * value) - particle->ColorB) * durationInv;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                var passiveValue = nextFrame.Color.A;
                particle->DeltaColorA = ((passiveValue + nextFrame.ColorVariance.A * value) - particle->ColorA) * durationInv;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                value = 1.0f - random.NextFloat() * 2;
                particle->DeltaSizeX = ((nextFrame.Size.X + nextFrame.SizeVariance.X * value) - particle->SizeX) * durationInv;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // This draw happens whether or not the Frame flag is set, so the random sequence
            // advances by the same amount either way. Without the flag, FrameSpeed is re-rolled
            // from the emitter settings instead of aiming at the next frame's value.
            value = 1.0f - random.NextFloat() * 2;
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((nextFrame.Frame + nextFrame.FrameVariance * value) - particle->Frame) * durationInv;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * value;
            }

            return true;
        }
    }
}
