/*
 * Advances and spawns the particles of one layer stored as Particle14139464 records, following the
 * same age, step, key frame and emission cycle as a plain layer with four additions. Each new
 * particle samples a pixel of the emitter's color mask image, and that tint scales its starting
 * color and every key frame color target. Rotation is interpolated between key frames like color
 * and size. When a particle finishes, Update adds an emitter context to DeathLayer seeded from the
 * particle's final state. StepParticle offsets the drawn position and size by a turbulence map
 * while the particle is inside TurbulenceArea.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1071106046 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle14139464 record, the stride Update uses when it reinterprets
        /// ParticlesData.
        /// </summary>
        public override int ParticleSize => sizeof(Particle14139464);

        /// <summary>
        /// Fills a fresh particle; delta is a fraction of the frame that places the spawn point
        /// between the context's current and previous positions. The two position jitter draws are
        /// kept in normal and reused to pick the mask pixel, so the order of draws decides both.
        /// </summary>
        protected void InitParticle(XorshiftRandom random, Emitter emitter,
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform,
            Particle14139464* particle, float delta)
        {
            var normal = new Vector2D();

            // 力場を作成する

            var mod = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * mod;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // エミッターの位置からパーティクルの位置を作成する

            var prevPos = new Vector2D();

            // EmitPosition = Position + (PrevPosition - Position) * delta, so 0 spawns at the
            // current position and 0.5 halfway back along last frame's movement.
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

            // The jittered offset goes through the transform's A, B, C, D as a 2x2 linear map with
            // no translation; Position remains relative to EmitPosition.
            particle->Position.X = transform.A * p.X + transform.B * p.Y;
            particle->Position.Y = transform.C * p.X + transform.D * p.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            mod = 1.0f - random.NextFloat() * 2.0f;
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

            // The same draws that jitter the position pick the mask pixel, so a particle placed
            // toward the right of the variance box samples toward the right of the image. Example:
            // draw 0.5 with width 64 gives column (int)(0.5 * 63) = 31; using size minus one keeps
            // a draw below 1 within the last column.
            int x = (int)(normal.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(normal.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask is read as one uint per pixel, row after row with Width pixels per row.
            uint* overlay = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
            overlay += x + y * emitter.ColorMaskImageSize.Width;
            var color = new Color();
            var sampling = new ColorF();
            color.Argb = overlay[0];
            // 0.003921569 is 1/255, scaling 0..255 channel values to 0..1.
            sampling.R = color.R * 0.003921569f;
            sampling.G = color.G * 0.003921569f;
            sampling.B = color.B * 0.003921569f;
            sampling.A = color.A * 0.003921569f;

            // 色を作成する

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            // The tint is stored on the particle because NextKeyFrame multiplies each later color
            // target by it. It scales the key frame color before the inheritance blend, so the
            // context's inherited color is not tinted; variance is added last.
            particle->ColorMaskR = sampling.R;
            particle->ColorR *= sampling.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorMaskG = sampling.G;
            particle->ColorG *= sampling.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorMaskB = sampling.B;
            particle->ColorB *= sampling.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorMaskA = sampling.A;
            particle->ColorA *= sampling.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * mod;
            particle->RenderSizeX = particle->SizeX;

            mod = 1.0f - random.NextFloat() * 2.0f;
            // Rotate starts from the first key frame; NextKeyFrame sets DeltaRotate when the
            // Rotate flag is set.
            particle->Rotate = emitter.KeyFrames[0].Rotate + emitter.KeyFrames[0].RotateVariance * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * mod;

            mod = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * mod;   
        }

        /// <summary>
        /// Runs one frame for the layer: ages and moves live particles and hands finished ones to
        /// DeathLayer, then emits bursts, then timed particles. Particles emitted this frame are
        /// stepped only by their own leftover time.
        /// </summary>
        public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, float frameTime)
        {
            float delta = frameTime * 0.001f;
            float invDelta = 1.0f / delta;

            fixed (byte* ptr = layer.ParticlesData)
            {
                var particles = (Particle14139464*)ptr;
                var deathLayer = layer.DeathLayer;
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

                            // 死亡パーティクルの作成
                            ref var newEmitter = ref deathLayer.AddEmitter();
                            // The death context is filled before the swap-removal below overwrites
                            // this slot. It starts at the particle's drawn position, including
                            // blend and turbulence offsets, and takes its velocity, color, size
                            // and life time, which the death layer's own inheritance settings and
                            // emission window can then use.
                            newEmitter.Position = particles[i].RenderPosition;
                            // PrevPosition equals Position, so position interpolation between the
                            // two has nothing to spread across on the first frame.
                            newEmitter.PrevPosition = newEmitter.Position;
                            newEmitter.Direction = particles[i].Direction;
                            newEmitter.Color.R = particles[i].ColorR;
                            newEmitter.Color.G = particles[i].ColorG;
                            newEmitter.Color.B = particles[i].ColorB;
                            newEmitter.Color.A = particles[i].ColorA;
                            newEmitter.Size.X = particles[i].SizeX;
                            // The burst size comes from the death layer's emitter, not from this
                            // particle.
                            newEmitter.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
                            newEmitter.EmitCount = 0;
                            newEmitter.LifeTime = particles[i].LifeTime;
                            // One draw per finished particle decides whether the death context
                            // emits over time. float.MinValue is the most negative float and
                            // adding a frame's seconds leaves it unchanged, so an elapsed-time
                            // window like the one in this Update never opens for that context; the
                            // burst loop here does not look at ElapsedTime.
                            newEmitter.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

                            // パーティクルを配列の末尾とスワップして削除する
                            layer.ParticlesCount--;
                            // Swap-removal keeps live particles packed at the front but changes
                            // their order.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Taking delta back lets the revisit add it again to the same age, now
                            // tested against the new target key frame, so a particle can cross
                            // several key frames in one frame.
                            particles[i].ElapsedTime -= delta;
                        }

                        // Index i is revisited either way: after removal it holds the former last
                        // particle, not yet updated this frame.
                        i--;
                    }
                }

                var emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)emitter.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = (uint)layer.Capacity;
                }

                // 初期発光を処理する

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // Bursts spawn at fraction 0, at the context's current position; whatever the
                    // particle limit blocks stays in EmitParticleCount.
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

                if (emissionSpan > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // 経過時刻
                        float emitterElapeesdTime = emitterContext.ElapsedTime += delta;
                        // Duration -1 means no limit; otherwise timed emission stops once the
                        // context is older than Duration seconds.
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
                                // EmitCount carries unspent seconds; each EmissionRate span in it
                                // yields one particle. Example: span 0.005, carried 0.002 and
                                // delta 0.016 give 0.018, so three particles are emitted with
                                // 0.013, 0.008 and 0.003 s left, and 0.003 is stored.
                                float emitCount = emitterContext.EmitCount + delta;

                                while (emitCount >= emissionSpan && layer.ParticlesCount < particleLimit)
                                {
                                    emitCount -= emissionSpan;

                                    // emitCount * invDelta is how far back in the frame the
                                    // particle was due, for example 0.008 / 0.016 = 0.5.
                                    InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * invDelta);
                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                                    // A particle whose leftover time already passes its target key
                                    // frame is not counted, so the next emission overwrites the
                                    // slot and no death context is made for it.
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emitCount))
                                    {
                                        StepParticle(emitter, &particles[layer.ParticlesCount], emitCount);
                                        layer.ParticlesCount++;
                                    }
                                }

                                // True only when the particle limit ended the loop early; spans
                                // beyond one are discarded so no backlog builds up.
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
        /// Adds timeInSeconds to the age and returns true while it is still before the start time
        /// of the key frame at KeyFrameIndex, which is the frame being approached.
        /// </summary>
        protected bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: attributes follow the rates from NextKeyFrame,
        /// motion uses explicit Euler steps on Direction, and turbulence offsets only the drawn
        /// position and size.
        /// </summary>
        protected void StepParticle(
            Emitter description,
            Particle14139464* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            // Rotate changes only through DeltaRotate, which is zero unless the previous key frame
            // set the Rotate flag.
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            var newAccel = Vector2D.Zero;
            var normal = new Vector2D();

            // Radial and tangential pushes are measured from EmitPosition and are skipped when the
            // offset is exactly zero; the tangential direction (y, -x) is the radial one turned a
            // quarter turn.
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

            // The exponent is the step length in whole milliseconds, truncated, so 16.7 ms applies
            // Viscosity^16 to the velocity.
            float viscosityCoefficient = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
            particle->Direction.X *= viscosityCoefficient;
            particle->Direction.Y *= viscosityCoefficient;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += description.Wind.X * timeInSeconds;
            particle->Position.Y += description.Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // RenderPosition was just rebuilt from EmitPosition plus Position, so this blend and
            // the turbulence offset below do not build up from step to step.
            var multiplier = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, multiplier, out particle->RenderPosition);

            // 乱れエリア内ならば

            var turbulenceUV = new Vector2D();
            // Maps the drawn position into TurbulenceArea so that inside the area both coordinates
            // fall in [0,1).
            turbulenceUV.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
            turbulenceUV.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

            if (turbulenceUV.X >= 0.0f && turbulenceUV.Y >= 0.0f &&
                turbulenceUV.X < 1.0f && turbulenceUV.Y < 1.0f)

            {
                // Turbulence fades in over TurbulenceFadeInTime seconds of age and then stays at
                // full strength; age restarts when key frames loop back.
                float multiplier_ = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (multiplier_ > 1.0f) multiplier_ = 1.0f;

                // The map is read as one byte per texel; r is taken at column U * Width and row V
                // * Height, with Width texels per row.
                var turbulence = (byte*)(void*)(IntPtr)description.TurbulenceMapImage;
                float r = turbulence[(int)(turbulenceUV.X * description.TurbulenceMapImageSize.Width) + (int)(turbulenceUV.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                float g = turbulence[(int)(turbulenceUV.Y * description.TurbulenceMapImageSize.Width) + (int)(turbulenceUV.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                r *= 0.003921569f;
                g *= 0.003921569f;

                // -1~1の空間に変換

                turbulenceUV.X = r * 2.0f - 1.0f;
                turbulenceUV.Y = g * 2.0f - 1.0f;

                // r and g, moved from 0..1 to -1..1, offset the drawn position by up to
                // TurbulenceAffectPosition times the fade factor on each axis.
                Vector2D.Multiply(in turbulenceUV, description.TurbulenceAffectPosition * multiplier_, out turbulenceUV);
                Vector2D.Add(in particle->RenderPosition, in turbulenceUV, out particle->RenderPosition);

                var sizeMul = description.TurbulenceAffectSize * multiplier_;

                // r also drives the size: a byte of 255 adds the full TurbulenceAffectSize at full
                // fade, 0 subtracts it, and the result is kept at zero or above; SizeX itself is
                // untouched.
                r = r * 2.0f - 1.0f;
                r *= sizeMul; // 拡大率を乗算する
                particle->RenderSizeX += r; // 拡大縮小を加算

                // 0未満に調整

                if (particle->RenderSizeX < 0.0f)
                {
                    particle->RenderSizeX = 0.0f;
                }
            }
        }

        /// <summary>
        /// Stores per-second rates that carry the particle to the next key frame, scaling color
        /// targets by the particle's mask tint. Returns false only at or past the last key frame
        /// when looping is not possible (Loopback off, fewer than two key frames, or LifeTime not
        /// positive).
        /// </summary>
        protected bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle14139464* particle)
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

            var frame1 = emitter.KeyFrames[particle->KeyFrameIndex];
            var updateFlags = frame1.UpdateFlags;

            // 次のキーフレームへ進む

            particle->KeyFrameIndex++;

            var frame2 = emitter.KeyFrames[particle->KeyFrameIndex];

            // One over the seconds left until the next frame starts. Example: SizeX 10, target 20,
            // next frame at 0.25 of a 4 s life, age 0.5, gives 1 / 0.5, so a rate of 20 per
            // second.
            var invDeltaTime = 1.0f / (frame2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                // Multiplying by ColorMaskR keeps the sampled tint through every key frame; for
                // example, a target of 1.0 with mask 0.5 aims at 0.5 plus variance.
                var color_ = frame2.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (color_ + frame2.ColorVariance.R * mod - particle->ColorR) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                var color_ = frame2.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (color_ + frame2.ColorVariance.G * mod - particle->ColorG) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                var color_ = frame2.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (color_ + frame2.ColorVariance.B * mod - particle->ColorB) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                var color_ = frame2.Color.A * particle->ColorMaskA;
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

            // Flags come from the frame being left; with Rotate clear, the angle holds until the
            // next key frame.
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (frame2.Rotate + frame2.RotateVariance * mod - particle->Rotate) * invDeltaTime;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                float mod = 1.0f - random.NextFloat() * 2.0f;
                particle->FrameSpeed = (frame2.Frame + frame2.FrameVariance * mod - particle->Frame) * invDeltaTime;
            }
            else
            {
                // Without the Frame flag the animation runs at a newly randomized emitter speed;
                // either branch takes exactly one draw.
                float mod = 1.0f - random.NextFloat() * 2.0f;
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * mod;
            }

            return true;
        }
    }
}
