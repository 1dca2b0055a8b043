/*
 * Simulates one particle layer whose particles are raw Particle7848008 structs packed into the
 * layer's byte buffer. Update first steps live particles and removes dead ones, then spawns new
 * particles from each emitter context: first from pending counts, then over time by emission rate.
 * InitParticle seeds a particle from the emitter and keyframe 0. NextKeyFrame then sets per-second
 * deltas toward the next keyframe, and StepParticle applies physics and those deltas. Index i of
 * the birth layer's emitter contexts follows particle i, and each removed particle adds an emitter
 * to the death layer at its absolute position.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater for the Particle7848008 layout; all particle state lives in
    /// layer.ParticlesData, not in this object.
    /// </summary>
    public class LayerUpdater7848959 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets ParticlesData as an array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7848008);

        /// <summary>
        /// Each varied value draws its own random number t and uses 1 - 2t (or 2t - 1), so with t
        /// in [0,1) the variance is applied in both directions. For example, variance 10 with t =
        /// 0.25 adds +5.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, Particle7848008* particle)
        {
            // Index 0 makes the NextKeyFrame call that follows every InitParticle build its deltas
            // from keyframe 0 toward keyframe 1.
            particle->KeyFrameIndex = 0;

            // The absolute spawn point is stored apart from Position, which stays relative to it;
            // absolute positions elsewhere are EmitPosition + Position.
            particle->EmitPosition.X = position.X;
            particle->EmitPosition.Y = position.Y;

            var emitter = layer.Emitter;
            var float0 = random.NextFloat();
            // Offset from the origin with position jitter; the transform on the next lines is
            // applied to this offset only, not to EmitPosition.
            var vx = emitter.PositionVariance.X * (float0 * 2 - 1) + emitter.EmitterPosition.X - origin.X;
            var float1 = random.NextFloat();
            var vy = emitter.PositionVariance.Y * (float1 * 2 - 1) + emitter.EmitterPosition.Y - origin.Y;

            particle->Position.X = transform.A * vx + transform.B * vy;
            particle->Position.Y = transform.C * vx + transform.D * vy;

            float float2 = 1 - random.NextFloat() * 2;
            float vsin, vcos;
            // The angle is in degrees, converted before CosSin; the pair (vsin, vcos) is then
            // passed through the same transform as the position.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * float2), out vsin, out vcos);

            particle->Direction.X = transform.A * vsin + transform.B * vcos;
            particle->Direction.Y = transform.C * vsin + transform.D * vcos;

            float2 = 1 - random.NextFloat() * 2;
            float vs = emitter.Speed + emitter.SpeedVariance * float2;

            // Direction holds velocity in units per second: unit heading times the randomized
            // speed.
            particle->Direction.X *= vs;
            particle->Direction.Y *= vs;

            float2 = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * float2;

            float2 = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * float2;
            // Lifetime variance uses the raw random value, so it can only lengthen the lifetime.
            // NextKeyFrame later replaces this value.
            particle->LifeTime = emitter.KeyFrames[0].LifeTime + emitter.KeyFrames[0].LifeTimeVariance * random.NextFloat();

            float2 = 1 - random.NextFloat() * 2;
            particle->ColorR = emitter.KeyFrames[0].Color.R + emitter.KeyFrames[0].ColorVariance.R * float2;
            float2 = 1 - random.NextFloat() * 2;
            particle->ColorG = emitter.KeyFrames[0].Color.G + emitter.KeyFrames[0].ColorVariance.G * float2;
            float2 = 1 - random.NextFloat() * 2;
            particle->ColorB = emitter.KeyFrames[0].Color.B + emitter.KeyFrames[0].ColorVariance.B * float2;
            float2 = 1 - random.NextFloat() * 2;
            particle->ColorA = emitter.KeyFrames[0].Color.A + emitter.KeyFrames[0].ColorVariance.A * float2;

            float2 = 1 - random.NextFloat() * 2;
            particle->SizeX = emitter.KeyFrames[0].Size.X + emitter.KeyFrames[0].SizeVariance.X * float2;
            float2 = 1 - random.NextFloat() * 2;
            particle->SizeY = emitter.KeyFrames[0].Size.Y + emitter.KeyFrames[0].SizeVariance.Y * float2;

            float2 = 1 - random.NextFloat() * 2;
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * float2;

            float2 = 1 - random.NextFloat() * 2;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * float2;
            float2 = 1 - random.NextFloat() * 2;
            // This randomized FrameSpeed lasts only until NextKeyFrame, which either interpolates
            // the frame or resets it to the emitter's FrameSpeed.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * float2;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, Vector2D origin, Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds; for example, 16 ms becomes 0.016 s.
            var inSeconds = frameTime * .001f;
            // The buffer is pinned so particle pointers stay valid for the whole update.
            fixed (byte* particles = layer.ParticlesData)
            {
                var particleArray = (Particle7848008*)particles;
                var birthLayer = layer.BirthLayer;
                var deathLayer = layer.DeathLayer;
                var emitter = layer.Emitter;

                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    // Short-circuit: NextKeyFrame runs only after StepParticle reports the
                    // lifetime expired. A particle dies only when it also has no next keyframe. On
                    // advance, any lifetime overshoot is dropped, because NextKeyFrame sets a
                    // fresh lifetime.
                    if (!StepParticle(emitter, particleArray + i, inSeconds) && !NextKeyFrame(random, layer, particleArray + i))
                    {
                        // Swap-remove: the last particle moves into slot i, and i-- makes the loop
                        // process it this frame. For example, with 5 particles and slot 1 dying,
                        // the count becomes 4, particle 4 is copied to slot 1, and slot 1 is
                        // visited again.
                        birthLayer.RemoveEmitter(i);
                        deathLayer.AddEmitter(particleArray[i].EmitPosition + particleArray[i].Position);
                        layer.ParticlesCount--;
                        particleArray[i] = particleArray[layer.ParticlesCount];
                        i--;
                    }
                    else
                    {
                        // Keeps the birth emitter tied to this particle at its current absolute
                        // position.
                        birthLayer.EmitterContexts[i].Position = particleArray[i].EmitPosition + particleArray[i].Position;
                    }
                }

                var emittercontexts = layer.EmitterContexts;
                // The limit is clamped to Capacity, so spawning never writes past the buffer.
                var emittingLimit = (uint)emitter.ParticleLimit;
                if (emittingLimit > layer.Capacity)
                    emittingLimit = layer.Capacity;

                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    // Drains pending counts without stepping the new particles. If the limit is
                    // reached, the rest of the count stays for a later frame.
                    while (emittercontexts[i].EmitParticleCount > 0 && layer.ParticlesCount < emittingLimit)
                    {
                        InitParticle(random, layer, ref emittercontexts[i].Position, ref origin, ref transform, particleArray + layer.ParticlesCount);
                        NextKeyFrame(random, layer, particleArray + layer.ParticlesCount);
                        birthLayer.AddEmitter(particleArray[layer.ParticlesCount].EmitPosition + particleArray[layer.ParticlesCount].Position);
                        layer.ParticlesCount++;
                        emittercontexts[i].EmitParticleCount--;
                    }
                }

                // EmissionRate acts as seconds per particle. With rate 0.01, carry 0.005 and 0.016
                // s elapsed, the amount is 0.021, giving two particles and a carry of 0.001.
                var rate = emitter.EmissionRate;
                if (rate > 0)
                {
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        var elapsed = (emittercontexts[i].ElapsedTime += inSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (elapsed < 0)
                            continue;
                        // A Duration of -1 means the context emits for as long as it exists.
                        if (emitter.Duration != -1 && elapsed > emitter.Duration)
                            continue;

                        var emitAmount = emittercontexts[i].EmitCount + inSeconds;
                        while (emitAmount >= rate && layer.ParticlesCount < emittingLimit)
                        {
                            emitAmount -= rate;
                            InitParticle(random, layer, ref emittercontexts[i].Position, ref origin, ref transform, particleArray + layer.ParticlesCount);
                            NextKeyFrame(random, layer, particleArray + layer.ParticlesCount);
                            // The new particle is stepped by the time left in the accumulator,
                            // which spreads spawns across the frame. NextKeyFrame's result is
                            // ignored here. If the step already expires the particle, the count is
                            // not increased, so the slot is reused.
                            if (StepParticle(emitter, particleArray + layer.ParticlesCount, emitAmount))
                            {
                                birthLayer.AddEmitter(particleArray[layer.ParticlesCount].EmitPosition + particleArray[layer.ParticlesCount].Position);
                                layer.ParticlesCount++;
                            }
                        }
                        // Only true when the limit stopped the loop; the modulo discards the
                        // backlog instead of bursting later.
                        if (emitAmount >= rate)
                            emitAmount %= rate;
                        emittercontexts[i].EmitCount = emitAmount;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false as soon as the lifetime goes negative, leaving all other fields as they
        /// were. Otherwise it integrates one step, and the caller decides between advancing the
        /// keyframe and removing the particle.
        /// </summary>
        protected unsafe bool StepParticle(Emitter description, Particle7848008* particle, float timeInSeconds)
        {
            particle->LifeTime -= timeInSeconds;
            if (particle->LifeTime < 0)
                return false;

            var x = Vector2D.Zero;

            // Radial acceleration points along the particle's offset from its spawn point, and
            // tangential acceleration is perpendicular to it. Both are skipped at the spawn point,
            // where no direction can be normalized.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radial;
                Vector2D tangent;
                Vector2D.Normalize(in particle->Position, out radial);
                tangent = new Vector2D(radial.Y, -radial.X);
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;
                x.X = radial.X + tangent.X;
                x.Y = radial.Y + tangent.Y;
            }

            x.X += description.Gravity.X;
            x.Y += description.Gravity.Y;

            // Attraction grows linearly with distance to MagneticPoint, measured in the same
            // spawn-relative coordinates as Position.
            var ttxVx = description.MagneticPoint.X - particle->Position.X;
            var ttxVy = description.MagneticPoint.Y - particle->Position.Y;
            if (ttxVx != 0 || ttxVy != 0)
            {
                x.X += ttxVx * description.MagneticForce;
                x.Y += ttxVy * description.MagneticForce;
            }

            particle->Direction.X += x.X * timeInSeconds;
            particle->Direction.Y += x.Y * timeInSeconds;

            // Damping is raised to the frame's whole milliseconds: 0.99 over 16 ms gives about
            // 0.851. Steps under 1 ms truncate to exponent 0 and get no damping.
            float viscosity = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
            particle->Direction.X *= viscosity;
            particle->Direction.Y *= viscosity;

            // Position uses the velocity already updated this step.
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Deltas are per second and were set by NextKeyFrame so each value reaches its target
            // as the lifetime runs out.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            return true;
        }

        /// <summary>
        /// Begins the segment from the current keyframe to the next. At the last keyframe it wraps
        /// to 0 if Loopback is set and there are at least two keyframes; otherwise it returns
        /// false, which ends the particle in Update.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Layer layer, Particle7848008* particle)
        {
            if (particle->KeyFrameIndex >= layer.Emitter.KeyFrames.Length - 1)
            {
                if (layer.Emitter.Loopback && layer.Emitter.KeyFrames.Length >= 2)
                    particle->KeyFrameIndex = 0;
                else
                    return false;
            }

            ParticlesFlags uf;

            // The source keyframe supplies both the segment's lifetime and the flags that pick
            // which properties change over it.
            fixed (KeyFrame* kff = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                uf = kff->UpdateFlags;
                particle->LifeTime = kff->LifeTime + kff->LifeTimeVariance * random.NextFloat();
            }

            float iLifeTime = 1 / particle->LifeTime;

            // The target keyframe is read after the increment, so the index now names the keyframe
            // being approached.
            particle->KeyFrameIndex++;
            fixed (KeyFrame* kf = &layer.Emitter.KeyFrames[particle->KeyFrameIndex])
            {
                float float2;
                if ((uf & ParticlesFlags.ColorR) != 0)
                {
                    float2 = 1 - random.NextFloat() * 2;
                    var vff0 = kf->Color.R;
                    // The delta is (target - current) / lifetime. For example, alpha 1 moving to 0
                    // over 0.5 s gives -2 per second. Unflagged properties hold steady.
                    particle->DeltaColorR = (vff0 + kf->ColorVariance.R * float2 - particle->ColorR) * iLifeTime;
                }
                else
                    particle->DeltaColorR = 0;

                if ((uf & ParticlesFlags.ColorG) != 0)
                {
                    float2 = 1 - random.NextFloat() * 2;
                    var vff1 = kf->Color.G;
                    particle->DeltaColorG = (vff1 + kf->ColorVariance.G * float2 - particle->ColorG) * iLifeTime;
                }
                else
                    particle->DeltaColorG = 0;

                if ((uf & ParticlesFlags.ColorB) != 0)
                {
                    float2 = 1 - random.NextFloat() * 2;
                    var vff2 = kf->Color.B;
                    particle->DeltaColorB = (vff2 + kf->ColorVariance.B * float2 - particle->ColorB) * iLifeTime;
                }
                else
                    particle->DeltaColorB = 0;

                if ((uf & ParticlesFlags.ColorA) != 0)
                {
                    float2 = 1 - random.NextFloat() * 2;
                    var vff3 = kf->Color.A;
                    particle->DeltaColorA = (vff3 + kf->ColorVariance.A * float2 - particle->ColorA) * iLifeTime;
                }
                else
                    particle->DeltaColorA = 0;

                if ((uf & ParticlesFlags.SizeX) != 0)
                {
                    // Size uses NextDouble cast to float, with the same 1 - 2t mapping as the
                    // other channels.
                    float2 = 1 - (float)random.NextDouble() * 2;
                    particle->DeltaSizeX = (kf->Size.X + kf->SizeVariance.X * float2 - particle->SizeX) * iLifeTime;
                }
                else
                    particle->DeltaSizeX = 0;

                if ((uf & ParticlesFlags.SizeY) != 0)
                {
                    float2 = 1 - (float)random.NextDouble() * 2;
                    particle->DeltaSizeY = (kf->Size.Y + kf->SizeVariance.Y * float2 - particle->SizeY) * iLifeTime;
                }
                else
                    particle->DeltaSizeY = 0;

                if ((uf & ParticlesFlags.Rotate) != 0)
                {
                    float2 = 1 - random.NextFloat() * 2;
                    particle->DeltaRotate = (kf->Rotate + kf->RotateVariance * float2 - particle->Rotate) * iLifeTime;
                }
                else
                    particle->DeltaRotate = 0;

                if ((uf & ParticlesFlags.Frame) != 0)
                {
                    float2 = 1 - random.NextFloat() * 2;
                    // When the frame is interpolated, FrameSpeed becomes the rate that reaches the
                    // target frame. Otherwise it reverts to the emitter's base FrameSpeed, without
                    // variance.
                    particle->FrameSpeed = (kf->Frame + kf->FrameVariance * float2 - particle->Frame) * iLifeTime;
                }
                else
                    particle->FrameSpeed = layer.Emitter.FrameSpeed;
            }
            // Returns true whenever a segment was set up.
            return true;
        }
    }
}
