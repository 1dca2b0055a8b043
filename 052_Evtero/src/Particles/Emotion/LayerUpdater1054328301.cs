/*
 * Advances one particle layer by one frame: it ages and moves live particles, moves them from
 * keyframe to keyframe, and spawns new particles from the layer's emitter contexts, first as
 * initial bursts and then at a fixed rate. Particles are stored in the layer's byte buffer, read
 * through a struct pointer, and each particle is paired with a birth-layer emitter context that
 * Update refreshes with the particle's position, direction, color and size. For live particles,
 * Update calls ProcessLifeTime then StepParticle, and NextKeyFrame when a keyframe boundary
 * passes. Each new particle gets InitParticle followed by NextKeyFrame, and a matching birth-layer
 * context from AddEmitter.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Overrides ParticleSize and Update of LayerUpdater for particles laid out as
    /// Particle14139464; the protected helpers below carry the per-particle work Update drives.
    /// </summary>
    public class LayerUpdater1054328301 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the same stride Update uses when it treats
        /// ParticlesData as an array of Particle14139464.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle14139464);
            }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the parent emitter
        /// context. delta is the share of the frame that has passed since the particle's release.
        /// It slides EmitPosition from Position back toward PrevPosition: with Position (10,0),
        /// PrevPosition (0,0) and delta 0.25, nxy is (-2.5,0) and EmitPosition is (7.5,0). A delta
        /// of 0, as the burst path passes, emits at the current position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D random_xy = default;
            Vector2D xy;

            ref Emitter emitter = ref layer.Emitter;

            // 1 - 2r turns the random value r into a signed offset so each variance spreads both
            // ways around its base value; r = 0.75 gives -0.5.
            float randomRange = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomRange;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D nxy = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out nxy);
            Vector2D.Multiply(in nxy, delta, out nxy);
            Vector2D.Add(in emitterContext.Position, in nxy, out particle->EmitPosition);

            // The emitter function gives the base offset of the spawn shape; jitter and the
            // emitter offset relative to origin are added to it below.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out xy);

            // The two raw random values are kept in random_xy because they also choose the color
            // mask pixel further down, so mask sampling follows the same draws as the position
            // jitter.
            random_xy.X = random.NextFloat();

            xy.X += (random_xy.X * 2 - 1) * emitter.PositionVariance.X;
            xy.X += emitter.EmitterPosition.X - origin.X;

            random_xy.Y = random.NextFloat();

            xy.Y += (random_xy.Y * 2 - 1) * emitter.PositionVariance.Y;
            xy.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform (A, B, C, D) is applied. Position is an offset
            // from EmitPosition, and RenderPosition is their sum.
            particle->Position.X = transform.A * xy.X + transform.B * xy.Y;
            particle->Position.Y = transform.C * xy.X + transform.D * xy.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // DirectionOrigin moves the point that direction is measured from, so the launch
            // direction is taken from that shifted offset and not from the spawn offset alone.
            xy.X += emitter.DirectionOrigin.X;
            xy.Y += emitter.DirectionOrigin.Y;

            // A zero vector is left as it is instead of being normalized, so such a particle
            // starts with no launch direction and speed then has nothing to scale.
            if (xy.X != 0 ||
                xy.Y != 0)
            {
                Vector2D.Normalize(in xy, out xy);
            }

            // The unit direction goes through the same matrix, so any scaling in the transform
            // also scales the launch speed.
            particle->Direction.X = transform.A * xy.X + transform.B * xy.Y;
            particle->Direction.Y = transform.C * xy.X + transform.D * xy.Y;

            randomRange = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * randomRange;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomRange = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomRange;

            randomRange = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomRange;

            // SpeedInheritance adds a share of the parent context's direction, so children carry
            // part of their parent's velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The random values in random_xy pick a mask pixel; with Width 64 and r = 0.5, the
            // column is (int)31.5 = 31.
            int colorMaskX = (int)(random_xy.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskY = (int)(random_xy.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* colorMaskPixel = (uint*)emitter.ColorMaskImage;
            // The mask is read as row-major 32-bit pixels, so column 31, row 10 of a 64-wide image
            // is pixel 31 + 10 * 64 = 671.
            colorMaskPixel += colorMaskX + colorMaskY * emitter.ColorMaskImageSize.Width;

            Color colorMask;
            colorMask.Argb = *colorMaskPixel;

            // Channels are scaled from bytes to 0..1 by 1/255 so they can multiply the float
            // keyframe colors.
            ColorF colorMask2 = default;
            colorMask2.R = colorMask.R * (1f / 255f);
            colorMask2.G = colorMask.G * (1f / 255f);
            colorMask2.B = colorMask.B * (1f / 255f);
            colorMask2.A = colorMask.A * (1f / 255f);

            // Each channel is keyframe 0's color times the mask, blended with the parent color by
            // ColorInheritance, plus variance. Example: color 1, mask 0.5, inheritance 0.25,
            // parent 0.8 gives 0.5 * 0.75 + 0.8 * 0.25 = 0.575 before variance. The mask is stored
            // so NextKeyFrame scales later targets the same way.
            randomRange = 1 - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask2.R;
            particle->ColorR *= colorMask2.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * (emitter.ColorInheritance);
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomRange;

            randomRange = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask2.G;
            particle->ColorG *= colorMask2.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * (emitter.ColorInheritance);
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomRange;

            randomRange = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask2.B;
            particle->ColorB *= colorMask2.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * (emitter.ColorInheritance);
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomRange;

            randomRange = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask2.A;
            particle->ColorA *= colorMask2.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * (emitter.ColorInheritance);
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomRange;

            randomRange = 1 - random.NextFloat() * 2;
            // Size is tracked on X only, and RenderSizeX mirrors it.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * (emitter.SizeInheritance);
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomRange;
            particle->RenderSizeX = particle->SizeX;

            randomRange = 1 - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomRange;

            randomRange = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomRange;

            randomRange = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomRange;
        }

        /// <summary>
        /// frameTime is in milliseconds and is turned into seconds. invTimeInSeconds turns the time
        /// left over when a particle is released into the delta fraction that InitParticle expects.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1 / timeInSeconds;

            // The layer clock feeds the physics context below.
            layer.ElapsedTime += timeInSeconds;

            // The buffer stays pinned while raw particle pointers are in use.
            fixed (byte* particlesDataBase = layer.ParticlesData)
            {
                Particle14139464* base_particle = (Particle14139464*)(particlesDataBase);
                Layer birthLayer = layer.BirthLayer;

                // Gravity and Wind are scaled once per frame into this one stack context, which
                // StepParticle reads for every particle.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1] { default };
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // When a particle crosses a keyframe, the same index is handled again through i--.
                // It now holds either the last particle, swapped in after removal, or the same
                // particle with new deltas. Removing at the last index copies the slot onto itself
                // and ends the loop, because the count shrinks.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle is still before its next keyframe boundary, so it
                    // only needs a physics step.
                    if (ProcessLifeTime(&base_particle[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, context, &base_particle[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &base_particle[i]))
                        {
                            // The particle's paired birth-layer context is removed at the same
                            // index before the last particle is moved into slot i.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            base_particle[i] = base_particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime adds the frame time again on the retry, so it is
                            // taken off here first and the particle ages only once per frame.
                            base_particle[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                        continue;
                    }

                    // This context is paired with particle i. PrevPosition keeps last frame's
                    // position so child particles can be placed between the two.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];

                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = base_particle[i].RenderPosition;
                    emitterContext.Direction = base_particle[i].Direction;

                    emitterContext.Color.R = base_particle[i].ColorR;
                    emitterContext.Color.G = base_particle[i].ColorG;
                    emitterContext.Color.B = base_particle[i].ColorB;
                    emitterContext.Color.A = base_particle[i].ColorA;

                    emitterContext.Size.X = base_particle[i].RenderSizeX;
                }

                // The emitter function is prepared once, before any InitParticle call this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The particle limit is capped at Capacity so new particles stay inside the
                // buffer; a negative ParticleLimit wraps to a large unsigned value and is then
                // capped too.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                // Initial bursts are spawned at delta 0 and not stepped this frame. If the limit
                // stops a burst, the rest of EmitParticleCount waits for later frames.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &base_particle[layer.ParticlesCount], 0);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &base_particle[layer.ParticlesCount]);

                        // Each new particle gets a birth-layer context, added in the same order as
                        // particles are appended.
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();

                        birthEmitterContext.Position = base_particle[layer.ParticlesCount].RenderPosition;
                        // PrevPosition equals Position, so the child's first interpolation has no
                        // offset.
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = base_particle[layer.ParticlesCount].Direction;

                        birthEmitterContext.Color.R = base_particle[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = base_particle[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = base_particle[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = base_particle[layer.ParticlesCount].ColorA;

                        birthEmitterContext.Size.X = base_particle[layer.ParticlesCount].RenderSizeX;

                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0f;
                        // The lifetime is copied so the start and end emit percentages can be
                        // measured against it.
                        birthEmitterContext.LifeTime = base_particle[layer.ParticlesCount].LifeTime;
                        // A child that fails the EmitProbability roll starts at float.MinValue
                        // elapsed time; adding frame time barely moves that value, so the child
                        // stays below zero, which the rate loop skips, and never emits by rate.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                        // The count rises only after the slot is filled, so
                        // base_particle[ParticlesCount] refers to the new particle throughout this
                        // block.
                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                // EmissionRate is the time in seconds between particles, since it is compared with
                // accumulated time. Rate 0.1, EmitCount 0.05 and a 0.12 s frame give 0.17: one
                // particle is released and 0.07 is left, so delta is 0.07 / 0.12 ≈ 0.58.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float newElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (newElapsedTime < 0) continue;
                        // A Duration of -1 means the context emits for as long as it lives.
                        if (emitterEnvironment.Duration == -1 || newElapsedTime <= emitterEnvironment.Duration)
                        {
                            float timeUntilNextParticle;
                            // The emit window is a share of the context's lifetime; the defaults 0
                            // and 1 skip the check. With LifeTime 2, start 0.25 and end 0.5, the
                            // context emits only between 0.5 s and 1.0 s. A skipped frame leaves
                            // EmitCount as it was.
                            if (emitterEnvironment.StartEmitTimePercent != 0 ||
                                emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime ||
                                    emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            timeUntilNextParticle = emitterContext.EmitCount + timeInSeconds;
                            while (timeUntilNextParticle >= emissionRate &&
                                layer.ParticlesCount < particleLimit)
                            {
                                // What is left is how long ago in this frame the particle was
                                // released, and it becomes both its interpolation delta and its
                                // starting age.
                                timeUntilNextParticle -= emissionRate;

                                InitParticle(random, layer, ref emitterContext, origin, transform, &base_particle[layer.ParticlesCount], timeUntilNextParticle * invTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &base_particle[layer.ParticlesCount]);

                                // The new particle is aged by the time left in the frame and
                                // stepped once, so particles released earlier in the frame have
                                // moved further. If that time passes a keyframe, the particle moves
                                // on to its next keyframe as a live particle does, and it is not
                                // counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&base_particle[layer.ParticlesCount], layer.KeyFrames, timeUntilNextParticle);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &base_particle[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&base_particle[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();

                                    // PrevPosition records the spawn point before the step, and
                                    // Position records the point after it.
                                    birthEmitterContext.PrevPosition = base_particle[layer.ParticlesCount].RenderPosition;

                                    StepParticle(layer.PhysicsEnvironment, context, &base_particle[layer.ParticlesCount], timeUntilNextParticle);

                                    birthEmitterContext.Position = base_particle[layer.ParticlesCount].RenderPosition;
                                    birthEmitterContext.Direction = base_particle[layer.ParticlesCount].Direction;
                                    birthEmitterContext.Color.R = base_particle[layer.ParticlesCount].ColorR;
                                    birthEmitterContext.Color.G = base_particle[layer.ParticlesCount].ColorG;
                                    birthEmitterContext.Color.B = base_particle[layer.ParticlesCount].ColorB;
                                    birthEmitterContext.Color.A = base_particle[layer.ParticlesCount].ColorA;
                                    birthEmitterContext.Size.X = base_particle[layer.ParticlesCount].RenderSizeX;
                                    birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The child's accumulator starts below zero by the part of the
                                    // frame before its birth; an age of 0.03 in a 0.12 s frame
                                    // gives -0.09.
                                    birthEmitterContext.EmitCount = timeUntilNextParticle - timeInSeconds;
                                    birthEmitterContext.LifeTime = base_particle[layer.ParticlesCount].LifeTime;
                                    birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;
                                    // A particle that is not kept is not counted, so its slot is
                                    // overwritten by the next release.
                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stopped emission, whole periods are dropped so the
                            // backlog does not burst out later; 0.35 with rate 0.1 becomes 0.05.
                            if (timeUntilNextParticle >= emissionRate)
                            {
                                timeUntilNextParticle %= emissionRate;
                            }
                            emitterContext.EmitCount = timeUntilNextParticle;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds age and reports whether the particle is still before the start of the keyframe at
        /// KeyFrameIndex, which NextKeyFrame has already moved to the target keyframe. With
        /// LifeTime 2 and StartTimePercent 0.5, the boundary is at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales Gravity and Wind by scale into the per-frame context; this must run before any
        /// StepParticle call.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Moves color, size, rotation and frame along by their per-second deltas, then integrates
        /// the forces. Velocity is updated before position, so the new velocity moves the particle.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D Acceleration = Vector2D.Zero;

            // Radial acceleration points along the unit offset from EmitPosition, and tangential
            // acceleration along its perpendicular (y, -x). A particle at zero offset has no
            // defined direction and gets neither.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D norm = default;
                Vector2D.Normalize(in particle->Position, out norm);

                Vector2D RadialAcceleration = new Vector2D(norm.Y, -norm.X);

                norm.X *= particle->RadialAccel;
                norm.Y *= particle->RadialAccel;

                RadialAcceleration.X *= particle->TangentialAccel;
                RadialAcceleration.Y *= particle->TangentialAccel;

                Acceleration.X = norm.X + RadialAcceleration.X;
                Acceleration.Y = norm.Y + RadialAcceleration.Y;
            }

            Acceleration.X += context->Gravity.X;
            Acceleration.Y += context->Gravity.Y;

            Vector2D toMagnetic = default;
            // The magnetic pull grows with distance, measured from the particle's absolute
            // position to MagneticPoint.
            toMagnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            toMagnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in Acceleration, in toMagnetic, out Acceleration);

            Vector2D airResistance = default;
            // Air resistance opposes the current velocity in proportion to it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in Acceleration, in airResistance, out Acceleration);

            particle->Direction.X += Acceleration.X * timeInSeconds;
            particle->Direction.Y += Acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and not the velocity, so it causes a steady drift
            // instead of building up speed.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with the share of life used: age 1 of 4 with multiplier 2
            // gives 0.5. It changes only RenderPosition, which the next step rebuilds from
            // EmitPosition and Position.
            float alphaBlendFactor = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, alphaBlendFactor, out particle->RenderPosition);
        }
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // On the last keyframe, looping restarts at keyframe 0 with the particle's age reset;
            // without loopback or with no lifetime, false tells the caller to remove the particle.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                // After a loop the code goes on to build deltas from keyframe 0 toward keyframe 1,
                // starting from the particle's current values.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags of the keyframe being left decide which properties change on the way to
            // the next one; the others get a delta of 0.
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float invTimeDelta, random_xy, cv, color;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // One over the time left until the next keyframe starts; each delta therefore reaches
            // its target right at the boundary. With LifeTime 2, next start 0.5 and age 0.2, this
            // is 1 / 0.8 = 1.25.
            invTimeDelta = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                random_xy = 1 - random.NextFloat() * 2;
                // Target colors are scaled by the mask sampled in InitParticle, so masked
                // particles keep their tint throughout their life.
                color = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (color + nextKeyFrame.ColorVariance.R * random_xy - particle->ColorR) * invTimeDelta;
            }
            else
                particle->DeltaColorR = 0;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                random_xy = 1 - random.NextFloat() * 2;
                color = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (color + nextKeyFrame.ColorVariance.G * random_xy - particle->ColorG) * invTimeDelta;
            }
            else
                particle->DeltaColorG = 0;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                random_xy = 1 - random.NextFloat() * 2;
                color = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (color + nextKeyFrame.ColorVariance.B * random_xy - particle->ColorB) * invTimeDelta;
            }
            else
                particle->DeltaColorB = 0;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                random_xy = 1 - random.NextFloat() * 2;
                color = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (color + nextKeyFrame.ColorVariance.A * random_xy - particle->ColorA) * invTimeDelta;
            }
            else
                particle->DeltaColorA = 0;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                random_xy = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * random_xy - particle->SizeX) * invTimeDelta;
            }
            else
                particle->DeltaSizeX = 0;

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                random_xy = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * random_xy - particle->Rotate) * invTimeDelta;
            }
            else
                particle->DeltaRotate = 0;

            // One value is drawn whatever the flag, and both branches below use it.
            random_xy = 1 - random.NextFloat() * 2;

            // With the Frame flag set, the frame speed is chosen to reach the next keyframe's
            // frame at the boundary; otherwise it is the emitter's speed plus variance.
            if ((updateFlags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * random_xy - particle->Frame) * invTimeDelta;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_xy;

            return true;
        }
    }
}
