/*
 * Advances and spawns the particles of one layer, stored as Particle5488712 records packed in the
 * layer's byte buffer. Update first walks the live particles. ProcessLifeTime ages each one and
 * reports whether its target key frame is still ahead. StepParticle integrates forces and the
 * per-second attribute rates, and NextKeyFrame sets new rates or reports that the particle is
 * finished; finished particles are removed by moving the last one into their slot. Each emitter
 * context then spends its pending burst and, inside its emission window, emits one particle per
 * EmissionRate seconds, each placed by InitParticle and aged by its leftover time.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1045678076 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle5488712 record; Update reinterprets ParticlesData as a packed
        /// array with this stride.
        /// </summary>
        public override int ParticleSize => sizeof(Particle5488712);

        /// <summary>
        /// Fills a fresh particle from the emitter settings and the emitting context. delta is a
        /// fraction of the frame, not seconds: it only places the spawn point between the context's
        /// current and previous positions. Each attribute takes its own draw from the shared
        /// generator, so adding or reordering draws changes every later random result.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Emitter emitter,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle5488712* particle, float delta)
        {
            var normal = new Vector2D();

            // 力場を作成する

            var mod = 1.0f - random.NextFloat() * 2.0f;
            // mod = 1 - 2r turns a draw r in [0,1) into a factor in (-1,1], so the life time lands
            // within LifeTimeVariance of LifeTime on either side; every variance below uses the
            // same pattern.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * mod;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // エミッターの位置からパーティクルの位置を作成する

            var prevPos = new Vector2D();

            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 the
            // particle starts at the current position; with 0.25 it starts a quarter of the way
            // back toward last frame's position, spreading one frame's emissions along the path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPos);
            Vector2D.Multiply(in prevPos, delta, out prevPos);
            Vector2D.Add(in emitterContext.Position, in prevPos, out particle->EmitPosition);

            emitter.Function.Function(random, emitter, out Vector2D p);

            normal.X = random.NextFloat();
            p.X += (normal.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            p.X += emitter.EmitterPosition.X - origin.X;

            normal.Y = random.NextFloat();
            p.Y += (normal.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            p.Y += emitter.EmitterPosition.Y - origin.Y;

            // p goes through the transform's A, B, C, D as a 2x2 linear map with no translation
            // term; Position stays an offset from EmitPosition, and RenderPosition is EmitPosition
            // plus Position.
            particle->Position.X = transform.A * p.X + transform.B * p.Y;
            particle->Position.Y = transform.C * p.X + transform.D * p.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            mod = 1.0f - random.NextFloat() * 2.0f;
            // Angle is in degrees. The unit direction goes through the same 2x2 map as the
            // position and is then scaled by the randomized speed, so Direction holds a velocity
            // in units per second; the context's inherited Direction is added afterwards,
            // untransformed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * mod), out float cos, out float sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            mod = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * mod;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * mod;

            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // 色を作成する

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // Inheritance blends the first key frame's value with the context's: key R 1.0,
            // context R 0.2 and ColorInheritance 0.25 give 1.0 * 0.75 + 0.2 * 0.25 = 0.8. Variance
            // is added after the blend, so inheritance does not scale it.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * mod;
            particle->RenderSizeX = particle->SizeX;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * mod;   
        }

        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds, so 16 ms gives delta 0.016 s; invDelta turns leftover
            // emission time back into a fraction of the frame.
            float delta = frameTime * 0.001f;
            float invDelta = 1.0f / delta;

            fixed (byte* ptr = layer.ParticlesData)
            {
                var particles = (Particle5488712*)ptr;
                var emitter = layer.Emitter;

                // パーティクルを更新する

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, delta))
                    {
                        // パーティクルの更新
                        StepParticle(emitter, &particles[i], delta);
                    }
                    else
                    {
                        // 処理を終了しているキーフレームならば次のキーフレームを適用する
                        if (!NextKeyFrame(random, emitter, &particles[i]))
                        {
                            // キーフレームがすでにないならば終了したパーティクルとして処理する

                            // パーティクルを配列の末尾とスワップして削除する
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking delta back means that reprocessing the same particle adds it
                            // once more and lands on the same age, now checked against the next
                            // key frame; one particle can pass several key frames in a single
                            // frame this way.
                            particles[i].ElapsedTime -= delta;
                        }

                        // Both branches revisit index i: after removal it holds the former last
                        // particle, not yet updated this frame, and after a key frame change the
                        // same particle is checked again.
                        i--;
                    }
                }

                var emitterContexts = layer.EmitterContexts;
                // Capping ParticleLimit by Capacity keeps every new particle written below that
                // count in the buffer.
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                // 初期発光を処理する

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Bursts are spent at fraction 0, so these particles start at the context's
                    // current position; if the limit stops the loop, the rest stays in
                    // EmitParticleCount for later frames.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // エミッターを更新する

                float emissionSpan = emitter.EmissionRate;

                // EmissionRate is the span in seconds per particle; at zero or below, timed
                // emission is skipped and the contexts' ElapsedTime is not advanced.
                if (emissionSpan > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // 経過時刻
                        float emitterElapeesdTime = emitterContext.ElapsedTime += delta;
                        if (emitter.Duration == -1.0f || emitterElapeesdTime <= emitter.Duration)
                        {
                            // 発光開始時刻
                            float emissionStartTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            // 発光終了時刻
                            float emissionEndTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            // 発光時刻
                            if (emitterContext.ElapsedTime >= emissionStartTime &&
                                emitterContext.ElapsedTime < emissionEndTime)
                            {
                                // EmitCount carries unspent seconds between frames. Example: span
                                // 0.01, carried 0.004 and delta 0.016 give 0.02; the loop emits
                                // one particle with 0.01 left (fraction 0.625, stepped 0.01 s),
                                // then one with 0 left, and stores 0.
                                float emitCount = emitterContext.EmitCount + delta;

                                while (emitCount >= emissionSpan && layer.ParticlesCount < particleLimit)
                                {
                                    emitCount -= emissionSpan;

                                    InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * invDelta);
                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                                    // The particle is aged and moved by its own leftover time, so
                                    // earlier-due particles are ahead of later ones. If that time
                                    // already passes its target key frame, ParticlesCount is not
                                    // incremented and the next emission reuses the slot.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emitCount))
                                    {
                                        StepParticle(emitter, &particles[layer.ParticlesCount], emitCount);
                                        layer.ParticlesCount++;
                                    }
                                }

                                // True only when the particle limit ended the loop early; whole
                                // spans beyond one are dropped so a backlog does not burst out
                                // later, for example 0.035 with span 0.01 becomes 0.005.
                                if (emitCount >= emissionSpan)
                                {
                                    emitCount %= emissionSpan;
                                }

                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds timeInSeconds to the particle's age and returns true while the age is still before
        /// the start of the key frame at KeyFrameIndex, the frame being interpolated toward.
        /// Example: LifeTime 2 and StartTimePercent 0.5 give true until the age reaches 1.0 s.
        /// </summary>
        protected bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void StepParticle(
            Emitter description,
            Particle5488712* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            var newAccel = Vector2D.Zero;
            var normal = new Vector2D();

            // Radial and tangential pushes need a direction away from EmitPosition, so they are
            // skipped when the offset is exactly zero.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D.Normalize(in particle->Position, out normal);

                var normal_ = new Vector2D(normal.Y, -normal.X);
                Vector2D.Multiply(in normal, particle->RadialAccel, out normal);
                Vector2D.Multiply(in normal_, particle->TangentialAccel, out normal_);
                newAccel.X = normal.X + normal_.X;
                newAccel.Y = normal.Y + normal_.Y;
            }

            newAccel.X += description.Gravity.X;
            newAccel.Y += description.Gravity.Y;

            var mgnPoint = new Vector2D();
            mgnPoint.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
            mgnPoint.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;

            Vector2D.Add(in newAccel, in mgnPoint, out newAccel);

            var aeAccel = new Vector2D();
            aeAccel.X = -particle->Direction.X * description.AirResistance;
            aeAccel.Y = -particle->Direction.Y * description.AirResistance;

            Vector2D.Add(in newAccel, in aeAccel, out newAccel);

            particle->Direction.X += newAccel.X * timeInSeconds;
            particle->Direction.Y += newAccel.Y * timeInSeconds;

            // Viscosity is raised to the step length in whole milliseconds, truncated: Viscosity
            // 0.99 over 16.7 ms uses 0.99^16, about 0.85, as the velocity scale.
            float viscosityCoefficient = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
            particle->Direction.X *= viscosityCoefficient;
            particle->Direction.Y *= viscosityCoefficient;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // RenderPosition is rebuilt from EmitPosition plus Position first, so the pull toward
            // BlendPosition does not compound across steps; its factor is the age over LifeTime
            // times BlendAlphaMultiplier, and the age restarts at zero when key frames loop back.
            var multiplier = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, multiplier, out particle->RenderPosition);
        }

        /// <summary>
        /// Stores per-second rates that carry the particle from its current values to the next key
        /// frame. Returns false only at or past the last key frame when looping is not possible
        /// (Loopback off, fewer than two key frames, or LifeTime not positive), leaving the
        /// particle unchanged.
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle5488712* particle)
        {
            // キーフレームがすでにないならば終了

            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (emitter.Loopback && emitter.KeyFrames.Length >= 2 && particle->LifeTime > 0.0f)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0.0f;
                }
                else
                {
                    return false;
                }
            }

            // 次のキーフレームへ進む

            var frame1 = emitter.KeyFrames[particle->KeyFrameIndex];
            // Flags come from the frame being left, so each key frame decides which attributes
            // change on the way to the next one.
            var updateFlags = frame1.UpdateFlags;

            particle->KeyFrameIndex++;

            var frame2 = emitter.KeyFrames[particle->KeyFrameIndex];

            // invDeltaTime is one over the seconds left until the next frame starts, so (target -
            // current) * invDeltaTime reaches the target just then. Example: ColorA 1, target 0,
            // next frame at 0.5 of a 2 s life, age 0, gives a rate of -1 per second.
            var invDeltaTime = 1.0f / (frame2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                var color_ = frame2.Color.R;
                particle->DeltaColorR = (color_ + frame2.ColorVariance.R * mod - particle->ColorR) * invDeltaTime;
            }
            else
            {
                // With the flag clear the rate is zero, so the value holds until the next key
                // frame.
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                var color_ = frame2.Color.G;
                particle->DeltaColorG = (color_ + frame2.ColorVariance.G * mod - particle->ColorG) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                var color_ = frame2.Color.B;
                particle->DeltaColorB = (color_ + frame2.ColorVariance.B * mod - particle->ColorB) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                var color_ = frame2.Color.A;
                particle->DeltaColorA = (color_ + frame2.ColorVariance.A * mod - particle->ColorA) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (frame2.Size.X + frame2.SizeVariance.X * mod - particle->SizeX) * invDeltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // This draw is taken whichever branch runs, so the generator's sequence does not
            // depend on the Frame flag.
            float mod2 = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (frame2.Frame + frame2.FrameVariance * mod2 - particle->Frame) * invDeltaTime;
            }
            else
            {
                // Without the Frame flag the animation runs at a newly randomized emitter speed
                // instead of aiming at the key frame's value.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * mod2;
            }

            return true;
        }
    }
}
