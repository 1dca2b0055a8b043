/*
 * Spawns, ages and moves the particles of one layer, stored in a raw byte buffer, and copies each
 * live particle's state into an emitter context of layer.BirthLayer so that the particle can
 * itself act as an emitter. Update runs once per frame: it steps live particles, moves on or
 * removes those that reach a keyframe, then emits initial bursts and then rate-based particles
 * from this layer's own emitter contexts. InitParticle sets a new particle's starting state, and
 * NextKeyFrame then computes per-second ramps toward the next keyframe. ProcessLifeTime ages a
 * particle and reports whether it is still short of that keyframe, while StepParticle applies the
 * ramps and the physics.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1054066157 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets layer.ParticlesData as an array of this struct, so this size is the
        /// byte stride of one slot.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);

        /// <summary>
        /// The delta parameter places the spawn point between the context's current position (0)
        /// and its previous position (1), so particles emitted earlier within a frame start further
        /// back along the emitter's path.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320 *particle, float delta)
        {
            Vector2D rnd, vel;
            ref Emitter emitter = ref layer.Emitter;

            // Maps a draw r to 1 - 2r, so r = 0 gives +1, r = 0.5 gives 0 and r = 1 gives -1;
            // every variance below uses this symmetric factor around its base value.
            float v = 1 - random.NextFloat() * 2;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;

            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;

            // Example: Position (10, 0), PrevPosition (0, 0) and delta 0.5 give diff (-5, 0) and
            // EmitPosition (5, 0).
            Vector2D diff = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out diff);
            Vector2D.Multiply(in diff, delta, out diff);

            Vector2D.Add(in emitterContext.Position, in diff, out (*particle).EmitPosition);

            // The emitter function writes a shape offset into vel; position jitter and the
            // emitter's offset from origin are then added to it.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out vel);

            // rnd.X and rnd.Y are kept because the same draws later choose the color-mask pixel,
            // which ties a particle's mask color to its position jitter.
            rnd.X = random.NextFloat();
            vel.X += (rnd.X * 2 - 1) * emitter.PositionVariance.X;

            vel.X += emitter.EmitterPosition.X - origin.X;

            rnd.Y = random.NextFloat();
            vel.Y += (rnd.Y * 2 - 1) * emitter.PositionVariance.Y;

            vel.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * vel.X + transform.B * vel.Y;
            (*particle).Position.Y = transform.C * vel.X + transform.D * vel.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Adding DirectionOrigin makes the direction run from the point -DirectionOrigin
            // through the spawn offset rather than from the emitter's centre.
            vel.X += emitter.DirectionOrigin.X;
            vel.Y += emitter.DirectionOrigin.Y;

            // A zero vector is not normalized, so a particle spawned exactly there gets no speed
            // along its direction and moves only by inherited speed and physics.
            if (vel.X != 0 || vel.Y != 0)
            {
                Vector2D.Normalize(in vel, out vel);
            }

            (*particle).Direction.X = transform.A * vel.X + transform.B * vel.Y;
            (*particle).Direction.Y = transform.C * vel.X + transform.D * vel.Y;

            // Direction is a unit vector at this point, so multiplying by speed makes it the
            // initial velocity.
            v = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * v;

            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            v = 1 - random.NextFloat() * 2;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v;

            v = 1 - random.NextFloat() * 2;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Truncation maps rnd values between 0 and 1 to pixel indices 0 to Width-1 and 0 to
            // Height-1; a 1-pixel-wide mask always gives column 0.
            int tx = (int)(rnd.X * (emitter.ColorMaskImageSize.Width - 1));
            int ty = (int)(rnd.Y * (emitter.ColorMaskImageSize.Height - 1));

            unsafe
            {
                // The mask is read as row-major 32-bit pixels with Width pixels per row, so it
                // must hold at least Width*Height pixels.
                uint *ptr = (uint *)(void *)(IntPtr)emitter.ColorMaskImage;
                ptr += tx + ty * emitter.ColorMaskImageSize.Width;

                Color mask;
                mask.Argb = *ptr;

                ColorF mcl;
                // Scales each 0-255 channel to the 0-1 range.
                mcl.R = mask.R * 0.003921569f;
                mcl.G = mask.G * 0.003921569f;
                mcl.B = mask.B * 0.003921569f;
                mcl.A = mask.A * 0.003921569f;

                // Each channel is keyframe 0's color times the mask, blended with the context
                // color by ColorInheritance, then offset by variance; for example, color 1, mask
                // 0.5, inheritance 0.25 and context 0.2 give 0.5*0.75 + 0.05 = 0.425 before
                // variance.
                v = 1 - random.NextFloat() * 2;
                (*particle).ColorR = layer.KeyFrames[0].Color.R;

                (*particle).ColorMaskR = mcl.R;
                (*particle).ColorR *= mcl.R;

                (*particle).ColorR = (*particle).ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;

                (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * v;

                v = 1 - random.NextFloat() * 2;
                (*particle).ColorG = layer.KeyFrames[0].Color.G;

                (*particle).ColorMaskG = mcl.G;
                (*particle).ColorG *= mcl.G;

                (*particle).ColorG = (*particle).ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;

                (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * v;

                v = 1 - random.NextFloat() * 2;
                (*particle).ColorB = layer.KeyFrames[0].Color.B;

                (*particle).ColorMaskB = mcl.B;
                (*particle).ColorB *= mcl.B;

                (*particle).ColorB = (*particle).ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;

                (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * v;

                v = 1 - random.NextFloat() * 2;
                (*particle).ColorA = layer.KeyFrames[0].Color.A;

                (*particle).ColorMaskA = mcl.A;

                (*particle).ColorA *= mcl.A;

                (*particle).ColorA = (*particle).ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;

                (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * v;
            }

            // Size follows the same inheritance blend as color but without a mask.
            v = 1 - random.NextFloat() * 2;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;

            (*particle).SizeX = (*particle).SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;

            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * v;
            (*particle).RenderSizeX = (*particle).SizeX;

            v = 1 - random.NextFloat() * 2;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v;

            // This FrameSpeed may be replaced by NextKeyFrame, which every caller runs right after
            // InitParticle.
            v = 1 - random.NextFloat() * 2;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds; everything below works in seconds.
            float timeInSeconds = frameTime * 0.001f;
            float invTimeInSeconds = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning lets the byte buffer be read as particle structs through a pointer for the
            // whole update.
            fixed (byte *particlesData = layer.ParticlesData)
            {
                Particle13877320 * particles = (Particle13877320 *)particlesData;
                Layer parentLayer = layer.BirthLayer;

                // Holds gravity and wind scaled for this frame, shared by every StepParticle call
                // below.
                PhysicsEnvironmentContext *pec = stackalloc PhysicsEnvironmentContext[1];
                pec->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, pec);

                // The count can shrink inside this loop, so the bound is re-read on each pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // A particle still short of its target keyframe is stepped; otherwise it moves
                    // on to the next keyframe or is removed.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, pec, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Removal swaps the last particle into slot i, and the paired parent
                            // context i is removed by the same index, keeping particle i matched
                            // with context i.
                            parentLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // This cancels the time that ProcessLifeTime will add again when slot
                            // i is re-checked, so the particle is not aged twice in one frame.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Slot i is re-checked, either holding the particle moved from the end,
                        // which has not been processed yet, or the same particle with its new
                        // keyframe.
                        i--;
                        continue;
                    }

                    // Particle i drives context i of BirthLayer, so contexts must be added in the
                    // same order as particles.
                    ref EmitterContext to = ref parentLayer.EmitterContexts[i];

                    // Keeping the old position lets InitParticle on the child layer place spawns
                    // between the last two positions.
                    to.PrevPosition = to.Position;
                    to.Position = particles[i].RenderPosition;
                    to.Direction = particles[i].Direction;

                    to.Color.R = particles[i].ColorR;
                    to.Color.G = particles[i].ColorG;
                    to.Color.B = particles[i].ColorB;
                    to.Color.A = particles[i].ColorA;

                    to.Size.X = particles[i].RenderSizeX;
                }

                // Prepare runs once before any InitParticle call in this frame uses the emitter
                // function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The limit from the environment is capped at the buffer capacity, so no write can
                // pass the end of the particle buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Initial bursts come first: each context releases its pending EmitParticleCount,
                // one particle per pass, and whatever does not fit under the limit stays pending
                // for later frames.
                for (int e = 0; e < layer.EmittersCount; e++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[e];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Burst particles use delta 0, so they start at the context's current
                        // position and are not aged this frame.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);

                        // The return value is ignored here, since a fresh particle starts at
                        // keyframe 0 and only a layer with a single keyframe could end here.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        ref EmitterContext newEmitterContext = ref parentLayer.AddEmitter();

                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        // Equal positions give the new context a zero path, so its first spawns
                        // sit exactly on the particle.
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;

                        // Each new child context starts with the birth layer's initial burst.
                        newEmitterContext.EmitParticleCount = parentLayer.EmitterEnvironment.InitialParticleCount;

                        newEmitterContext.EmitCount = 0;
                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // The probability roll only gates rate-based emission; a context that
                        // fails it still emits its initial burst, because the burst loop never
                        // checks ElapsedTime.
                        newEmitterContext.ElapsedTime = random.NextFloat() <= parentLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;

                // An EmissionRate of zero or less turns off rate-based emission.
                if (emissionRate > 0)
                {
                    for (int e = 0; e < layer.EmittersCount; e++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[e];
                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0)
                            continue;

                        // A Duration of -1 means emission has no time limit.
                        if (environment.Duration != -1f && emitterContext.ElapsedTime > environment.Duration)
                            continue;

                        // The default window of 0 to 1 skips this check; otherwise emission is
                        // limited to a share of the context's lifetime, for example LifeTime 2
                        // with a window of 0.25 to 0.75 emits only between 0.5 and 1.5 seconds.
                        if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1)
                        {
                            float timeStart = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float timeEnd = environment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < timeStart || emitterContext.ElapsedTime > timeEnd)
                                continue;
                        }

                        // EmissionRate acts as seconds per particle: with rate 0.01, a stored
                        // 0.005 and a frame of 0.02, the total of 0.025 emits two particles and
                        // carries 0.005 forward.
                        float emitCount = emitterContext.EmitCount + timeInSeconds;

                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;

                            // The leftover time as a share of the frame places the particle along
                            // the emitter's path; for example, a leftover of 0.01 in a 0.02 frame
                            // gives delta 0.5, the midpoint.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * invTimeInSeconds);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            // Leftover time can pass several keyframes, so the loop keeps moving
                            // on with no extra time until the particle lands before a keyframe or
                            // ends.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // The index is taken before ParticlesCount++, so it names the slot
                                // just written.
                                int newEmitter = layer.ParticlesCount;

                                ref EmitterContext newEmitterContext = ref parentLayer.AddEmitter();

                                // PrevPosition is taken before the partial step and Position after
                                // it, so the child context's path covers the time this particle
                                // has already lived.
                                newEmitterContext.PrevPosition = particles[newEmitter].RenderPosition;

                                // The new particle is stepped only by its leftover time, the part
                                // of the frame after it was emitted.
                                StepParticle(in layer.PhysicsEnvironment, pec, &particles[newEmitter], emitCount);

                                newEmitterContext.Position = particles[newEmitter].RenderPosition;
                                newEmitterContext.Direction = particles[newEmitter].Direction;
                                newEmitterContext.Color.R = particles[newEmitter].ColorR;
                                newEmitterContext.Color.G = particles[newEmitter].ColorG;
                                newEmitterContext.Color.B = particles[newEmitter].ColorB;
                                newEmitterContext.Color.A = particles[newEmitter].ColorA;
                                newEmitterContext.Size.X = particles[newEmitter].RenderSizeX;

                                newEmitterContext.EmitParticleCount = parentLayer.EmitterEnvironment.InitialParticleCount;

                                newEmitterContext.EmitCount = emitCount - timeInSeconds;
                                newEmitterContext.LifeTime = particles[newEmitter].LifeTime;
                                newEmitterContext.ElapsedTime = random.NextFloat() <= parentLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // When the particle limit stops emission, the backlog is cut to less than
                        // one interval rather than carried over in full.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }

                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe being approached, so this is true while the age is
        /// below its start; for example, LifeTime 2 and StartTimePercent 0.5 stay true until age 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext *context)
        {
            // Gravity and wind are scaled by scale once per frame into the context, leaving the
            // layer's PhysicsEnvironment unchanged.
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle13877320 *particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Color, size and frame ramps above are linear per-second rates set by NextKeyFrame.
            Vector2D acceleration = Vector2D.Zero;
            Vector2D temp;

            // Radial acceleration points along the offset from the emit point and tangential
            // acceleration is perpendicular to it; a zero offset has no direction, so both are
            // skipped.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D normPosition = default;
                Vector2D.Normalize(in (*particle).Position, out normPosition);

                Vector2D tn = new Vector2D(normPosition.Y, -normPosition.X);

                normPosition.X *= (*particle).RadialAccel;
                normPosition.Y *= (*particle).RadialAccel;

                tn.X *= (*particle).TangentialAccel;
                tn.Y *= (*particle).TangentialAccel;

                acceleration.X = normPosition.X + tn.X;
                acceleration.Y = normPosition.Y + tn.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // The magnetic pull grows linearly with the distance from the particle's absolute
            // position to MagneticPoint.
            temp.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            temp.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in temp, out acceleration);

            Vector2D airResistance;
            // Air resistance is proportional to velocity and opposes it.
            airResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in acceleration, in airResistance, out acceleration);

            (*particle).Direction.X += acceleration.X * timeInSeconds;
            (*particle).Direction.Y += acceleration.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Blending only moves RenderPosition, so Position and the physics path are unaffected;
            // for example, age 1 of LifeTime 2 with a multiplier of 0.5 gives a mix of 0.25.
            float mix = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, mix, out (*particle).RenderPosition);
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320 *particle)
        {
            // With Loopback the particle restarts from keyframe 0 with its age reset. A particle
            // with no lifetime ends even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // Returning false tells Update to remove the particle and its paired context.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                    return false;

                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            // The flags of the keyframe being left decide which channels ramp toward the next one;
            // channels without a flag get a zero ramp and hold their value.
            ref KeyFrame2 current = ref keyframes[(*particle).KeyFrameIndex];
            ParticlesFlags updateFlags = current.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float v, invDelta, delta, deltaR, deltaG, deltaB, deltaA;

            ref KeyFrame2 next = ref keyframes[(*particle).KeyFrameIndex];

            // This is the reciprocal of the time left until the next keyframe starts; for example,
            // LifeTime 2, a start of 0.5 and age 0.2 leave 0.8 seconds, giving 1.25 per second.
            invDelta = 1 / (next.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                v = 1 - random.NextFloat() * 2;
                // The target is masked by the particle's stored mask channel, so a masked particle
                // keeps its tint across keyframes.
                delta = next.Color.R * (*particle).ColorMaskR;
                deltaR = (delta + next.ColorVariance.R * v - (*particle).ColorR) * invDelta;
            }
            else
            {
                deltaR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                v = 1 - random.NextFloat() * 2;
                delta = next.Color.G * (*particle).ColorMaskG;
                deltaG = (delta + next.ColorVariance.G * v - (*particle).ColorG) * invDelta;
            }
            else
            {
                deltaG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                v = 1 - random.NextFloat() * 2;
                delta = next.Color.B * (*particle).ColorMaskB;
                deltaB = (delta + next.ColorVariance.B * v - (*particle).ColorB) * invDelta;
            }
            else
            {
                deltaB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                v = 1 - random.NextFloat() * 2;
                delta = next.Color.A * (*particle).ColorMaskA;
                deltaA = (delta + next.ColorVariance.A * v - (*particle).ColorA) * invDelta;
            }
            else
            {
                deltaA = 0;
            }

            (*particle).DeltaColorR = deltaR;
            (*particle).DeltaColorG = deltaG;
            (*particle).DeltaColorB = deltaB;
            (*particle).DeltaColorA = deltaA;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                v = 1 - random.NextFloat() * 2;
                (*particle).DeltaSizeX = (next.Size.X + next.SizeVariance.X * v - (*particle).SizeX) * invDelta;
            }
            else
            {
                (*particle).DeltaSizeX = 0;
            }

            // One draw is used in either branch, so the random sequence advances by the same
            // amount whichever branch runs.
            v = 1 - random.NextFloat() * 2;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (next.Frame + next.FrameVariance * v - (*particle).Frame) * invDelta;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
            }

            return true;
        }
    }
}
