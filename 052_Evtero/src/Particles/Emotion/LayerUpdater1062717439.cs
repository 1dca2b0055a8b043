/*
 * Advances one particle layer by one frame, with the particles stored as raw bytes in the layer's
 * ParticlesData and read as Particle5750856 structs. Update first ages each live particle.
 * ProcessLifeTime adds the frame time; while the target keyframe's start time is not yet reached,
 * StepParticle moves the particle, and once it is reached, NextKeyFrame either sets up
 * interpolation toward the following keyframe or reports that the particle dies. Each live
 * particle is mirrored by an emitter context in BirthLayer at the same index, and a dying particle
 * seeds a new context in DeathLayer, so child layers emit from particles. Update then spawns new
 * particles from this layer's own emitter contexts, first as bursts and then at a steady interval
 * placed within the frame.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// A new particle needs InitParticle, then NextKeyFrame, then StepParticle, in that order,
    /// because StepParticle reads the Delta fields that NextKeyFrame fills.
    /// </summary>
    public class LayerUpdater1062717439 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle; Update reinterprets layer.ParticlesData as an array of
        /// Particle5750856, so this must match that struct.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle5750856);
            }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter settings, the spawning emitter context and the
        /// layer transform. delta picks where along the context's last move the particle is born: 0
        /// gives the current Position, 1 gives PrevPosition. Each variance uses v3 = 1 - 2r, which
        /// maps a random r of 0..1 to +1..-1, so base 10 with variance 2 yields 8..12. Only
        /// keyframe 0 values are read here; NextKeyFrame sets the rates afterwards.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D rand = default, temp;
            float v3 = (1 - (random.NextFloat() * 2));

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v3;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D deltaPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta, e.g. Position (10,0),
            // PrevPosition (0,0) and delta 0.25 give (7.5,0).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);
            
            // The offset comes from the emission shape, plus uniform jitter of ±PositionVariance
            // per axis and the emitter position relative to origin, all before the transform.
            emitter.Function.Function(random, emitter, out temp);
            rand.X = random.NextFloat();
            temp.X += (rand.X * 2 - 1) * emitter.PositionVariance.X;
            temp.X += emitter.EmitterPosition.X - origin.X;
            rand.Y = random.NextFloat();
            temp.Y += (rand.Y * 2 - 1) * emitter.PositionVariance.Y;
            temp.Y += emitter.EmitterPosition.Y - origin.Y;
            
            // Only the 2x2 part of transform is applied, so the offset is rotated and scaled but
            // not translated; Position stays relative to EmitPosition, and RenderPosition is their
            // sum.
            particle->Position.X = transform.A * temp.X + transform.B * temp.Y;
            particle->Position.Y = transform.C * temp.X + transform.D * temp.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            v3 = 1 - (random.NextFloat() * 2);
            float c, s;
            // Angle is in degrees; the unit vector (cos, sin) is transformed like the offset so
            // the direction follows the layer's rotation, then scaled by the randomized speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v3), out c, out s);

            particle->Direction.X = transform.A * c + transform.B * s;
            particle->Direction.Y = transform.C * c + transform.D * s;

            v3 = 1 - (random.NextFloat() * 2);
            float v19 = emitter.Speed + emitter.SpeedVariance * v3;

            particle->Direction.X *= v19;
            particle->Direction.Y *= v19;

            v3 = 1 - (random.NextFloat() * 2);
            // Radial and tangential acceleration are fixed per particle here; StepParticle applies
            // them relative to the particle's offset from EmitPosition.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v3;
            v3 = 1 - (random.NextFloat() * 2);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v3;
            
            // The inherited share of the context's velocity is added after the speed scale, so
            // Speed does not multiply it; SpeedInheritance 0 ignores the context.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            v3 = 1 - (random.NextFloat() * 2);
            // Each channel is a lerp from keyframe 0 toward the context's value by
            // ColorInheritance, then jittered: key 1.0, context 0.2 and inheritance 0.25 give 0.8
            // before variance.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * v3;

            v3 = 1 - (random.NextFloat() * 2);
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * v3;

            v3 = 1 - (random.NextFloat() * 2);
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * v3;

            v3 = 1 - (random.NextFloat() * 2);
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * v3;

            v3 = 1 - (random.NextFloat() * 2);
            // Only the X size is tracked; RenderSizeX is rebuilt from SizeX on every step, with
            // turbulence added.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * v3;
            particle->RenderSizeX = particle->SizeX;

            v3 = 1 - (random.NextFloat() * 2);
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * v3;
            
            v3 = 1 - (random.NextFloat() * 2);
            // NextKeyFrame later either aims Frame at the next keyframe or redraws FrameSpeed from
            // the emitter.
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * v3;

            v3 = 1 - (random.NextFloat() * 2);
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v3;
        }

        /// <summary>
        /// frameTime is in milliseconds. The three passes keep their order: aging comes first so
        /// dead particles free their slots and the birth-layer contexts are current, then burst
        /// emission, then rate emission, both capped by particleLimit.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // e.g. frameTime 16 gives 0.016 s and a framesPerSecond of 62.5, which turns leftover
            // seconds into a fraction of a frame.
            float secondsPerFrame = frameTime * 0.001f;
            float framesPerSecond = 1f / secondsPerFrame;

            // Pinning the byte array keeps the pointer valid for the whole update; all particle
            // access below goes through it.
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)particlesPtr;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                Emitter emitter = layer.Emitter;

                for (int i1 = 0; i1 < layer.ParticlesCount; i1++)
                {
                    // ProcessLifeTime adds the frame time first; true means the particle has not
                    // yet reached its target keyframe, so it only steps.
                    if (ProcessLifeTime(particles + i1, emitter.KeyFrames, secondsPerFrame))
                    {
                        StepParticle(emitter, particles + i1, secondsPerFrame);
                    }
                    else
                    {
                        // The keyframe boundary was crossed; false means there is no next keyframe
                        // and no loop, so the particle dies.
                        if (!NextKeyFrame(random, emitter, particles + i1))
                        {
                            // The dead particle's birth-layer context is dropped, and a
                            // death-layer context is seeded from its final state so that layer
                            // emits where the particle ended. PrevPosition equals Position, so its
                            // first sub-frame placement has no spread.
                            birthLayer.RemoveEmitter(i1);
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i1].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i1].Direction;
                            emitterContext.Color.R = particles[i1].ColorR;
                            emitterContext.Color.G = particles[i1].ColorG;
                            emitterContext.Color.B = particles[i1].ColorB;
                            emitterContext.Color.A = particles[i1].ColorA;
                            emitterContext.Size.X = particles[i1].SizeX;
                            emitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particles[i1].LifeTime;
                            // With probability EmitProbability the context starts at 0. Otherwise
                            // it starts at float.MinValue, which adding frame times cannot raise,
                            // so it stays below any non-negative emission window and never emits
                            // by rate; its burst count still applies.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0f : float.MinValue;
                            // Swap-remove: the last particle moves into slot i1, so order is not
                            // kept, and the i1-- below processes the moved particle in this same
                            // pass.
                            layer.ParticlesCount--;
                            particles[i1] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time ProcessLifeTime just added, so reprocessing this
                            // index adds it again and tests it against the new keyframe; several
                            // keyframes can be passed in one frame this way.
                            particles[i1].ElapsedTime -= secondsPerFrame;
                        }

                        // Revisits the same index, which now holds either this particle at its
                        // next keyframe stage or the particle swapped in from the end.
                        i1--;
                        continue;
                    }

                    // Birth-layer contexts are read by particle index, so they must stay paired
                    // one-to-one with particles. The copy lets child emitters follow the particle,
                    // and PrevPosition keeps last frame's spot for sub-frame placement.
                    ref EmitterContext emitterInfo = ref birthLayer.EmitterContexts[i1];

                    emitterInfo.PrevPosition = emitterInfo.Position;
                    emitterInfo.Position = particles[i1].RenderPosition;
                    emitterInfo.Direction = particles[i1].Direction;
                    emitterInfo.Color.R = particles[i1].ColorR;
                    emitterInfo.Color.G = particles[i1].ColorG;
                    emitterInfo.Color.B = particles[i1].ColorB;
                    emitterInfo.Color.A = particles[i1].ColorA;
                    emitterInfo.Size.X = particles[i1].SizeX;
                }

                var emitterContexts = layer.EmitterContexts;

                // The emitter's limit is also capped at the layer's capacity, because new
                // particles are written at particles + ParticlesCount.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                for (int i1 = 0; i1 < layer.EmittersCount; i1++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i1];
                    
                    // Burst pass: each context releases its remaining EmitParticleCount at once,
                    // all at its current position (delta 0). Whatever the limit holds back stays
                    // in EmitParticleCount and is tried again next frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, emitter, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, 0f);
                        // The return value is not checked here; the particle is added either way.
                        NextKeyFrame(random, emitter, particles + layer.ParticlesCount);
                        // Each new particle gets a paired birth-layer context at the matching
                        // index, which starts with InitialParticleCount for its own burst.
                        ref EmitterContext emitterInfo = ref birthLayer.AddEmitter();
                        emitterInfo.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterInfo.PrevPosition = emitterInfo.Position;
                        emitterInfo.Direction = particles[layer.ParticlesCount].Direction;
                        emitterInfo.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterInfo.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterInfo.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterInfo.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterInfo.Size.X = particles[layer.ParticlesCount].SizeX;
                        emitterInfo.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                        emitterInfo.EmitCount = 0.0f;
                        emitterInfo.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterInfo.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // EmissionRate acts as the interval in seconds between particles: EmitCount
                // accumulates seconds and each particle spends one interval. A value of zero or
                // less skips this pass.
                float emissionRate = emitter.EmissionRate;

                if (emissionRate > 0)
                {
                    for (int i1 = 0; i1 < layer.EmittersCount; i1++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i1];
                        float elapsedTime = emitterContext.ElapsedTime += secondsPerFrame;
                        // Duration -1 lets the context emit for as long as the window allows;
                        // otherwise it stops once its ElapsedTime passes Duration.
                        if (emitter.Duration == -1f || elapsedTime <= emitter.Duration)
                        {
                            // The window is a fraction of the context's lifetime, e.g. LifeTime 2
                            // s with 0.25 and 0.75 emits from 0.5 s up to 1.5 s.
                            float emissionTimeStart = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float emissionTimeEnd = emitter.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime >= emissionTimeStart && emitterContext.ElapsedTime < emissionTimeEnd)
                            {
                                float emitCount = emitterContext.EmitCount + secondsPerFrame;
                                // Example: secondsPerFrame 0.016, EmissionRate 0.005 and EmitCount
                                // 0 give emitCount 0.016. Three particles spawn with leftovers
                                // 0.011, 0.006 and 0.001, i.e. deltas 0.6875, 0.375 and 0.0625, so
                                // earlier births sit nearer PrevPosition. The final 0.001 carries
                                // over.
                                while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                                {
                                    emitCount -= emissionRate;
                                    // The leftover is how long ago within this frame the particle
                                    // was born; below, it is also aged and stepped by that amount,
                                    // so the particles do not bunch at the spawn point.
                                    InitParticle(random, emitter, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitCount * framesPerSecond); //defer particle exastance for the 1 frame.
                                    NextKeyFrame(random, emitter, particles + layer.ParticlesCount);
                                    // If the leftover already reaches the first target keyframe,
                                    // ParticlesCount is not incremented and the next spawn
                                    // overwrites the slot.
                                    if (ProcessLifeTime(particles + layer.ParticlesCount, emitter.KeyFrames, emitCount))
                                    {
                                        ref EmitterContext emitterInfo = ref birthLayer.AddEmitter();
                                        // PrevPosition is taken before the catch-up step and
                                        // Position after it, so the child context's first move
                                        // spans that step.
                                        emitterInfo.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                        StepParticle(emitter, particles + layer.ParticlesCount, emitCount);
                                        emitterInfo.Position = particles[layer.ParticlesCount].RenderPosition;
                                        emitterInfo.Direction = particles[layer.ParticlesCount].Direction;
                                        emitterInfo.Color.R = particles[layer.ParticlesCount].ColorR;
                                        emitterInfo.Color.G = particles[layer.ParticlesCount].ColorG;
                                        emitterInfo.Color.B = particles[layer.ParticlesCount].ColorB;
                                        emitterInfo.Color.A = particles[layer.ParticlesCount].ColorA;
                                        emitterInfo.Size.X = particles[layer.ParticlesCount].SizeX;
                                        emitterInfo.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
                                        // The child's rate accumulator starts at this leftover
                                        // minus one frame time.
                                        emitterInfo.EmitCount = emitCount - secondsPerFrame;
                                        emitterInfo.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                        emitterInfo.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;
                                        layer.ParticlesCount++;
                                    }
                                }

                                // This holds only when the particle limit stopped the loop; the
                                // modulo drops the backlog, so a full layer does not release a
                                // flood later, e.g. 0.023 % 0.005 = 0.003.
                                if (emitCount >= emissionRate)
                                {
                                    emitCount %= emissionRate;
                                }

                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before the start of the keyframe at
        /// KeyFrameIndex, its target as set by NextKeyFrame. Start times are fractions of LifeTime,
        /// e.g. 0.5 × 2 s = 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Advances one particle by timeInSeconds using the per-second rates from NextKeyFrame and
        /// explicit Euler steps. RenderPosition and RenderSizeX are rebuilt from Position and SizeX
        /// on every call, so the blend and turbulence offsets added here never accumulate across
        /// frames.
        /// </summary>
        protected unsafe void StepParticle(Emitter description, Particle5750856* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D gravity = Vector2D.Zero, magnetic, air;
            
            // Radial and tangential pulls need a direction from EmitPosition; at the emit point
            // itself there is none, since a zero vector has no normal, so they are skipped.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D normal = default;
                Vector2D.Normalize(in particle->Position, out normal);

                float radial1 = normal.X * particle->RadialAccel, radial2 = normal.Y * particle->RadialAccel;
                // (ny, -nx) is the normal turned a quarter turn, so TangentialAccel pushes around
                // EmitPosition while RadialAccel pushes away from it (a negative value pulls in).
                float tangential1 = normal.Y * particle->TangentialAccel, tangential2 = -normal.X * particle->TangentialAccel;

                gravity.X = radial1 + tangential1;
                gravity.Y = radial2 + tangential2;
            }

            gravity.X += description.Gravity.X;
            gravity.Y += description.Gravity.Y;

            // Pull toward MagneticPoint in proportion to distance; MagneticPoint - EmitPosition -
            // Position is that point minus the particle's unblended position.
            magnetic.X = ((description.MagneticPoint.X - particle->EmitPosition.X) - particle->Position.X) * description.MagneticForce;
            magnetic.Y = ((description.MagneticPoint.Y - particle->EmitPosition.Y) - particle->Position.Y) * description.MagneticForce;

            gravity.X += magnetic.X;
            gravity.Y += magnetic.Y;

            // Air resistance opposes the current velocity in proportion to it.
            air.X = -particle->Direction.X * description.AirResistance;
            air.Y = -particle->Direction.Y * description.AirResistance;

            gravity.X += air.X;
            gravity.Y += air.Y;

            particle->Direction.X += (gravity.X) * timeInSeconds;
            particle->Direction.Y += (gravity.Y) * timeInSeconds;

            // Viscosity is raised to the whole number of milliseconds, truncated: 0.016 s gives
            // 16, and 0.99^16 ≈ 0.85; a step under 1 ms gives exponent 0 and no damping.
            float value = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));

            particle->Direction.X *= value;
            particle->Direction.Y *= value;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and is not stored in Direction, so drag and
            // viscosity do not act on it.
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend factor grows with age: ElapsedTime 1 s of LifeTime 2 s with multiplier 1
            // gives 0.5, which moves RenderPosition toward BlendPosition by that factor.
            float blendTimeIndex = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, blendTimeIndex, out particle->RenderPosition);

            Vector2D turbulenceSamplePosition;
            // Maps RenderPosition into the turbulence area as 0..1 per axis; outside that unit
            // square no turbulence applies.
            turbulenceSamplePosition.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulenceSamplePosition.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (turbulenceSamplePosition.X >= 0 && turbulenceSamplePosition.Y >= 0 && turbulenceSamplePosition.X < 1f && turbulenceSamplePosition.Y < 1f)
            {
                // Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age,
                // then stays at full strength.
                float turbulenceImageBlend = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (turbulenceImageBlend > 1)
                {
                    turbulenceImageBlend = 1;
                }
                
                IntPtr image = (IntPtr)description.TurbulenceMapImage; 
                unsafe
                {
                    byte* pixels = (byte*)(void*)image;
                    // The map is indexed as one byte per pixel in rows of Width; the second sample
                    // reads with the two normalized coordinates swapped.
                    float r = pixels[(int)(turbulenceSamplePosition.X * description.TurbulenceMapImageSize.Width) + ((int)(turbulenceSamplePosition.Y * description.TurbulenceMapImageSize.Height)) * description.TurbulenceMapImageSize.Width];
                    float g = pixels[(int)(turbulenceSamplePosition.Y * description.TurbulenceMapImageSize.Width) + ((int)(turbulenceSamplePosition.X * description.TurbulenceMapImageSize.Height)) * description.TurbulenceMapImageSize.Width];
                    // Byte values become offsets from -1 to 1 (0 gives -1, 255 gives 1), scaled by
                    // TurbulenceAffectPosition and the fade.
                    r *= 1 / 255f;
                    g *= 1 / 255f;
                    turbulenceSamplePosition.X = r * 2 - 1;
                    turbulenceSamplePosition.Y = g * 2 - 1;
                    Vector2D.Multiply(in turbulenceSamplePosition, description.TurbulenceAffectPosition * turbulenceImageBlend, out turbulenceSamplePosition);
                    Vector2D.Add(in particle->RenderPosition, in turbulenceSamplePosition, out particle->RenderPosition);

                    float turbulenceAffectSize = description.TurbulenceAffectSize * turbulenceImageBlend;

                    // The first sample also drives size, with its 0..1 value remapped to -1..1;
                    // RenderSizeX is clamped at 0, so a strong negative sample cannot give a
                    // negative size.
                    r = r * 2 - 1;
                    r *= turbulenceAffectSize;

                    particle->RenderSizeX += r;
                    if (particle->RenderSizeX < 0)
                    {
                        particle->RenderSizeX = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the particle on to its next keyframe and sets per-second rates so each enabled
        /// channel reaches that keyframe's value, with fresh variance, exactly at its start time.
        /// The flags of the keyframe being left choose which channels move; the others get rate 0
        /// and hold still.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5750856* particle)
        {
            // The particle is on the last keyframe and has nothing to blend toward. Without
            // Loopback, or with no lifetime, it dies: false tells the caller to remove it.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // Loopback restarts the lifetime at keyframe 0; the increment below then targets
                // keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 oldKeyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];

            ParticlesFlags flags = oldKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            
            ref KeyFrame2 keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
                    
            // Reciprocal of the seconds left until the target keyframe: StartTimePercent 0.5,
            // LifeTime 2 and ElapsedTime 0.2 give 1/0.8 = 1.25, so a colour going from 0.2 to 1.0
            // gets a DeltaColorR of 1.0 per second.
            float timeDelta = 1 / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float v3;
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                v3 = 1 - (random.NextFloat() * 2);
                float v15 = keyFrame.Color.R;
                particle->DeltaColorR = (v15 + keyFrame.ColorVariance.R * v3 - particle->ColorR) * timeDelta;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                v3 = 1 - (random.NextFloat() * 2);
                float v17 = keyFrame.Color.G;
                particle->DeltaColorG = (v17 + keyFrame.ColorVariance.G * v3 - particle->ColorG) * timeDelta;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                v3 = 1 - (random.NextFloat() * 2);
                float v24 = keyFrame.Color.B;
                particle->DeltaColorB = (v24 + keyFrame.ColorVariance.B * v3 - particle->ColorB) * timeDelta;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                v3 = 1 - (random.NextFloat() * 2);
                float v27 = keyFrame.Color.A;
                particle->DeltaColorA = (v27 + keyFrame.ColorVariance.A * v3 - particle->ColorA) * timeDelta;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                v3 = 1 - (random.NextFloat() * 2);
                float v30 = keyFrame.Size.X;
                particle->DeltaSizeX = (v30 + keyFrame.SizeVariance.X * v3 - particle->SizeX) * timeDelta;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                v3 = 1 - (random.NextFloat() * 2);
                particle->DeltaRotate = (keyFrame.Rotate + keyFrame.RotateVariance * v3 - particle->Rotate) * timeDelta;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // This is drawn before the flag test, so the random sequence advances by one draw
            // either way. Without the Frame flag, FrameSpeed is redrawn from the emitter's base
            // and variance instead of being aimed at a target frame.
            v3 = 1 - (random.NextFloat() * 2);
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * v3 - particle->Frame) * timeDelta;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v3;
            }

            return true;
        }
    }
}
