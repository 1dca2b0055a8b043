/*
 * Simulates one particle layer per frame: particles are spawned from the layer's emitter contexts,
 * animated between keyframes, moved by forces and turbulence, and mirrored into the emitter
 * contexts of the birth layer. Update first advances existing particles and swaps out the ones
 * that die. It then runs burst emission driven by EmitParticleCount, followed by rate emission
 * accumulated in EmitCount. InitParticle sets each new particle's start values, NextKeyFrame sets
 * its per-second rates, StepParticle applies them, and ProcessLifeTime reports whether the current
 * keyframe segment is still running. Particle i and child.EmitterContexts[i] are paired by index,
 * so each particle serves as the position, velocity, color and size source of one child emitter.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1062717437 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets the raw ParticlesData bytes as a packed array of Particle5750856, so
        /// this byte size is the stride of that buffer.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Fills a particle slot with its starting state, sampled from the emitter and keyframe 0.
        /// delta places the birth point between the emitter context's current position (0) and its
        /// previous position (1), so particles born earlier in the frame sit nearer the old
        /// position.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            float randomFactor;
            Vector2D temp1, temp2;

            //---------------------------
            // Initialize Particle Params
            //---------------------------
            randomFactor = 1 - random.NextFloat() * 2;
            // Each variance is scaled by 1 - 2*NextFloat, which maps a draw in [0, 1) onto (-1,
            // 1]. For example, LifeTime 2 with LifeTimeVariance 0.5 gives lifetimes between 1.5
            // and 2.5.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomFactor;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // Position is interpolated from the last position, and in respect to the delta amount.
            Vector2D tempPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. For example,
            // PrevPosition (0,0), Position (8,0) and delta 0.25 give (6,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tempPosition);
            Vector2D.Multiply(in tempPosition, delta, out tempPosition);
            Vector2D.Add(in emitterContext.Position, in tempPosition, out particle->EmitPosition);

            // The emitter's function writes the base spawn offset into temp2, which the next lines
            // jitter and shift.
            emitter.Function.Function(random, emitter, out temp2);

            temp1.X = random.NextFloat();
            // (2u - 1) * PositionVariance adds an offset in [-variance, variance) on each axis
            // independently.
            temp2.X += ((temp1.X * 2) - 1) * emitter.PositionVariance.X;
            temp2.X += emitter.EmitterPosition.X - origin.X;

            temp1.Y = random.NextFloat();
            temp2.Y += ((temp1.Y * 2) - 1) * emitter.PositionVariance.Y;
            temp2.Y += emitter.EmitterPosition.Y - origin.Y;

            // The offset goes through the 2x2 part of the transform (rows A B and C D) with no
            // translation, so Position stays relative to EmitPosition.
            particle->Position.X = transform.A * temp2.X + transform.B * temp2.Y;
            particle->Position.Y = transform.C * temp2.X + transform.D * temp2.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomFactor = 1 - random.NextFloat() * 2;
            // Angle and AngleVariance are in degrees and are converted to radians before taking
            // cosine and sine.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomFactor), out float cosVariance, out float sinVariance);

            // The launch direction is rotated and scaled by the same matrix as the spawn offset,
            // so a rotated or mirrored layer also rotates or mirrors its launch angle.
            particle->Direction.X = transform.A * cosVariance + transform.B * sinVariance;
            particle->Direction.Y = transform.C * cosVariance + transform.D * sinVariance;

            randomFactor = 1 - random.NextFloat() * 2;
            float speedVariance = emitter.Speed + emitter.SpeedVariance * randomFactor;

            // Multiplying the unit direction by the sampled speed turns Direction into a velocity
            // in units per second.
            particle->Direction.X *= speedVariance;
            particle->Direction.Y *= speedVariance;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomFactor;

            // Adding SpeedInheritance times the emitter's velocity lets particles carry the motion
            // of a moving parent; 0 ignores it and 1 adds it in full.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            //--------------
            // Init Colors
            //--------------
            randomFactor = 1 - random.NextFloat() * 2;
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // Keyframe 0's color is lerped toward the emitter context's color by ColorInheritance
            // before the variance is added. For example, key 1.0, emitter 0.2 and inheritance 0.5
            // give 0.6.
            particle->ColorR = (particle->ColorR * (1 - emitter.ColorInheritance)) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = (particle->ColorG * (1 - emitter.ColorInheritance)) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = (particle->ColorB * (1 - emitter.ColorInheritance)) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = (particle->ColorA * (1 - emitter.ColorInheritance)) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = (particle->SizeX * (1 - emitter.SizeInheritance)) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * randomFactor;
            // RenderSizeX starts equal to SizeX; only RenderSizeX is changed by turbulence, so
            // SizeX keeps the keyframe-driven value.
            particle->RenderSizeX = particle->SizeX;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * randomFactor;

            randomFactor = 1 - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * randomFactor;

            // Init Frames
            randomFactor = 1 - random.NextFloat() * 2;
            // NextKeyFrame, which always runs right after this, overwrites FrameSpeed with a value
            // that depends on the keyframe's Frame flag.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomFactor;
        }

        /// <summary>
        /// frameTime is in milliseconds; all simulation below runs in seconds.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float deltaTime = (float)frameTime * 0.001f;
            // The reciprocal turns leftover emission time into the delta fraction that
            // InitParticle uses for interpolation.
            float deltaTimeInverse = 1 / deltaTime;

            // The byte buffer stays pinned for the whole update, so particle pointers are valid
            // only inside this block.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)particlesPtr;
                // The birth layer holds one emitter context per particle of this layer, at the
                // same index.
                Layer child = layer.BirthLayer;
                Emitter description = layer.Emitter;
                EmitterContext[] emitterDatas = layer.EmitterContexts;

                // ParticlesCount shrinks inside the loop, and i is stepped back after a keyframe
                // change, so the bound is read on every pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime advances the particle's age and is true while the particle
                    // has not yet reached the start of its target keyframe.
                    if (ProcessLifeTime(&particles[i], description.KeyFrames, deltaTime))
                    {
                        StepParticle(description, &particles[i], deltaTime);
                    }
                    else
                    {
                        // The segment boundary has been reached: NextKeyFrame either starts the
                        // next segment, loops back, or reports that the particle has no segment
                        // left.
                        if (!NextKeyFrame(random, description, &particles[i]))
                        {
                            // Remove emitter
                            child.RemoveEmitter(i);

                            // Remove particle
                            layer.ParticlesCount--;
                            // Swap-remove: the last particle fills slot i, so particle order is
                            // not preserved and the moved particle still has to be processed.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The time just added is taken back, because the retry through
                            // ProcessLifeTime adds it again. After a loopback this leaves the age
                            // at -deltaTime, which returns to 0 on the retry.
                            particles[i].ElapsedTime -= deltaTime;
                        }

                        // Revisits slot i, either for the swapped-in particle or for the same
                        // particle under its new keyframe segment.
                        i--;
                        continue;
                    }

                    // Surviving particles push their new state into their child emitter.
                    // PrevPosition keeps last frame's position, so the child layer can interpolate
                    // its births along this frame's path.
                    ref EmitterContext emitter = ref child.EmitterContexts[i];
                    emitter.PrevPosition = emitter.Position;
                    emitter.Position = particles[i].RenderPosition;
                    emitter.Direction = particles[i].Direction;
                    emitter.Color.R = particles[i].ColorR;
                    emitter.Color.G = particles[i].ColorG;
                    emitter.Color.B = particles[i].ColorB;
                    emitter.Color.A = particles[i].ColorA;
                    emitter.Size.X = particles[i].SizeX;
                }

                // 是否超过了粒子的最大限制，不加会导致 OOM
                uint particleLimit = (uint)description.ParticleLimit;
                // ParticleLimit is clamped to the buffer capacity, so neither emission loop writes
                // past the allocated slots.
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst emission: each emitter context releases up to EmitParticleCount particles
                // at once, independent of EmissionRate and of the timeline checks below.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitterDatas[i];

                    while (emitter.EmitParticleCount > 0
                        && layer.ParticlesCount < particleLimit)
                    {
                        // A delta of 0 places burst particles at the emitter's current position.
                        InitParticle(random, description, ref emitter, origin, transform, &particles[layer.ParticlesCount], 0);

                        // The return value is ignored here, so a burst particle is counted even
                        // when it has no next keyframe, and it is removed on the next update.
                        NextKeyFrame(random, description, &particles[layer.ParticlesCount]);

                        ref EmitterContext childEmitter = ref child.AddEmitter();

                        childEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                        // Setting PrevPosition to Position means the child's first emissions are
                        // not spread along a path.
                        childEmitter.PrevPosition = childEmitter.Position;
                        childEmitter.Direction = particles[layer.ParticlesCount].Direction;
                        childEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                        childEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                        childEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                        childEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                        childEmitter.Size.X = particles[layer.ParticlesCount].SizeX;

                        // Only child description first
                        childEmitter.EmitParticleCount = child.Emitter.InitialParticleCount;    // particle emit count
                        // An EmitCount of 0 starts the child's rate accumulator from zero.
                        childEmitter.EmitCount = 0;                                             // particle emission rate
                        childEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime; // life of the child emitter

                        // float.MinValue marks a child that lost the EmitProbability roll. Adding
                        // frame times leaves it effectively unchanged, so with a non-negative
                        // start time the child never passes the start-time check for rate
                        // emission.
                        childEmitter.ElapsedTime = (random.NextFloat() <= child.Emitter.EmitProbability) ? 0 : float.MinValue; // should update child

                        // The particle is committed only after its child emitter has been created,
                        // keeping the two arrays the same length.
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }


                // Add new particles that should be emitted this frame
                float particlesToEmit = (float)description.EmissionRate;
                // EmissionRate is used as the interval in seconds between particles: accumulated
                // time is spent in steps of this size.
                if (particlesToEmit > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitter = ref emitterDatas[i];

                        // An emitter context's ElapsedTime advances only here, that is only when
                        // EmissionRate is positive. A Duration of -1 means the time limit checked
                        // next never applies.
                        emitter.ElapsedTime += (float)deltaTime;

                        // timeline check
                        if ((description.Duration == -1
                             || emitter.ElapsedTime <= description.Duration))
                        {
                            // from a percentage of life time
                            float startEmitTime = description.StartEmitTimePercent * emitter.LifeTime;
                            // The emission window is a fraction of the emitter context's lifetime.
                            // For example, percents 0.2 and 0.8 with LifeTime 5 allow emission
                            // from 1 s up to 4 s.
                            float endEmitTime = description.EndEmitTimePercent * emitter.LifeTime;

                            // 生命周期检查
                            if (emitter.ElapsedTime >= startEmitTime && emitter.ElapsedTime < endEmitTime)
                            {
                                // The carried-over remainder plus this frame's time is the budget
                                // spent in steps of EmissionRate.
                                float particlesToEmitThisFrame = emitter.EmitCount + deltaTime;

                                // Emit particles until we have to wait until the next frame for more.
                                while (particlesToEmitThisFrame >= particlesToEmit
                                    && layer.ParticlesCount < particleLimit)
                                {
                                    // Decrement the world particles to emit count by the rate of one particle
                                    particlesToEmitThisFrame -= (float)particlesToEmit;

                                    // Emit the particle
                                    float delta = particlesToEmitThisFrame * deltaTimeInverse;

                                    // The time left after the subtraction is how long ago in this
                                    // frame the particle was born. For example, with a budget of
                                    // 0.037, a rate of 0.01 and a frame of 0.035, the first
                                    // particle has 0.027 left, so delta is about 0.77 and it
                                    // starts 77% of the way back toward PrevPosition.
                                    InitParticle(random, description, ref emitter, origin, transform, &particles[layer.ParticlesCount], delta);

                                    // 初始化第一个关键帧数据
                                    NextKeyFrame(random, description, &particles[layer.ParticlesCount]);

                                    // Create a new world particle if it's not dead on its spawn frame.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount],
                                        description.KeyFrames, particlesToEmitThisFrame))
                                    {
                                        // The particle is kept only if its leftover age has not
                                        // already carried it to its next keyframe; otherwise its
                                        // slot is reused by the next particle.
                                        ref EmitterContext childEmitter = ref child.AddEmitter();
                                        // PrevPosition is taken before StepParticle, so the child
                                        // emitter's path covers the particle's movement during its
                                        // leftover age.
                                        childEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                        StepParticle(description, &particles[layer.ParticlesCount], particlesToEmitThisFrame);

                                        childEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                        childEmitter.Direction = particles[layer.ParticlesCount].Direction;
                                        childEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                        childEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                        childEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                        childEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                        childEmitter.Size.X = particles[layer.ParticlesCount].SizeX;

                                        // Only child description first
                                        childEmitter.EmitParticleCount = child.Emitter.InitialParticleCount;    // particle emit count
                                        // The child's accumulator is seeded with the particle's
                                        // age minus one frame, so after the child adds one more
                                        // frame of the same length it starts counting from that
                                        // age.
                                        childEmitter.EmitCount = particlesToEmitThisFrame - deltaTime;          // particle emission rate
                                        childEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime; // life of the child emitter
                                        childEmitter.ElapsedTime = (random.NextFloat() <= child.Emitter.EmitProbability) ? 0 : float.MinValue; // should update child

                                        // The count grows only for kept particles; a discarded
                                        // particle stays in the slot past ParticlesCount and is
                                        // overwritten.
                                        layer.ParticlesCount++;
                                    }
                                }

                                // Spread the remaining particle delta back into the model
                                if (particlesToEmitThisFrame >= particlesToEmit)
                                {
                                    // The loop can stop early because of the particle limit; the
                                    // modulo drops whole intervals of backlog, so emission does
                                    // not burst once room frees up.
                                    particlesToEmitThisFrame %= particlesToEmit;
                                }
                                // The remaining fraction of an interval carries over to the next
                                // frame.
                                emitter.EmitCount = particlesToEmitThisFrame;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and compares it with the target keyframe's start.
        /// For example, with LifeTime 2 and target StartTimePercent 0.25, the segment ends at 0.5
        /// s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Increment its existing
            particle->ElapsedTime += timeInSeconds;

            // 0 - 25 - 40% - 75% - 100%
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: keyframe rates, then forces on velocity, then
        /// position, blending and turbulence. The order matters because later steps read the
        /// updated position.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
        {
            // These per-second rates are set by NextKeyFrame, so linear stepping reaches the
            // target keyframe's values at the segment boundary.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D gravity = Vector2D.Zero;
            Vector2D normal;
            Vector2D diff;
            Vector2D texCoord;
            Vector2D dir = default;

            // At the exact emit point there is no outward direction, so radial and tangential
            // acceleration are skipped rather than normalizing a zero vector.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out dir);

                // (dir.Y, -dir.X) is the outward direction rotated by 90 degrees, which gives the
                // tangential axis.
                Vector2D cross = new Vector2D(dir.Y, -dir.X);

                dir.X *= particle->RadialAccel;
                dir.Y *= particle->RadialAccel;

                cross.X *= particle->TangentialAccel;
                cross.Y *= particle->TangentialAccel;

                gravity.X = dir.X + cross.X;
                gravity.Y = dir.Y + cross.Y;
            }

            // Gravity is a constant acceleration that is added even when the radial terms are
            // skipped.
            gravity.X += description.Gravity.X;
            gravity.Y += description.Gravity.Y;

            // The magnetic pull is proportional to the distance from the unblended, unturbulated
            // position to MagneticPoint.
            diff.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            diff.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            Vector2D.Add(in gravity, in diff, out gravity);

            // Air resistance adds a drag acceleration opposite to the current velocity and
            // proportional to it.
            normal.X = -particle->Direction.X * description.AirResistance;
            normal.Y = -particle->Direction.Y * description.AirResistance;

            Vector2D.Add(in gravity, in normal, out gravity);

            // Explicit Euler step: velocity is updated first, and the new velocity then moves the
            // position.
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;

            // Viscosity is raised to the step length in whole milliseconds, so 16.7 ms uses
            // exponent 16. For example, 0.99 over 16 ms scales the velocity by about 0.85.
            float invAirResistance = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= invAirResistance;
            particle->Direction.Y *= invAirResistance;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and is never added to the velocity, so it stops
            // acting as soon as the wind stops.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            // 加上发射作用点
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // blend position
            float lifeLengthPercent = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;
            // The age fraction times BlendAlphaMultiplier is the amount used to mix the drawn
            // position toward BlendPosition, so the pull grows with age.
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, lifeLengthPercent, out particle->RenderPosition);

            // apply turbulence position affect.
            texCoord.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            // The render position is mapped into the TurbulenceArea rectangle; only coordinates in
            // [0, 1) on both axes sample the map.
            texCoord.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            // Inside of the texture
            if (texCoord.X >= 0 && texCoord.Y >= 0 && texCoord.X < 1.0 && texCoord.Y < 1.0)
            {
                // FadeIn
                float alpha = particle->ElapsedTime / description.TurbulenceFadeInTime;
                // The turbulence effect ramps in linearly over TurbulenceFadeInTime seconds of
                // particle age, then stays at full strength.
                if (alpha > 1)
                    alpha = 1;

                // The map is read as one byte per pixel, through the pointer value stored in
                // TurbulenceMapImage.
                byte* pixels = (byte*)(void*)(IntPtr)description.TurbulenceMapImage;
                // The X offset samples column x and row y of the map.
                float dx = (float)pixels[
                      (int)(texCoord.X * description.TurbulenceMapImageSize.Width)
                    + (int)(texCoord.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // The Y offset samples the transposed location, with the roles of the two
                // coordinates swapped.
                float dy = (float)pixels[
                      (int)(texCoord.Y * description.TurbulenceMapImageSize.Width)
                    + (int)(texCoord.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];

                dx *= 0.003921569f; // 1 / 255
                dy *= 0.003921569f; // 1 / 255

                // Byte values map to [-1, 1]: 0 gives -1, 255 gives +1, and 128 gives about
                // +0.004.
                texCoord.X = dx * 2 - 1;
                texCoord.Y = dy * 2 - 1;

                // The offset changes only RenderPosition; Position is untouched, so turbulence
                // does not accumulate from frame to frame.
                Vector2D.Multiply(in texCoord, description.TurbulenceAffectPosition * alpha, out texCoord);
                Vector2D.Add(in particle->RenderPosition, in texCoord, out particle->RenderPosition);

                float turbulenceAffectSize = description.TurbulenceAffectSize * alpha;
                // dx still holds the [0, 1] sample, so the size offset uses the same [-1, 1] value
                // as the X position offset.
                dx = dx * 2 - 1;
                dx *= turbulenceAffectSize;
                particle->RenderSizeX += dx;
                // RenderSizeX is clamped at 0, so strong turbulence cannot produce a negative
                // drawn size.
                if (particle->RenderSizeX < 0)
                {
                    particle->RenderSizeX = 0;
                }
            }
        }

        // per key frame
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5750856* particle)
        {
            // At the last keyframe there is nothing left to aim for. Without Loopback, or with no
            // lifetime, the particle dies; with it, the cycle restarts at keyframe 0 with its age
            // reset.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // After the reset the code below plans the segment from keyframe 0 to keyframe 1
                // again.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // life time
            ref KeyFrame2 keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The source keyframe's flags decide which properties animate during the segment that
            // starts here.
            ParticlesFlags flags = keyFrame.UpdateFlags;
            // From here on, KeyFrameIndex names the target keyframe, which ProcessLifeTime also
            // reads.
            particle->KeyFrameIndex++;

            float t;
            float r;
            // This is the reciprocal of the time left until the target keyframe starts. For
            // example, a target at 0.5 of a 2 s life with an age of 0.2 s gives 1 / 0.8 = 1.25.
            float lastElapsedTime = 1 / (emitter.KeyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Rate of Change
            // 上一关键帧变化到下一帧
            // Color r
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                float randomFactor = 1 - random.NextFloat() * 2;
                var rate = emitter.KeyFrames[particle->KeyFrameIndex];
                r = rate.Color.R;
                // The rate is (target value + variance - current value) / remaining time. For
                // example, a current value of 1.0, a target of 0 and 0.8 s remaining give -1.25
                // per second.
                particle->DeltaColorR = (r + rate.ColorVariance.R * randomFactor - particle->ColorR) * lastElapsedTime;
            }
            else
            {
                // With the flag clear, the property holds its current value through the whole
                // segment.
                particle->DeltaColorR = 0;
            }

            // Color g
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                float randomFactor = 1 - random.NextFloat() * 2;
                var rate = emitter.KeyFrames[particle->KeyFrameIndex];
                t = rate.Color.G;
                particle->DeltaColorG = (t + rate.ColorVariance.G * randomFactor - particle->ColorG) * lastElapsedTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            // Color b
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                float randomFactor = 1 - random.NextFloat() * 2;
                var rate = emitter.KeyFrames[particle->KeyFrameIndex];
                t = rate.Color.B;
                particle->DeltaColorB = (t + rate.ColorVariance.B * randomFactor - particle->ColorB) * lastElapsedTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            // Color a
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float randomFactor = 1 - random.NextFloat() * 2;
                var rate = emitter.KeyFrames[particle->KeyFrameIndex];
                t = rate.Color.A;
                particle->DeltaColorA = (t + rate.ColorVariance.A * randomFactor - particle->ColorA) * lastElapsedTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            // Size
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float randomFactor = 1 - random.NextFloat() * 2;
                var rate = emitter.KeyFrames[particle->KeyFrameIndex];
                particle->DeltaSizeX = (rate.Size.X + rate.SizeVariance.X * randomFactor - particle->SizeX) * lastElapsedTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                float randomFactor = 1 - random.NextFloat() * 2;
                var rate = emitter.KeyFrames[particle->KeyFrameIndex];
                particle->DeltaRotate = (rate.Rotate + rate.RotateVariance * randomFactor - particle->Rotate) * lastElapsedTime;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // Init Frames
            float r1 = 1 - random.NextFloat() * 2;
            // r1 is drawn whether or not the Frame flag is set, unlike the color, size and rotate
            // draws, which happen only when their flag is set.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                var rate = emitter.KeyFrames[particle->KeyFrameIndex];
                particle->FrameSpeed = (rate.Frame + rate.FrameVariance * r1 - particle->Frame) * lastElapsedTime;
            }
            else
            {
                // Without the flag, the frame keeps advancing at a freshly sampled emitter speed
                // instead of heading for a keyframe value.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * r1;
            }

            // true means a new segment has been set up and the particle stays alive.
            return true;
        }

    }
}
