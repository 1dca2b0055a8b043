/*
 * Advances one layer of sprite particles per frame: live particles age and move through their
 * keyframes, expired ones are removed and passed to a death layer as new emitter contexts, and new
 * particles are spawned from this layer's emitter contexts. Update drives the work. It calls
 * ProcessLifeTime to age a particle against the start time of its target keyframe, NextKeyFrame to
 * pick the next target and compute per-second deltas, and StepParticle to integrate color, size,
 * frame and physics. InitParticle fills a fresh particle from the emitter settings with random
 * variance, and every call site in Update runs NextKeyFrame right after it so the deltas and
 * KeyFrameIndex are set. The live particle at index i is read back into the birth layer's emitter
 * context at index i every frame, so effects attached to a particle can follow it.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Emotion2D sprite animation updater with specific configuration.
    /// </summary>
    public class LayerUpdater1054066175 : LayerUpdater
    {
        /// <inheritdoc />
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// Initializes a newly emitted particle.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            // Taken as a ref local, so every read below uses the layer's own Emitter struct
            // without copying it.
            ref Emitter emitter = ref layer.Emitter;

            // Particle lifetime setup.
            float v = 1.0f - random.NextFloat() * 2.0f;
            // The expression 1 - r * 2 maps r from 0..1 to 1..-1, so the variance is applied
            // symmetrically around the base value; e.g. LifeTime 2, LifeTimeVariance 0.5 and r
            // 0.25 give v 0.5 and a lifetime of 2.25.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;

            // Setup default keyframe in the particle.
            particle->KeyFrameIndex = 0;

            // Setup particle timer start.
            particle->ElapsedTime = 0.0f;

            // Setup previous particle position.
            Vector2D previousPosition = (emitterContext.PrevPosition - emitterContext.Position) * delta + emitterContext.Position;
            // Interpolates between the parent's current position (delta 0) and its previous one
            // (delta 1), so a particle born earlier in the frame starts nearer where the parent
            // was; e.g. Prev (0,0), Position (10,0) and delta 0.25 give (7.5,0).
            particle->EmitPosition = previousPosition;

            // Particle position setup.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);

            // Setup emitter position variance.
            Vector2D randomRanged;
            // The raw random values are kept in randomRanged because they are reused below as the
            // color mask sample coordinates, which ties each particle's mask color to its position
            // offset.
            randomRanged.X = random.NextFloat();
            // Maps r to -1..1 and scales it by the variance, then shifts the point by the emitter
            // position relative to origin.
            position.X += (randomRanged.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            randomRanged.Y = random.NextFloat();
            position.Y += (randomRanged.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Transform local particle position to the global position using emitter transformation.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // Setup particle render position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Setup angle.
            v = 1.0f - random.NextFloat() * 2.0f;
            // Angle and AngleVariance are in degrees; cos and sin give a unit direction before the
            // transform.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out float cos, out float sin);

            // Transform local angle to the global angle using emitter transformation.
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            // Setup particle speed.
            v = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * v;

            // Setup final particle direction.
            particle->Direction.X *= speed;
            // Direction now holds a velocity: the transformed unit vector times speed.
            particle->Direction.Y *= speed;

            // Particle radial acceleration setup.
            v = 1.0f - random.NextFloat() * 2.0f;
            // StepParticle applies this along the particle's outward unit vector from its spawn
            // point.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v;

            // Particle tangential acceleration setup.
            v = 1.0f - random.NextFloat() * 2.0f;
            // StepParticle applies this along the perpendicular of that outward vector.
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v;

            // Inherit speed from emitter.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            // Added after the speed scaling, so the parent's velocity is passed on in proportion
            // to SpeedInheritance only and is not multiplied by speed.
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Perform nearest neighbour color mask sampling.
            Int32 maskX = (Int32)(randomRanged.X * (emitter.ColorMaskImageSize.Width - 1));
            Int32 maskY = (Int32)(randomRanged.Y * (emitter.ColorMaskImageSize.Height - 1));
            UInt32* pMask = (UInt32*)emitter.ColorMaskImage;
            // The image is read as 32-bit pixels in rows of Width entries, so the pixel index is
            // maskX + maskY * Width.
            pMask += maskX + maskY * emitter.ColorMaskImageSize.Width;
            Color mask;
            mask.Argb = *pMask;
            ColorF colorMask;
            // Each byte channel becomes a float through MathHelper.InvByteMax before it is used as
            // a color multiplier.
            colorMask.R = mask.R * MathHelper.InvByteMax;
            colorMask.G = mask.G * MathHelper.InvByteMax;
            colorMask.B = mask.B * MathHelper.InvByteMax;
            colorMask.A = mask.A * MathHelper.InvByteMax;

            // Particle R color setup.
            v = 1.0f - random.NextFloat() * 2.0f;
            // Keyframe 0 color times the mask, blended toward the parent color by
            // ColorInheritance, plus variance; e.g. key R 1, mask 0.5, inheritance 0.25 and parent
            // R 0.8 give 0.5 * 0.75 + 0.2 = 0.575 before variance.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask is stored on the particle so NextKeyFrame can scale later target colors by
            // the same factor.
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * v;

            // Particle G color setup.
            v = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * v;

            // Particle B color setup.
            v = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * v;

            // Particle A color setup.
            v = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v;

            // Particle size setup.
            v = 1.0f - random.NextFloat() * 2.0f;
            // Only the X size exists here; it uses the same inherit-then-vary scheme as the color
            // channels, weighted by SizeInheritance.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v;
            // RenderSizeX is what Update copies into emitter contexts, so it must be set even
            // before the first step.
            particle->RenderSizeX = particle->SizeX;

            // Particle frame setup.
            v = 1.0f - random.NextFloat() * 2.0f;
            // Frame starts at keyframe 0's frame plus symmetric variance.
            particle->Frame = layer.KeyFrames[0].Frame
                + layer.KeyFrames[0].FrameVariance * v;

            // Particle frame speed setup.
            v = 1.0f - random.NextFloat() * 2.0f;
            // Every call site in Update follows InitParticle with NextKeyFrame, which overwrites
            // FrameSpeed either with an interpolation rate or with a fresh random value.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
        }

        /// <inheritdoc />
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Convert time from miliseconds to seconds.
            float deltaTimeInSeconds = frameTime * 1e-3f;

            // Calculate inverted time.
            float invDeltaTimeInSeconds = 1.0f / deltaTimeInSeconds;

            // Increment elapsed time.
            layer.ElapsedTime += deltaTimeInSeconds;

            // Pins the particle byte buffer so the garbage collector cannot move it while the raw
            // pointers below are in use; all pointer access stays inside this block.
            fixed (Byte* pData = layer.ParticlesData)
            {
                Particle13877320* pParticles = (Particle13877320*)pData;

                // Setup layers.
                Layer birtLayer = layer.BirthLayer, deathLayer = layer.DeathLayer;

                // Initialize scaled physics environment context.
                PhysicsEnvironmentContext* pPhysicsContext = stackalloc PhysicsEnvironmentContext[1];
                // A single stack-allocated context holds gravity and wind scaled by scale, and
                // every StepParticle call this frame shares it.
                pPhysicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, pPhysicsContext);

                // Update particles.
                for (Int32 i = 0; i < layer.ParticlesCount; i++)
                {
                    // Check expiration.
                    if (ProcessLifeTime(pParticles + i, layer.KeyFrames, deltaTimeInSeconds))
                    {
                        // The particle has not reached its target keyframe's start time, so it is
                        // integrated over the whole frame.
                        StepParticle(in layer.PhysicsEnvironment, pPhysicsContext, pParticles + i, deltaTimeInSeconds);
                    }
                    else
                    {
                        // Attempt to transit to an another state.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pParticles + i))
                        {
                            // Remove dead particle from births.
                            birtLayer.RemoveEmitter(i);

                            // Add this particle to deceased.
                            ref EmitterContext emitterContextDead = ref deathLayer.AddEmitter();
                            // The death emitter starts from the particle's final state;
                            // PrevPosition equals Position, so particles it spawns get no motion
                            // interpolation on the first frame.
                            emitterContextDead.Position = pParticles[i].RenderPosition;
                            emitterContextDead.PrevPosition = emitterContextDead.Position;
                            emitterContextDead.Direction = pParticles[i].Direction;
                            emitterContextDead.Color.R = pParticles[i].ColorR;
                            emitterContextDead.Color.G = pParticles[i].ColorG;
                            emitterContextDead.Color.B = pParticles[i].ColorB;
                            emitterContextDead.Color.A = pParticles[i].ColorA;
                            emitterContextDead.Size.X = pParticles[i].RenderSizeX;
                            // Seeds a burst count, which an initialization loop such as the one
                            // later in Update consumes.
                            emitterContextDead.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContextDead.EmitCount = 0.0f;
                            // The lifetime is copied so the death layer's start and end emit
                            // percentages are measured against this particle's lifetime.
                            emitterContextDead.LifeTime = pParticles[i].LifeTime;
                            // Death emitters roll once against EmitProbability. Losers get
                            // float.MinValue so they emit nothing by rate; their burst still fires.
                            emitterContextDead.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                            // Remove this particle.
                            layer.ParticlesCount--;
                            // Swap-remove: the last particle moves into slot i, so particle order
                            // is not kept.
                            pParticles[i] = pParticles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The retry below calls ProcessLifeTime on this slot again, which adds
                            // the frame time once more; subtracting it here keeps the frame from
                            // being counted twice.
                            pParticles[i].ElapsedTime -= deltaTimeInSeconds;
                        }

                        // Reprocesses slot i. After a removal it holds the particle moved from the
                        // end; after a keyframe advance it is the same particle checked against
                        // its new target. This repeats until the particle stays alive or is
                        // removed.
                        i--;
                        continue;
                    }

                    // Update sprite particle emitter position.
                    ref EmitterContext emitterContextParticle = ref birtLayer.EmitterContexts[i];

                    // The old position is kept as PrevPosition so child emitters can interpolate
                    // spawn points across the frame.
                    emitterContextParticle.PrevPosition = emitterContextParticle.Position;
                    emitterContextParticle.Position = pParticles[i].RenderPosition;
                    emitterContextParticle.Direction = pParticles[i].Direction;
                    emitterContextParticle.Color.R = pParticles[i].ColorR;
                    emitterContextParticle.Color.G = pParticles[i].ColorG;
                    emitterContextParticle.Color.B = pParticles[i].ColorB;
                    emitterContextParticle.Color.A = pParticles[i].ColorA;
                    emitterContextParticle.Size.X = pParticles[i].RenderSizeX;
                }

                // Get emitter parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                UInt32 particlesLimit = (UInt32)layer.EmitterEnvironment.ParticleLimit;

                // The limit is clamped to the buffer capacity, so writes through pParticles stay
                // inside the record buffer.
                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = layer.Capacity;
                }

                // Initialize particles.
                for (Int32 i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Consumes the pending burst of each emitter context; if the limit stops it,
                    // the remaining count is left for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
                    {
                        // Init particle with last emitter context.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &pParticles[layer.ParticlesCount], 0.0f);

                        // Move to the next key frame.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);

                        // Set up sprite particle emitter position.
                        ref EmitterContext emitterContextParticle = ref birtLayer.AddEmitter();
                        // InitParticle got delta 0, so the particle spawns at the parent's current
                        // position, and its new birth context starts with no motion.
                        emitterContextParticle.Position = pParticles[layer.ParticlesCount].RenderPosition;
                        emitterContextParticle.PrevPosition = emitterContextParticle.Position;
                        emitterContextParticle.Direction = pParticles[layer.ParticlesCount].Direction;
                        emitterContextParticle.Color.R = pParticles[layer.ParticlesCount].ColorR;
                        emitterContextParticle.Color.G = pParticles[layer.ParticlesCount].ColorG;
                        emitterContextParticle.Color.B = pParticles[layer.ParticlesCount].ColorB;
                        emitterContextParticle.Color.A = pParticles[layer.ParticlesCount].ColorA;
                        emitterContextParticle.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;
                        // Each new birth context gets its own burst count and a single roll
                        // against EmitProbability, the same scheme used for death contexts.
                        emitterContextParticle.EmitParticleCount = birtLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContextParticle.EmitCount = 0.0f;
                        emitterContextParticle.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                        emitterContextParticle.ElapsedTime = random.NextFloat() <= birtLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;
                        // Each spawned particle consumes one unit of the burst.
                        emitterContext.EmitParticleCount--;
                    }
                }

                // Emit particles.
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate works as seconds per particle: time accumulates in EmitCount, and
                // each spawn subtracts one rate; e.g. rate 0.1, leftover 0.03 and frame 0.25 give
                // 0.28, which spawns two particles and leaves 0.08.
                float emitterEmissionRate = emitterEnvironment.EmissionRate;

                // A rate of zero or less skips timed emission entirely.
                if (emitterEmissionRate > 0)
                {
                    for (Int32 i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        // ElapsedTime may be float.MinValue for emitters that lost the
                        // emit-probability roll. Adding a frame time never makes it non-negative,
                        // so the check below skips such emitters.
                        float v = emitterContext.ElapsedTime += deltaTimeInSeconds;
                        if (v < 0) continue;

                        // A Duration of -1 means no end; otherwise the context emits only while
                        // its elapsed time is at most Duration.
                        if (emitterEnvironment.Duration == -1.0f || v <= emitterEnvironment.Duration)
                        {
                            // The window is checked only when it differs from the full 0..1 span;
                            // e.g. LifeTime 2, start 0.25 and end 0.5 allow emission from 0.5 s to
                            // 1 s.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                            {
                                float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // Prepare emitter for emission.
                            float deltaMaximum = emitterContext.EmitCount + deltaTimeInSeconds;

                            // Emit particles.
                            while (deltaMaximum >= emitterEmissionRate && layer.ParticlesCount < particlesLimit)
                            {
                                // What remains is how long before the end of the frame this
                                // particle was born; dividing by the frame time gives the
                                // interpolation fraction passed to InitParticle, e.g. 0.05 of a
                                // 0.1 frame places it halfway.
                                deltaMaximum -= emitterEmissionRate;

                                // Init particle with last emitter context.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &pParticles[layer.ParticlesCount], deltaMaximum * invDeltaTimeInSeconds);

                                // Move to the next key frame.
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]);

                                // Check expiration.
                                bool kept = ProcessLifeTime(pParticles + layer.ParticlesCount, layer.KeyFrames, deltaMaximum);
                                // The new particle is aged by its sub-frame time. If that carries
                                // it past its target, keyframes are advanced with no extra time.
                                // If none remain, ParticlesCount is not incremented, so the next
                                // spawn reuses the slot.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(pParticles + layer.ParticlesCount, layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Setup last emitter context position.
                                    ref EmitterContext emitterContextParticle = ref birtLayer.AddEmitter();
                                    // PrevPosition is taken before the step, so the birth context
                                    // spans the particle's movement during its partial first
                                    // frame.
                                    emitterContextParticle.PrevPosition = pParticles[layer.ParticlesCount].RenderPosition;

                                    // Update newly added particle for this frame.
                                    StepParticle(in layer.PhysicsEnvironment, pPhysicsContext, pParticles + layer.ParticlesCount, deltaMaximum);

                                    // Set up sprite particle emitter position.
                                    emitterContextParticle.Position = pParticles[layer.ParticlesCount].RenderPosition;
                                    emitterContextParticle.Direction = pParticles[layer.ParticlesCount].Direction;
                                    emitterContextParticle.Color.R = pParticles[layer.ParticlesCount].ColorR;
                                    emitterContextParticle.Color.G = pParticles[layer.ParticlesCount].ColorG;
                                    emitterContextParticle.Color.B = pParticles[layer.ParticlesCount].ColorB;
                                    emitterContextParticle.Color.A = pParticles[layer.ParticlesCount].ColorA;
                                    emitterContextParticle.Size.X = pParticles[layer.ParticlesCount].RenderSizeX;
                                    emitterContextParticle.EmitParticleCount = birtLayer.EmitterEnvironment.InitialParticleCount;
                                    // Stores a negative offset: adding a frame of the same length
                                    // next frame gives exactly the age the particle reached this
                                    // frame.
                                    emitterContextParticle.EmitCount = deltaMaximum - deltaTimeInSeconds;
                                    emitterContextParticle.LifeTime = pParticles[layer.ParticlesCount].LifeTime;
                                    emitterContextParticle.ElapsedTime = random.NextFloat() <= birtLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // Only reached when the particle limit stopped emission; whole periods
                            // are dropped so the backlog does not burst out in a later frame, e.g.
                            // rate 0.1 and 0.35 leave 0.05.
                            if (deltaMaximum >= emitterEmissionRate)
                            {
                                deltaMaximum %= emitterEmissionRate;
                            }

                            // Compensate unemitted time for next frame.
                            emitterContext.EmitCount = deltaMaximum;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates if this key frame is expired.
        /// </summary>
        protected unsafe Boolean ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Set new particle elapsed time.
            particle->ElapsedTime += timeInSeconds;

            // Check if particle already reached end.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Updates particle physics context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Handle physics environments.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            // Wind is scaled by the same scale vector as gravity, and StepParticle reads both from
            // this context.
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Updates a single particle. 
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            // Update the particle color.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Color, size and frame advance linearly with the per-second deltas set by
            // NextKeyFrame.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Update the particle size.
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // The render size is kept equal to the integrated size, and Update passes it on to
            // emitter contexts.
            particle->RenderSizeX = particle->SizeX;

            // Update frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // The force collects accelerations for this step and starts from zero on every call.
            Vector2D force = Vector2D.Zero;

            // Handle normal physics environment.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                // Radial and tangential terms need a direction from the spawn point, so a particle
                // still at the exact spawn point gets neither.
                Vector2D.Normalize(particle->Position, out Vector2D radial);

                // Perpendicular vector to radial direction.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                // Apply radial acceleration.
                radial.X *= particle->RadialAccel;
                // Positive RadialAccel pushes outward from the spawn point and negative pulls
                // inward.
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                // Radial and tangential parts are summed before gravity and the other forces are
                // added.
                force.X = radial.X + tangential.X;
                force.Y = radial.Y + tangential.Y;
            }

            // Apply gravity.
            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;

            // Apply magnetic field.
            Vector2D applyForce;
            // The pull grows with the distance between MagneticPoint and the unblended world
            // position; e.g. a 10-unit gap and force 0.5 add 5 toward the point.
            applyForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            applyForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(force, applyForce, out force);

            // Apply air resistance.
            applyForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            // Air resistance opposes the current velocity in proportion to its size.
            applyForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(force, applyForce, out force);

            // Update particle velocity.
            particle->Direction.X += force.X * timeInSeconds;
            // Velocity is updated first, and the position below uses the new velocity.
            particle->Direction.Y += force.Y * timeInSeconds;

            // Apply explosive particle initial speed.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            // Position moves by the updated velocity over this step's time.
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Apply wind.
            particle->Position.X += context->Wind.X * timeInSeconds;
            // Wind moves the position directly instead of the velocity, so air resistance does not
            // damp it.
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Update particle global position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            // The world position is rebuilt from the spawn point and the local offset.
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Handle blending physics parameters.
            float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // The blend factor grows with the lifetime fraction; e.g. elapsed 1, lifetime 4 and
            // multiplier 2 give 0.5. Only RenderPosition is mixed toward BlendPosition, so the
            // blend does not build up in Position.
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);
        }

        /// <summary>
        /// Determines this particle needs to transit an another state.
        /// </summary>
        protected unsafe Boolean NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // At the last keyframe: without Loopback, or with no lifetime, the particle dies. With
            // Loopback, the index and time restart, and then keyframe 1 is targeted again.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // The particle ends here unless Loopback is set, there are at least two keyframes
                // and the lifetime is positive.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    // Returning false makes Update remove the particle and hand its state to the
                    // death layer.
                    return false;
                }

                // Restart.
                particle->KeyFrameIndex = 0;
                // Resetting the elapsed time restarts the lifetime timeline, so the targets' start
                // percentages apply again.
                particle->ElapsedTime = 0.0f;
            }

            // Get now keyframe settings.
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // The flags of the keyframe being left decide which properties animate toward the next
            // target; properties without a flag are held constant.
            ParticlesFlags scriptFlags = keyframe.UpdateFlags;

            // Set new keyframe index.
            particle->KeyFrameIndex++;

            float v;
            float invDuration;
            // After the increment, the target is the keyframe whose start time ends this segment.
            ref KeyFrame2 targetKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // Calculate inversed interpolation factor.
            invDuration = 1.0f / (targetKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Perform linear interpolation of R color chanell of the particle.
            if ((scriptFlags & ParticlesFlags.ColorR) != 0)
            {
                // Each animated channel draws its own variance value, so the random sequence
                // consumed depends on which flags are set.
                v = 1.0f - random.NextFloat() * 2.0f;
                // The target color is scaled by the particle's stored mask, so the mask tint
                // carries through every keyframe.
                float targetColor = targetKeyFrame.Color.R * particle->ColorMaskR;
                // The rate is the gap divided by the remaining time; e.g. current 0.2, target 0.6
                // and 2 s left give 0.2 per second.
                particle->DeltaColorR = ((targetColor + targetKeyFrame.ColorVariance.R * v) - particle->ColorR) * invDuration;
            }
            else
            {
                // A zero delta holds the channel at its current value until the next keyframe.
                particle->DeltaColorR = 0.0f;
            }

            // Perform linear interpolation of G color chanell of the particle.
            if ((scriptFlags & ParticlesFlags.ColorG) != 0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                float targetColor = targetKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((targetColor + targetKeyFrame.ColorVariance.G * v) - particle->ColorG) * invDuration;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            // Perform linear interpolation of B color chanell of the particle.
            if ((scriptFlags & ParticlesFlags.ColorB) != 0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                float targetColor = targetKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((targetColor + targetKeyFrame.ColorVariance.B * v) - particle->ColorB) * invDuration;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            // Perform linear interpolation of A color chanell of the particle.
            if ((scriptFlags & ParticlesFlags.ColorA) != 0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                float targetColor = targetKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((targetColor + targetKeyFrame.ColorVariance.A * v) - particle->ColorA) * invDuration;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            // Perform linear interpolation of X size of the particle.
            if ((scriptFlags & ParticlesFlags.SizeX) != 0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                // The size rate is computed like the color rates, but with no mask factor.
                particle->DeltaSizeX = ((targetKeyFrame.Size.X + targetKeyFrame.SizeVariance.X * v) - particle->SizeX) * invDuration;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // Perform liner interpolation of animation frame speed.
            v = 1.0f - random.NextFloat() * 2.0f;

            // The variance value is drawn before the branch, so one random number is used whether
            // or not Frame is flagged.
            if ((scriptFlags & ParticlesFlags.Frame) != 0)
            {
                // The frame speed is set so Frame reaches the target frame exactly when the target
                // keyframe starts.
                particle->FrameSpeed = ((targetKeyFrame.Frame + targetKeyFrame.FrameVariance * v) - particle->Frame) * invDuration;
            }
            else
            {
                // Without the flag, the speed is re-rolled from the emitter's base speed and
                // variance instead of being interpolated.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
            }

            // True tells Update the particle stays alive with a new target keyframe.
            return true;
        }
    }
}
