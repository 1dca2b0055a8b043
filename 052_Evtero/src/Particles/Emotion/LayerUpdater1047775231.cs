/*
 * Advances one particle layer by a frame given in milliseconds, with the particles stored as
 * unmanaged structs packed into the layer's byte buffer. Update first ages and moves the live
 * particles, walks them through the emitter's key frames and removes those that run out. It then
 * lets every emitter context spend its remaining burst count, and finally, when an emission rate
 * is set, emits particles at that interval inside each context's time window. InitParticle seeds a
 * particle, NextKeyFrame sets its per-second rates toward the next key frame, ProcessLifeTime
 * checks whether that key frame is reached, and StepParticle integrates motion and blending. Each
 * live particle j is mirrored by the birth layer's emitter context j, and a dying particle hands
 * its final state to a new context in the death layer.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Graphics;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1047775231 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle; Update reads the layer's byte buffer as an array of this
        /// struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Fills a particle from the emitter settings, the spawning context and key frame 0. Each
        /// varPct is 1 - 2×NextFloat, so a value v with variance w lands in v ± w. The delta
        /// argument places the emit point along the context's last move: 0 is its current position
        /// and 1 its previous one.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D pos, init;
            float varPct;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * varPct);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D deltaPos = default;
            // EmitPosition = Position + (PrevPosition − Position) × delta; with Position (10,0),
            // PrevPosition (0,0) and delta 0.25 it is (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPos);
            Vector2D.Multiply(in deltaPos, delta, out deltaPos);
            Vector2D.Add(in emitterContext.Position, in deltaPos, out particle->EmitPosition);
            // The emitter's shape function gives the start offset; jitter and the emitter's offset
            // from origin are added before the transform.
            emitter.Function.Function(random, emitter, out init);
            pos.X = random.NextFloat();
            // (NextFloat×2 − 1) spreads the jitter across ±PositionVariance.X.
            init.X += ((pos.X * 2.0f) - 1.0f) * emitter.PositionVariance.X;
            init.X += emitter.EmitterPosition.X - origin.X;

            pos.Y = random.NextFloat();
            init.Y += ((pos.Y * 2.0f) - 1.0f) * emitter.PositionVariance.Y;
            init.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2×2 part of the transform is applied, so the offset is rotated and scaled
            // but not translated; Position stays relative to EmitPosition, and RenderPosition is
            // their sum.
            particle->Position.X = transform.A * init.X + transform.B * init.Y;
            particle->Position.Y = transform.C * init.X + transform.D * init.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            varPct = 1.0f - (random.NextFloat() * 2);
            // Angle and AngleVariance are in degrees; the unit vector is turned by the same matrix
            // as the offset, then scaled by the randomized speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * varPct)), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            varPct = 1.0f - (random.NextFloat() * 2);
            float speed = emitter.Speed + (emitter.SpeedVariance * varPct);
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * varPct);
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * varPct);
            // Inherited velocity is added after the speed scaling, so SpeedInheritance 0.5 with a
            // context moving at (100,0) adds (50,0) regardless of the particle's own speed.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // ColorInheritance blends from key frame 0 (at 0) toward the context's color (at 1):
            // key R 1.0, context R 0.2 and inheritance 0.25 give 0.8, and variance is added
            // afterwards.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * varPct;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * varPct;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * varPct;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * varPct;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            // Size uses the same blend with SizeInheritance; RenderSize starts equal to the
            // blended size.
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * varPct;
            particle->RenderSizeX = particle->SizeX;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->SizeY = emitter.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * varPct;
            particle->RenderSizeY = particle->SizeY;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * varPct;
            varPct = 1.0f - (random.NextFloat() * 2);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * varPct;
        }

        /// <summary>
        /// frameTime is in milliseconds. The live loop, the burst loop and the rate loop run in
        /// that order, so particles born here are not stepped by the first loop this frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            float frameTimeInSeconds = frameTime * 0.001f;
            // Turns leftover seconds into a fraction of the frame for InitParticle: a 20 ms frame
            // gives 50, so a particle born 0.01 s before the frame's end gets delta 0.5.
            float multipler = 1.0f / frameTimeInSeconds;
            // Pinning keeps the byte array in place while the raw pointer p indexes it.
            fixed (byte* pp = layer.ParticlesData)
            {
                Particle7585864* p = (Particle7585864*)pp;
                Layer bl = layer.BirthLayer;
                Layer dl = layer.DeathLayer;
                Emitter e = layer.Emitter;
                for (int j = 0; j < layer.ParticlesCount; j++)
                {
                    // ProcessLifeTime adds the frame time; true means the particle has not reached
                    // its next key frame and only needs stepping.
                    if (ProcessLifeTime(p + j, e.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(e, p + j, frameTimeInSeconds);
                    }
                    else
                    {
                        // Snapshot of the particle's final state for the death-layer context.
                        Particle7585864 temp = p[j];
                        if (!NextKeyFrame(random, e, p + j))
                        {
                            // Birth context j goes with particle j, because the code below reads
                            // bl.EmitterContexts[j] as the mirror of p[j].
                            bl.RemoveEmitter(j);
                            ref EmitterContext oemit = ref dl.AddEmitter();
                            oemit.Position = temp.RenderPosition;
                            // PrevPosition equals Position, so the new context's first emissions
                            // all start at the death point.
                            oemit.PrevPosition = oemit.Position;
                            oemit.Direction = temp.Direction;
                            oemit.Color.R = temp.ColorR;
                            oemit.Color.G = temp.ColorG;
                            oemit.Color.B = temp.ColorB;
                            oemit.Color.A = temp.ColorA;
                            oemit.Size.X = temp.SizeX;
                            oemit.Size.Y = temp.SizeY;
                            oemit.EmitParticleCount = dl.Emitter.InitialParticleCount;
                            oemit.EmitCount = 0.0f;
                            oemit.LifeTime = temp.LifeTime;
                            // With probability EmitProbability the context starts at age 0;
                            // otherwise float.MinValue keeps its age below the start of its
                            // emission window, leaving only its burst.
                            oemit.ElapsedTime = (random.NextFloat() <= dl.Emitter.EmitProbability) ? 0.0f : float.MinValue;
                            // Swap-remove: the last particle moves into slot j, which keeps the
                            // array dense.
                            layer.ParticlesCount--;
                            p[j] = p[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time that ProcessLifeTime added, so the retry at the same
                            // index adds it only once; after a loopback reset the age goes 0, −t,
                            // then back to 0.
                            p[j].ElapsedTime -= frameTimeInSeconds;
                        }
                        // Re-processes index j, which now holds either the moved-in last particle
                        // or the same particle facing its next key frame; a long step can pass
                        // several key frames this way.
                        j--;
                        continue;
                    }
                    // Mirrors particle j into its birth context; the old position becomes
                    // PrevPosition, which InitParticle uses to spread the child's emissions along
                    // this frame's move.
                    ref EmitterContext emit = ref bl.EmitterContexts[j];
                    emit.PrevPosition = emit.Position;
                    emit.Position = p[j].RenderPosition;
                    emit.Direction = p[j].Direction;
                    emit.Color.R = p[j].ColorR;
                    emit.Color.G = p[j].ColorG;
                    emit.Color.B = p[j].ColorB;
                    emit.Color.A = p[j].ColorA;
                    emit.Size.X = p[j].SizeX;
                    emit.Size.Y = p[j].SizeY;
                }
                EmitterContext[] emitters = layer.EmitterContexts;
                // The cast turns a negative limit into a huge value, for example −1 into
                // 4294967295, which is then clamped to Capacity.
                uint particleLimit = (uint)e.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                // Burst phase: each context places EmitParticleCount particles at its current
                // position (delta 0). It stops early at the limit and leaves the rest for a later
                // frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emit = ref emitters[i];
                    while (emit.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, e, ref emit, in origin, in transform, p + layer.ParticlesCount, 0.0f);
                        // Moves the new particle from key frame 0 toward key frame 1 and sets its
                        // rates; the return value is ignored here.
                        NextKeyFrame(random, e, p + layer.ParticlesCount);
                        ref EmitterContext oemit = ref bl.AddEmitter();
                        oemit.Position = p[layer.ParticlesCount].RenderPosition;
                        oemit.PrevPosition = oemit.Position;
                        oemit.Direction = p[layer.ParticlesCount].Direction;
                        oemit.Color.R = p[layer.ParticlesCount].ColorR;
                        oemit.Color.G = p[layer.ParticlesCount].ColorG;
                        oemit.Color.B = p[layer.ParticlesCount].ColorB;
                        oemit.Color.A = p[layer.ParticlesCount].ColorA;
                        oemit.Size.X = p[layer.ParticlesCount].SizeX;
                        oemit.Size.Y = p[layer.ParticlesCount].SizeY;
                        oemit.EmitParticleCount = bl.Emitter.InitialParticleCount;
                        oemit.EmitCount = 0.0f;
                        oemit.LifeTime = p[layer.ParticlesCount].LifeTime;
                        oemit.ElapsedTime = (random.NextFloat() <= bl.Emitter.EmitProbability) ? 0.0f : float.MinValue;
                        layer.ParticlesCount++;
                        emit.EmitParticleCount--;
                    }
                }
                // EmissionRate is the interval in seconds between particles, taken from the
                // accumulated time tw; zero or less disables timed emission.
                float emissionRate = e.EmissionRate;
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emit = ref emitters[i];

                        float t = emit.ElapsedTime += frameTimeInSeconds;
                        // A Duration of −1 means no limit; otherwise a context older than Duration
                        // stops emitting.
                        if (e.Duration != -1 && t > e.Duration)
                        {
                            continue;
                        }
                        else
                        {
                            // Emission is allowed only between StartEmitTimePercent and
                            // EndEmitTimePercent of the context's lifetime, with the end excluded.
                            float mint = e.StartEmitTimePercent * emit.LifeTime;
                            float maxt = e.EndEmitTimePercent * emit.LifeTime;
                            if (emit.ElapsedTime >= mint && emit.ElapsedTime < maxt)
                            {
                                // tw carries unspent time from earlier frames. With rate 0.01,
                                // frame 0.025 and EmitCount 0.004, tw is 0.029: particles are
                                // emitted at tw 0.019 and 0.009, and 0.009 is kept.
                                float tw = emit.EmitCount + frameTimeInSeconds;
                                while (tw >= emissionRate && layer.ParticlesCount < particleLimit)
                                {
                                    tw -= emissionRate;
                                    // tw is how long ago in this frame the particle was born; it
                                    // sets the interpolated emit point and is then used to pre-age
                                    // and pre-step the particle.
                                    InitParticle(random, e, ref emit, in origin, in transform, p + layer.ParticlesCount, tw * multipler);
                                    NextKeyFrame(random, e, p + layer.ParticlesCount);
                                    // If tw already carries the particle past its next key frame,
                                    // the count is not increased and the next particle reuses the
                                    // slot.
                                    if (ProcessLifeTime(p + layer.ParticlesCount, e.KeyFrames, tw))
                                    {
                                        ref EmitterContext oemit = ref bl.AddEmitter();
                                        // PrevPosition is taken before the pre-step and Position
                                        // after it, so the birth context's first move spans the
                                        // particle's pre-aged motion.
                                        oemit.PrevPosition = p[layer.ParticlesCount].RenderPosition;
                                        StepParticle(e, p + layer.ParticlesCount, tw);
                                        oemit.Position = p[layer.ParticlesCount].RenderPosition;
                                        oemit.Direction = p[layer.ParticlesCount].Direction;
                                        oemit.Color.R = p[layer.ParticlesCount].ColorR;
                                        oemit.Color.G = p[layer.ParticlesCount].ColorG;
                                        oemit.Color.B = p[layer.ParticlesCount].ColorB;
                                        oemit.Color.A = p[layer.ParticlesCount].ColorA;
                                        oemit.Size.X = p[layer.ParticlesCount].SizeX;
                                        oemit.Size.Y = p[layer.ParticlesCount].SizeY;
                                        oemit.EmitParticleCount = bl.Emitter.InitialParticleCount;
                                        oemit.EmitCount = tw - frameTimeInSeconds;
                                        oemit.LifeTime = p[layer.ParticlesCount].LifeTime;
                                        oemit.ElapsedTime = (random.NextFloat() <= bl.Emitter.EmitProbability) ? 0.0f : float.MinValue;
                                        layer.ParticlesCount++;
                                    }
                                }
                                // Reached only when the limit stopped the loop; the modulo drops
                                // the backlog (0.035 with rate 0.01 keeps 0.005), so no catch-up
                                // burst follows.
                                if (tw >= emissionRate)
                                {
                                    tw %= emissionRate;
                                }
                                emit.EmitCount = tw;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// KeyFrameIndex is the key frame being approached, which is reached at age
        /// StartTimePercent × LifeTime; for example, 0.5 of a 2 s life is 1 s. The time is added
        /// even when false is returned, so a caller that retries must subtract it.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Advances one particle with explicit Euler steps. Color, size and frame move at the rates
        /// set by NextKeyFrame, then forces change Direction, which acts as a velocity, and
        /// Direction moves Position.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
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
            Vector2D accel = Vector2D.Zero;
            Vector2D normalized = default;
            // Radial and tangential forces come from Position, the offset from EmitPosition; a
            // zero offset has no direction, so both are skipped.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out normalized);
                // (y, −x) is the radial direction turned a quarter turn, which gives the
                // tangential axis.
                Vector2D tan = new Vector2D(normalized.Y, -normalized.X);
                normalized.X *= particle->RadialAccel;
                normalized.Y *= particle->RadialAccel;
                tan.X *= particle->TangentialAccel;
                tan.Y *= particle->TangentialAccel;
                accel.X = normalized.X + tan.X;
                accel.Y = normalized.Y + tan.Y;
            }
            accel.X += description.Gravity.X;
            accel.Y += description.Gravity.Y;
            Vector2D waz;
            // The magnetic pull grows with the distance between MagneticPoint and the particle's
            // unblended world position.
            waz.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            waz.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
            Vector2D.Add(in accel, in waz, out accel);
            Vector2D air;
            air.X = -particle->Direction.X * description.AirResistance;
            air.Y = -particle->Direction.Y * description.AirResistance;
            Vector2D.Add(in accel, in air, out accel);
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            // Viscosity is applied once per whole millisecond; the exponent is truncated, so a
            // 16.7 ms step uses Viscosity^16.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts Position directly and leaves Direction unchanged.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The blend toward BlendPosition grows with age: 1 s into a 2 s life with multiplier
            // 0.5 gives 0.25. Only RenderPosition changes, and it is rebuilt from EmitPosition and
            // Position on every step, so the blend does not build up.
            float blendPoint = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendPoint, out particle->RenderPosition);
        }

        /// <summary>
        /// Sets per-second rates that carry the particle from its current values to the next key
        /// frame's values, plus variance, by the age at which that key frame is reached. It returns
        /// false when there is no next key frame, which Update treats as death.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle7585864* particle)
        {
            // At the last keyframe the particle dies unless Loopback is set and it has a lifetime,
            // in which case it restarts at keyframe 0 with its age reset.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                // Looping needs at least two key frames, because after the reset index 0 is
                // advanced to 1.
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }
            ref KeyFrame2 current = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // The flags come from the key frame being left, not the one being approached; a
            // cleared flag holds that value constant.
            ParticlesFlags updateFlags = current.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 next = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // unit is 1 / the time left until the next key frame. With ColorR 0.2, target 1.0,
            // next key frame at 1.5 s and age 1.0 s, unit is 2 and DeltaColorR is 1.6 per second,
            // which reaches 1.0 at 1.5 s.
            float unit = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            float var, rd, gd, bd, ad;
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                var = 1.0f - (random.NextFloat() * 2);
                rd = next.Color.R;
                particle->DeltaColorR = (rd + (next.ColorVariance.R * var) - particle->ColorR) * unit;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                var = 1.0f - (random.NextFloat() * 2);
                gd = next.Color.G;
                particle->DeltaColorG = (gd + (next.ColorVariance.G * var) - particle->ColorG) * unit;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                var = 1.0f - (random.NextFloat() * 2);
                bd = next.Color.B;
                particle->DeltaColorB = (bd + (next.ColorVariance.B * var) - particle->ColorB) * unit;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                var = 1.0f - (random.NextFloat() * 2);
                ad = next.Color.A;
                particle->DeltaColorA = (ad + (next.ColorVariance.A * var) - particle->ColorA) * unit;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                var = 1.0f - (random.NextFloat() * 2);
                particle->DeltaSizeX = (next.Size.X + (next.SizeVariance.X * var) - particle->SizeX) * unit;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                var = 1.0f - (random.NextFloat() * 2);
                particle->DeltaSizeY = (next.Size.Y + (next.SizeVariance.Y * var) - particle->SizeY) * unit;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }
            // This draw happens whether or not the Frame flag is set, so the random sequence
            // advances the same way in both branches.
            var = 1.0f - (random.NextFloat() * 2);
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (next.Frame + (next.FrameVariance * var) - particle->Frame) * unit;
            }
            else
            {
                // Without the Frame flag, the frame keeps running at a newly drawn emitter speed.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
            }
            return true;
        }
    }
}
