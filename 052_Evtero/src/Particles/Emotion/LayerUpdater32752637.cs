/*
 * Runs one frame of a particle layer whose particles are fixed-size structs packed in the layer's
 * byte buffer, and keeps the layer's BirthLayer holding one emitter context per live particle,
 * placed at that particle's world position. Update first ages every particle. It either steps the
 * particle's motion and key-frame interpolation, or moves it on to its next key frame, and removes
 * it when no key frame follows. It then spawns particles: first the fixed counts queued on each
 * emitter context, then a steady stream set by the emission rate, never past the smaller of the
 * emitter's particle limit and the layer capacity. For a new particle, InitParticle must run
 * before NextKeyFrame, because NextKeyFrame reads the start values InitParticle writes and gives
 * the particle its first lifetime and per-second deltas.
 */
using System;

namespace Evtero.Particles.Emotion
{
    using Utils;

    public class LayerUpdater32752637 : LayerUpdater
    {
        /// <summary>
        /// Gives the stride used to size the layer's byte buffer and to index it as an array of
        /// Particle15974472.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// Fills a new particle's start state from the emitter's base values plus random spread.
        /// Each spread uses vari = 1 - 2·NextFloat, which maps 0 to 1, 0.5 to 0 and values near 1
        /// to near -1, so base 10 with variance 4 and NextFloat 0.25 gives 12.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, in Vector2D position, in Vector2D origin, in Matrix2D transform, Particle15974472* particle)
        {
            var e = layer.Emitter;
            particle->KeyFrameIndex = 0;
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;
            // The same two random numbers pick both the spot inside the emitter shape and the
            // color-mask pixel below, so a particle's color follows where in the shape it was
            // born.
            Vector2D o; o.X = random.NextFloat(); o.Y = random.NextFloat();
            e.Function(in o, in e.PositionVariance, out var p);
            // Position stays relative to EmitPosition. Only the linear part A, B, C, D of the
            // transform is applied, so the matrix rotates and scales the offset without moving it.
            p.X += e.EmitterPosition.X - origin.X;
            p.Y += e.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * p.X + transform.B * p.Y;
            particle->Position.Y = transform.C * p.X + transform.D * p.Y;

            var vari = 1f - random.NextFloat() * 2f;
            // Angle is in degrees: Angle 90, AngleVariance 30 and vari 0.5 aim the particle at 105
            // degrees before the transform turns the heading like the position.
            MathHelper.CosSin(MathHelper.ToRadians(e.Angle + e.AngleVariance * vari), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            
            vari = 1f - random.NextFloat() * 2f;
            // Direction ends up holding a velocity, the unit heading times a random speed.
            var size = e.Speed + e.SpeedVariance * vari;
            particle->Direction.X *= size;
            particle->Direction.Y *= size;

            vari = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = e.RadialAccel + e.RadialAccelVariance * vari;

            vari = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = e.TangentialAccel + e.TangentialAccelVariance * vari;

            // Zero is only a placeholder; the caller's NextKeyFrame sets the real span for the
            // first key frame.
            particle->LifeTime = 0f;

            // Scales o to the last valid column and row. For a 64×32 mask and o = (0.5, 0.25), xi
            // = 31 and yi = 7, so the read is 32-bit pixel 31 + 7·64 = 479.
            var xi = (int)(o.X * (e.ColorMaskImageSize.Width - 1));
            var yi = (int)(o.Y * (e.ColorMaskImageSize.Height - 1));
            var ptr = (uint*)(IntPtr)e.ColorMaskImage;
            ptr += xi + yi * e.ColorMaskImageSize.Width;
            var ptrColor = new ColorF(new Color(*ptr));

            // Each channel keeps its raw mask value so NextKeyFrame can scale later key-frame
            // colors by the same mask, and starts as key frame 0's color times the mask plus
            // spread.
            vari = 1f - random.NextFloat() * 2f;
            particle->ColorMaskR = ptrColor.R;
            particle->ColorR = e.KeyFrames[0].Color.R * ptrColor.R + e.KeyFrames[0].ColorVariance.R * vari;

            vari = 1f - random.NextFloat() * 2f;
            particle->ColorMaskG = ptrColor.G;
            particle->ColorG = e.KeyFrames[0].Color.G * ptrColor.G + e.KeyFrames[0].ColorVariance.G * vari;

            vari = 1f - random.NextFloat() * 2f;
            particle->ColorMaskB = ptrColor.B;
            particle->ColorB = e.KeyFrames[0].Color.B * ptrColor.B + e.KeyFrames[0].ColorVariance.B * vari;

            vari = 1f - random.NextFloat() * 2f;
            particle->ColorMaskA = ptrColor.A;
            particle->ColorA = e.KeyFrames[0].Color.A * ptrColor.A + e.KeyFrames[0].ColorVariance.A * vari;

            vari = 1f - random.NextFloat() * 2f;
            particle->SizeX = e.KeyFrames[0].Size.X + e.KeyFrames[0].SizeVariance.X * vari;

            vari = 1f - random.NextFloat() * 2f;
            particle->SizeY = e.KeyFrames[0].Size.Y + e.KeyFrames[0].SizeVariance.Y * vari;

            vari = 1f - random.NextFloat() * 2f;
            particle->Frame = e.KeyFrames[0].Frame + e.KeyFrames[0].FrameVariance * vari;

            vari = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = e.FrameSpeed + e.FrameSpeedVariance * vari;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // Converts milliseconds to seconds, e.g. 16 ms becomes 0.016 s.
            var ft = frameTime * 0.001f;
            fixed (byte* ptrp = layer.ParticlesData)
            {
                var ptr = (Particle15974472*)ptrp;
                var elayer = layer.BirthLayer;
                var e = layer.Emitter;

                // BirthLayer context j is paired with particle slot j, as the position write at
                // the loop's end shows, so each particle add or remove here comes with an
                // AddEmitter or RemoveEmitter.
                for (var j = 0; j < layer.ParticlesCount; j++)
                {
                    if (ProcessLifeTime(ptr + j, ft))
                    {
                        StepParticle(e, ptr + j, ft);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer, ptr + j))
                        {
                            // remove particle
                            elayer.RemoveEmitter(j);
                            layer.ParticlesCount--;
                            // Swap-remove: the last live particle fills slot j, keeping particles
                            // packed in 0..ParticlesCount-1 without shifting the rest.
                            ptr[j] = ptr[layer.ParticlesCount];
                        }
                        else ptr[j].LifeTime += ft;
                        // Revisits slot j, either for the swapped-in particle or for the same
                        // particle with ft, given back above, taken once from its new key frame.
                        // The position update is skipped until then.
                        j--;
                        continue;
                    }

                    // Moves particle j's child emitter to its world position, EmitPosition plus
                    // the relative offset.
                    elayer.EmitterContexts[j].Position = ptr[j].EmitPosition + ptr[j].Position;
                }

                var ectxs = layer.EmitterContexts;
                // The spawn cap is the smaller of the emitter's limit and the layer's capacity,
                // e.g. limit 500 and capacity 256 give 256.
                var psize = (uint)e.ParticleLimit;
                if (psize > layer.Capacity) psize = (uint)layer.Capacity;

                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    // Drains fixed-count bursts queued on each context; when the cap is reached,
                    // the rest of the count stays queued for a later frame.
                    while (ectxs[i].EmitParticleCount > 0 && layer.ParticlesCount < psize)
                    {
                        InitParticle(random, layer, in ectxs[i].Position, in origin, in transform, ptr + layer.ParticlesCount);
                        // The result is not checked. With a single key frame and no loopback it
                        // returns false, LifeTime stays 0, and the next Update removes the
                        // particle on its first step.
                        NextKeyFrame(random, layer, ptr + layer.ParticlesCount);
                        elayer.AddEmitter(ptr[layer.ParticlesCount].EmitPosition + ptr[layer.ParticlesCount].Position);
                        layer.ParticlesCount++;
                        ectxs[i].EmitParticleCount--;
                    }
                }

                // EmissionRate acts as the time in seconds between particles; zero or less turns
                // timed emission off.
                if (e.EmissionRate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        var eTime = (ectxs[i].ElapsedTime += ft);
                        // A context that failed its probability roll never emits over time.
                        if (eTime < 0) continue;
                        // Duration -1 means emit without end; otherwise a context stops once its
                        // elapsed time passes Duration.
                        if (e.Duration != -1 && eTime > e.Duration) continue;
                        // EmitCount carries unspent time between frames. With carry 0.005, ft
                        // 0.016 and rate 0.01, emit is 0.021, so two particles spawn, stepped by
                        // 0.011 and 0.001 s, and 0.001 is carried on.
                        var emit = ectxs[i].EmitCount + ft;
                        while (emit >= e.EmissionRate && layer.ParticlesCount < psize)
                        {
                            emit -= e.EmissionRate;
                            InitParticle(random, layer, in ectxs[i].Position, in origin, in transform, ptr + layer.ParticlesCount);
                            NextKeyFrame(random, layer, ptr + layer.ParticlesCount);
                            // Each particle is aged by the time since its own spawn moment within
                            // the frame, so particles born in one frame spread out. One whose
                            // lifetime is already used up is not counted, and the next spawn
                            // reuses its slot.
                            if (ProcessLifeTime(ptr + layer.ParticlesCount, emit))
                            {
                                StepParticle(e, ptr + layer.ParticlesCount, emit);
                                elayer.AddEmitter(ptr[layer.ParticlesCount].EmitPosition + ptr[layer.ParticlesCount].Position);
                                layer.ParticlesCount++;
                            }
                        }
                        // If the cap stopped the loop, backlog beyond one interval is dropped:
                        // emit 0.035 with rate 0.01 keeps 0.005, so no burst follows once room
                        // frees up.
                        if (emit >= e.EmissionRate) emit %= e.EmissionRate;
                        ectxs[i].EmitCount = emit;
                    }
                }
            }
        }

        /// <summary>
        /// Counts down the current key frame's remaining lifetime; the negated &gt;= test also
        /// treats a NaN lifetime as expired.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, float timeInSeconds)
        {
            if (!((particle->LifeTime -= timeInSeconds) >= 0)) return false;
            return true;
        }
        /// <summary>
        /// Integrates one step: it sums forces into an acceleration, adds that to the velocity,
        /// damps by viscosity, then moves the particle and advances color, size and frame by their
        /// per-second deltas.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds)
        {
            Vector2D force = Vector2D.Zero;
            // Radial and tangential forces are measured from the emit point, since Position is the
            // offset from it. A zero offset has no direction to normalize and gets neither force.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out var radial);
                // (y, -x) is the radial unit vector turned a right angle, so TangentialAccel
                // swirls the particle around its emit point.
                var tangential = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                force.X = radial.X + tangential.X;
                force.Y = radial.Y + tangential.Y;
            }
            force.X += description.Gravity.X;
            force.Y += description.Gravity.Y;

            Vector2D forceT;
            // Maps the position into the turbulence rectangle's 0..1 space; outside that square no
            // turbulence applies.
            forceT.X = (particle->Position.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            forceT.Y = (particle->Position.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
            if (forceT.X >= 0 && forceT.Y >= 0 && forceT.X < 1 && forceT.Y < 1)
            {
                var v = (byte*)(IntPtr)description.TurbulenceMapImage;
                v += (int)(forceT.X * description.TurbulenceMapImageSize.Width) + (int)(forceT.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width;
                // Each map byte is a direction, with 0..255 spanning a full turn, so 64 points
                // about 90 degrees; the unit vector is then scaled by TurbulenceForce.
                MathHelper.CosSin(*v / 255f * 2 * (float)Math.PI, out forceT.X, out forceT.Y);
                Vector2D.Multiply(in forceT, description.TurbulenceForce, out forceT);
                Vector2D.Add(in force, in forceT, out force);
            }

            var magneticX = description.MagneticPoint.X - particle->Position.X;
            var magneticY = description.MagneticPoint.Y - particle->Position.Y;
            if (magneticX != 0 || magneticY != 0)
            {
                // The pull grows linearly with distance to MagneticPoint, taken in the same
                // emit-relative space as Position.
                force.X += magneticX * description.MagneticForce;
                force.Y += magneticY * description.MagneticForce;
            }

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            // Viscosity is raised to the step length in whole milliseconds, so 0.99 over 16 ms
            // damps velocity to about 0.851 of its value. Steps under 1 ms truncate to exponent 0.
            var key = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= key; // friction
            particle->Direction.Y *= key; // friction

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
        }
        /// <summary>
        /// Starts the span from the current key frame to the next. It draws a lifetime from the
        /// current frame, advances the index, and sets per-second deltas that carry each flagged
        /// value to the next frame's target within that lifetime. It returns false at the last
        /// frame unless Loopback with at least two frames restarts at frame 0.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle15974472* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2) particle->KeyFrameIndex = 0;
                else return false;
            }
            var kf = layer.Emitter.KeyFrames[particle->KeyFrameIndex];
            var flags = kf.UpdateFlags;
            // LifeTimeVariance is scaled by NextFloat alone, not by the two-sided spread used for
            // other values.
            particle->LifeTime = kf.LifeTime + kf.LifeTimeVariance * random.NextFloat();
            // lt turns a total change into a rate: ColorR 0.2, target 1.0 × mask 0.8 = 0.8 and
            // LifeTime 2 s give DeltaColorR 0.3 per second.
            var lt = 1f / particle->LifeTime;
            particle->KeyFrameIndex++;
            // The flags came from the current frame; the targets come from the next one.
            kf = layer.Emitter.KeyFrames[particle->KeyFrameIndex];

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                var vari = 1f - random.NextFloat() * 2f;
                var tmp = kf.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (tmp + kf.ColorVariance.R * vari - particle->ColorR) * lt;
            }
            else
            {
                // An unflagged channel holds its current value for the whole span.
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                var vari = 1f - random.NextFloat() * 2f;
                var tmp = kf.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (tmp + kf.ColorVariance.G * vari - particle->ColorG) * lt;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                var vari = 1f - random.NextFloat() * 2f;
                var tmp = kf.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (tmp + kf.ColorVariance.B * vari - particle->ColorB) * lt;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var vari = 1f - random.NextFloat() * 2f;
                var tmp = kf.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (tmp + kf.ColorVariance.A * vari - particle->ColorA) * lt;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var vari = 1f - (float)random.NextDouble() * 2f;
                particle->DeltaSizeX = (kf.Size.X + kf.SizeVariance.X * vari - particle->SizeX) * lt;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                var vari = 1f - (float)random.NextDouble() * 2f;
                particle->DeltaSizeY = (kf.Size.Y + kf.SizeVariance.Y * vari - particle->SizeY) * lt;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                var vari = 1f - random.NextFloat() * 2f;
                particle->FrameSpeed = (kf.Frame + kf.FrameVariance * vari - particle->Frame) * lt;
            }
            else
            {
                // Without the Frame flag the speed resets to the emitter's base FrameSpeed,
                // leaving out the spread InitParticle added.
                particle->FrameSpeed = layer.Emitter.FrameSpeed;
            }

            return true;
        }
    }
}
