/*
 * Advances one particle layer per frame: it ages and moves the live particles, removes particles
 * that have run past their last key frame, spawns new ones from the layer's emitter contexts, and
 * copies each particle's state into its birth layer's emitter contexts so that layer can emit from
 * it. Particles are raw Particle15974472 records packed into layer.ParticlesData. Update drives
 * everything: ProcessLifeTime and StepParticle age existing particles, NextKeyFrame recomputes
 * per-second deltas at each key frame boundary, and InitParticle seeds a new particle. Particle i
 * and birthLayer.EmitterContexts[i] share an index, so removals and additions are made on both
 * sides together.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;



namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1056163309 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride used when Update reinterprets
        /// layer.ParticlesData as a particle array.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle15974472);
            }
        }

        

        
        /// <summary>
        /// Seeds a new particle from the emitter settings, the emitter context that spawned it, and
        /// key frame 0. Each varied value uses base + variance * (1 - 2r) for a fresh random draw
        /// r; for example, r = 0.25 gives a factor of 0.5. Delta values are left for NextKeyFrame,
        /// which the callers run right after this.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D rnd = new Vector2D();
            Vector2D position;
            float minusOneToOne;

            ref Emitter emitter = ref layer.Emitter;

            // Example: LifeTime 2, LifeTimeVariance 0.5, draw 0.25 gives a factor of 0.5 and a
            // lifetime of 2.25.
            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * minusOneToOne);

            // The particle starts on key frame 0 with zero age; NextKeyFrame then advances the
            // index to 1 and sets the deltas toward it.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            bool emitterPositionEnabled = (emitter.EmitterFunction.UpdateFlags & EmitterFlags.EmitterPosition) != 0;

            // inherit emitter move distance
            if (emitterPositionEnabled && emitter.MoveInheritance > 0.0f)
            {
                // MoveInheritance only gates this step and does not scale it. The emit point moves
                // back along the context's last motion by delta, a fraction of the frame:
                // PrevPosition (0,0), Position (10,0) and delta 0.5 give EmitPosition (5,0). A
                // burst passes delta 0, which leaves EmitPosition equal to Position.
                Vector2D diff = new Vector2D();
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out diff);
                Vector2D.Multiply(in diff, delta, out diff);
                Vector2D.Add(in emitterContext.Position, in diff, out particle->EmitPosition);
            }
            else
                particle->EmitPosition = emitterContext.Position;

            // The emitter shape function writes a local spawn offset into position, which the next
            // lines jitter and shift relative to origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            
            // rnd is kept because the same two draws later pick the color mask pixel, so a
            // particle's mask color follows where it was jittered.
            rnd.X = random.NextFloat();
            position.X += (rnd.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            rnd.Y = random.NextFloat();
            position.Y += (rnd.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform (A, B; C, D) is applied to the offset. The
            // translation comes from EmitPosition, which is added to form RenderPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The launch direction is the untransformed offset shifted by DirectionOrigin, so
            // particles fly away from that point.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            // A zero vector is not normalized; the direction stays zero and speed then has no
            // effect.
            if (position.X != 0.0f || position.Y != 0.0f)
                Vector2D.Normalize(in position, out position);
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            float speed = emitter.Speed + emitter.SpeedVariance * minusOneToOne;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * minusOneToOne;
            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * minusOneToOne;
            
            // Inherited context velocity is added after the speed scaling, so SpeedInheritance is
            // not multiplied by speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps the jitter draws onto mask pixel coordinates by truncation; with Width 64 and
            // rnd.X 0.5, the column is 31.
            int colorMaskX = (int)(rnd.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskY = (int)(rnd.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask is read as row-major 32-bit ARGB pixels with a stride of Width pixels.
            uint* colorMaskData = (uint*)(IntPtr)emitter.ColorMaskImage;
            colorMaskData += colorMaskX + colorMaskY * emitter.ColorMaskImageSize.Width;

            Color colorMask;
            colorMask.Argb = *colorMaskData;
            ColorF colorMaskNormalized;
            // Channels are scaled to 0..1 so they can multiply the key frame colors.
            colorMaskNormalized.R = colorMask.R * (1.0f / 255.0f);
            colorMaskNormalized.G = colorMask.G * (1.0f / 255.0f);
            colorMaskNormalized.B = colorMask.B * (1.0f / 255.0f);
            colorMaskNormalized.A = colorMask.A * (1.0f / 255.0f);

            minusOneToOne = 1.0f - (random.NextFloat() * 2);


            // Each channel is the key frame 0 color times the mask, blended toward the context
            // color by ColorInheritance, then varied. Example: R 1.0, mask 0.5, context 0.2,
            // inheritance 0.5 gives 0.25 + 0.1 = 0.35. The mask value is kept so NextKeyFrame can
            // apply it to later targets.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMaskNormalized.R;
            particle->ColorR *= colorMaskNormalized.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * minusOneToOne;
            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskNormalized.G;
            particle->ColorG *= colorMaskNormalized.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * minusOneToOne;
            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskNormalized.B;
            particle->ColorB *= colorMaskNormalized.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * minusOneToOne;
            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskNormalized.A;
            particle->ColorA *= colorMaskNormalized.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * minusOneToOne;

            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            // Size follows the same blend and variance as color but without a mask, and RenderSize
            // starts equal to it.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * minusOneToOne;
            particle->RenderSizeX = particle->SizeX;
            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * minusOneToOne;
            particle->RenderSizeY = particle->SizeY;

            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            // Frame comes from key frame 0, but FrameSpeed comes from the emitter; NextKeyFrame
            // overwrites FrameSpeed when the particle advances.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * minusOneToOne;
            minusOneToOne = 1.0f - (random.NextFloat() * 2);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * minusOneToOne;
        }


        /// <summary>
        /// Runs three passes over pinned particle memory: age and move existing particles, emit the
        /// burst counts still pending in the contexts, then emit at the timed rate. frameTime is in
        /// milliseconds; 16 ms becomes 0.016 s, and framesPerSeconds becomes 62.5.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 1E-3f;
            float framesPerSeconds = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // The byte buffer is pinned so it can be read through a typed particle pointer for the
            // whole update.
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)ptr;
                Layer birthLayer = layer.BirthLayer;

                // One physics context per update holds gravity and wind scaled by this call's
                // scale, shared by every StepParticle call below.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];

                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                // Pass one: age each particle, step it within its current key frame span, or
                // handle the span boundary.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // The particle has reached its target key frame. If there is no next
                        // frame, it is removed by copying the last particle into slot i, and the
                        // birth layer context is removed at the same index. Otherwise the frame
                        // time is subtracted back out, because the repeat visit via i-- adds it
                        // again under the new deltas.
                        bool next = NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]);

                        if (!next)
                        {
                            birthLayer.RemoveEmitter(i);

                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Revisits slot i, which holds either the swapped-in particle or the same
                        // particle on its new key frame. A particle crossing several boundaries in
                        // one frame loops here until one holds it.
                        i--;
                        continue;
                    }

                    // Mirrors the moved particle into its child context. The old Position is moved
                    // to PrevPosition so InitParticle on the birth layer can trace the motion
                    // between frames.
                    ref EmitterContext newEmitterContext = ref birthLayer.EmitterContexts[i];

                    newEmitterContext.PrevPosition = newEmitterContext.Position;
                    newEmitterContext.Position = particles[i].RenderPosition;
                    newEmitterContext.Direction = particles[i].Direction;
                    newEmitterContext.Color.R = particles[i].ColorR;
                    newEmitterContext.Color.G = particles[i].ColorG;
                    newEmitterContext.Color.B = particles[i].ColorB;
                    newEmitterContext.Color.A = particles[i].ColorA;
                    newEmitterContext.Size.X = particles[i].RenderSizeX;
                    newEmitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Prepare runs once before any Emit call this frame.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The configured limit is capped at the buffer capacity so new particles never
                // write past the array; a limit of 5000 with capacity 1000 becomes 1000.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Pass two: drain each context's pending burst count with a delta of 0, stopping
                // early once the limit is reached.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);

                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each new particle gets a child context holding the birth layer's initial
                        // burst count, an empty accumulator, and the particle's lifetime, which
                        // sets its emission window.
                        ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();

                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        newEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newEmitterContext.EmitCount = 0;
                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;

                        // Example: with EmitProbability 0.3, a draw of 0.5 sets float.MinValue.
                        // Adding frame times to it keeps it negative, so the check in the rate
                        // loop keeps skipping that context.
                        newEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                        // The count goes up only after the context is filled in, so
                        // layer.ParticlesCount indexes the new particle throughout the loop body.
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                // EmissionRate is used as the seconds between particles, since EmitCount collects
                // seconds. Rate 0.01 with a 0.016 s frame emits one particle and carries 0.006.
                float emissionRate = environment.EmissionRate;

                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means the context emits for as long as it lives.
                        if (environment.Duration == -1.0f || elapsedTime <= environment.Duration)
                        {
                            // The window is a fraction of the context's lifetime. LifeTime 2,
                            // start 0.25 and end 0.5 emit only for ElapsedTime in [0.5, 1].
                            // Outside the window the accumulator is not advanced.
                            if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                            {
                                float lowerBound = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float upperBound = environment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < lowerBound || emitterContext.ElapsedTime > upperBound)
                                {
                                    continue;
                                }
                            }

                            float emitCount = emitterContext.EmitCount + timeInSeconds;

                            // After each subtraction, emitCount is how far back in this frame the
                            // particle was born. Dividing by the frame time gives InitParticle a
                            // fraction: 0.006 / 0.016 = 0.375 of the way back along the context's
                            // motion.
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                            {
                                emitCount -= emissionRate;
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * framesPerSeconds);

                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle catches up by its birth offset. If that already
                                // carries it past its first boundary, the count is not raised, and
                                // the slot is reused on the next iteration.
                                if (ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount))
                                {
                                    ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();

                                    // PrevPosition is taken before the catch-up step, so the child
                                    // context sees the distance the particle moved during
                                    // catch-up.
                                    newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], emitCount);

                                    newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                    newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                    newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                    newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                    newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                    newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                    newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    newEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // The child's accumulator starts at the catch-up time minus a
                                    // full frame, for example 0.006 - 0.016 = -0.01.
                                    newEmitterContext.EmitCount = emitCount - timeInSeconds;
                                    newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;

                                    newEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // When the limit stopped the loop, whole unspent intervals are
                            // dropped; rate 0.01 and a leftover of 0.035 become 0.005.
                            if (emitCount >= emissionRate)
                                emitCount %= emissionRate;

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        

        
        /// <summary>
        /// Adds the elapsed time and reports whether the particle is still short of its target key
        /// frame. KeyFrameIndex already points at the target, because NextKeyFrame increments it.
        /// Example: LifeTime 2 and target StartTimePercent 0.5 give a boundary at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        
        /// <summary>
        /// Gravity and wind are scaled per axis by the layer scale once per update, not once per
        /// particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        
        /// <summary>
        /// Moves color, size and frame along their per-second deltas, then integrates motion by
        /// updating velocity first and moving position with the new velocity. Position stays
        /// relative to EmitPosition; RenderPosition is the absolute result.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D bias = Vector2D.Zero;

            // Radial and tangential forces need a direction away from the emit point, so they are
            // skipped while the particle sits exactly on it.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radial = new Vector2D();
                Vector2D tangential = new Vector2D();

                Vector2D.Normalize(particle->Position, out radial);
                // (x, y) becomes (y, -x), a quarter turn of the radial unit vector, so
                // TangentialAccel swirls the particle around its emit point.
                tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                bias.X = radial.X + tangential.X;
                bias.Y = radial.Y + tangential.Y;
            }

            bias.X += context->Gravity.X;
            bias.Y += context->Gravity.Y;

            Vector2D magnetic;

            // The pull grows linearly with the distance from the particle's absolute position to
            // MagneticPoint.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(bias, magnetic, out bias);

            Vector2D drag;
            
            // Drag opposes velocity in proportion to AirResistance.
            drag.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            drag.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(bias, drag, out bias);

            particle->Direction.X += bias.X * timeInSeconds;
            particle->Direction.Y += bias.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves position directly instead of adding to velocity, so drag does not damp
            // it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend grows with age: elapsed 1 s of a 2 s lifetime with a multiplier of 1 gives
            // 0.5. Only RenderPosition is blended, so Position keeps driving the physics.
            float blendPositionAlpha = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendPositionAlpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next key frame and sets per-second deltas so each flagged
        /// value reaches the new frame's target, plus variance, by that frame's start time. The
        /// flags come from the frame being left. Returns false at the last frame unless looping is
        /// possible.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two key frames, and a positive lifetime;
                // otherwise the caller removes the particle.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                // Looping restarts age and index at 0, and the code below then advances it to
                // frame 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = keyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float rcpTimeRange, minusOneToOne;

            ref KeyFrame2 newKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // The reciprocal of the time left until the new frame starts. LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.2 give 1 / 0.8 = 1.25, so taking ColorR from
            // 0.2 to 1.0 needs a delta of 1.0 per second.
            rcpTimeRange = 1.0f / (newKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                minusOneToOne = 1.0f - (random.NextFloat() * 2);

                // The target color is scaled by the mask stored at spawn, so the mask tints every
                // key frame.
                float normKFR = newKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (normKFR + newKeyFrame.ColorVariance.R * minusOneToOne - particle->ColorR) * rcpTimeRange;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                minusOneToOne = 1.0f - (random.NextFloat() * 2);

                float normKFG = newKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (normKFG + newKeyFrame.ColorVariance.G * minusOneToOne - particle->ColorG) * rcpTimeRange;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                minusOneToOne = 1.0f - (random.NextFloat() * 2);

                float normKFB = newKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (normKFB + newKeyFrame.ColorVariance.B * minusOneToOne - particle->ColorB) * rcpTimeRange;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                minusOneToOne = 1.0f - (random.NextFloat() * 2);

                float normKFA = newKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (normKFA + newKeyFrame.ColorVariance.A * minusOneToOne - particle->ColorA) * rcpTimeRange;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }



            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                minusOneToOne = 1.0f - (random.NextFloat() * 2);

                particle->DeltaSizeX = (newKeyFrame.Size.X + newKeyFrame.SizeVariance.X * minusOneToOne - particle->SizeX) * rcpTimeRange;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                minusOneToOne = 1.0f - (random.NextFloat() * 2);

                particle->DeltaSizeY = (newKeyFrame.Size.Y + newKeyFrame.SizeVariance.Y * minusOneToOne - particle->SizeY) * rcpTimeRange;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }



            // One draw serves both branches: it varies either the target frame or the emitter's
            // frame speed.
            minusOneToOne = 1.0f - (random.NextFloat() * 2);

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (newKeyFrame.Frame + newKeyFrame.FrameVariance * minusOneToOne - particle->Frame) * rcpTimeRange;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * minusOneToOne;
            }

            return true;
        }
    }
}
