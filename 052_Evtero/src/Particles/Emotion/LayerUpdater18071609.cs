/*
 * Simulates particles that walk through an emitter's key frames, with color and size changing
 * linearly between them, while moving along a velocity and being pushed by a turbulence byte map.
 * Each live particle mirrors its state into an EmitterContext of the BirthLayer at the same index,
 * so that layer can emit from it. Update first advances existing particles, removing or re-keying
 * those whose segment ended, and refreshes those contexts. It then walks this layer's own
 * EmitterContexts to spawn new particles at fixed intervals, each one also appending a context to
 * the birth layer. InitParticle seeds a particle, NextKeyFrame computes per-second deltas toward
 * the next key frame, ProcessLifeTime advances time and reports whether the current segment still
 * runs, and StepParticle applies the deltas.
 */
namespace Evtero.Particles.Emotion
{
    using System;
    using Evtero.Utils;
    using Evtero.Graphics.Batching;

    public class LayerUpdater18071609 : LayerUpdater
    {
        /// <summary>
        /// This is the byte size of one particle record; ParticlesData is read as an array of
        /// these.
        /// </summary>
        public override unsafe int ParticleSize { get { return sizeof(Particle1294344); } }
        /// <summary>
        /// Initialise new particle.
        /// </summary>
        /// <param name="random"></param>
        /// <param name="emitter"></param>
        /// <param name="emitterContext"></param>
        /// <param name="origin"></param>
        /// <param name="transform"></param>
        /// <param name="particle">Particle's data pointer.</param>
        /// <param name="delta"></param>
        protected unsafe void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1294344* particle, float delta)
        {
            // 1 - 2r maps the random value to roughly -1..1. For example, LifeTime 2, variance 0.5
            // and r 0.25 give 2 + 0.5 * 0.5 = 2.25 seconds.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * (1f - random.NextFloat() * 2f);
            // Index 0 and zero time mean the NextKeyFrame call that follows each birth sets deltas
            // from key frame 0 toward key frame 1.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;

            Vector2D temp = new Vector2D();
            Vector2D position;

            // Срадняя позиция между текущем и предыдущим кадрами эмиттера
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
            // delta is a 0..1 fraction of the frame: 0 keeps the current emitter position and 1
            // reaches the previous one. This spreads births from one frame along the emitter's
            // path.
            Vector2D.Multiply(in temp, delta, out temp);
            Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

            // Расчет позиции эмиттащии частиц и ее вариаций
            emitter.Function.Function(random, emitter, out position);
            temp.X = random.NextFloat();
            position.X += (temp.X * 2f - 1f) * emitter.PositionVariance.X;
            // The offset is taken relative to origin. Only the 2x2 part of transform is applied
            // below; the translation comes in through EmitPosition.
            position.X += emitter.EmitterPosition.X - origin.X;
            temp.Y = random.NextFloat();
            position.Y += (temp.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            // Position is an offset from EmitPosition that StepParticle integrates; RenderPosition
            // is always rebuilt from the two.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Расчет вектора направления и его вариацию
            float _dir = 1f - random.NextFloat() * 2f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * _dir), out float cos, out float sin);
            // The unit direction at Angle ± AngleVariance degrees is rotated by the transform,
            // then scaled by speed into a velocity.
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            // Расчет скорости частиц и ее вариации
            _dir = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * _dir;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            // Расчет базового состояния цвета частицы
            // Red
            _dir = 1f - random.NextFloat() * 2f;
            // The starting color comes from key frame 0 plus a random variance, so KeyFrames must
            // hold at least one entry.
            particle->ColorR = emitter.KeyFrames[0].Color.R;
            particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * _dir;
            // Green
            _dir = 1f - random.NextFloat() * 2f;
            particle->ColorG = emitter.KeyFrames[0].Color.G;
            particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * _dir;
            // Blue
            _dir = 1f - random.NextFloat() * 2f;
            particle->ColorB = emitter.KeyFrames[0].Color.B;
            particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * _dir;
            // Alpha
            _dir = 1f - random.NextFloat() * 2f;
            particle->ColorA = emitter.KeyFrames[0].Color.A;
            particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * _dir;
            // Расчет базового состояния пространственных размеров частицы
            // SizeX
            _dir = 1f - random.NextFloat() * 2f;
            // Only the X size is tracked; StepParticle copies it into RenderSizeX.
            particle->SizeX = emitter.KeyFrames[0].Size.X;
            particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * _dir;
        }

        /// <inheritdoc />
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime)
        {
            // frameTime is in milliseconds; for example, 16 gives deltaTime 0.016 s and
            // invDeltaTime 62.5.
            float deltaTime = frameTime * 0.001f;     // frameTime in Second Units
            float invDeltaTime = 1f / deltaTime;
            fixed (byte* particleArray = layer.ParticlesData)
            {
                Particle1294344* particles = (Particle1294344*)particleArray;
                // The birth layer's EmitterContexts are kept index-parallel to this layer's
                // particles, removed and refreshed at the same i.
                Layer emitLayer = layer.BirthLayer;
                Emitter emitter = layer.Emitter;

                // ParticlesCount is re-read on every pass because removals shrink it inside the
                // loop.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], emitter.KeyFrames, deltaTime))
                    {
                        StepParticle(emitter, &particles[i], deltaTime);
                    }
                    else
                    {
                        // The current segment ended, so the particle either moves on to the next
                        // key frame or is removed.
                        if (NextKeyFrame(random, emitter, &particles[i]) == false)
                        {
                            // destroy
                            emitLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The frame time is taken back because the revisit calls
                            // ProcessLifeTime again, which adds it once more. The net time is
                            // therefore not counted twice.
                            particles[i].ElapsedTime -= deltaTime;
                        }
                        // Процесс обработки жизненного цикла текущей ветки частицы. Живучести
                        // не должно светить всем кому не попадя. По этому нужно обработать текущую
                        // и встать в ожидание до следующего цикла.
                        i--;
                        continue;
                    }

                    // Обновить контекст эмиттера
                    ref EmitterContext emitterContext = ref emitLayer.EmitterContexts[i];
                    // PrevPosition keeps last frame's position; InitParticle interpolates between
                    // it and Position when the birth layer emits from this context.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;
                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;
                    emitterContext.Size.X = particles[i].SizeX;
                }

                // New births are driven by this layer's own contexts, not by the birth layer's.
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint maxParticles = (uint)emitter.ParticleLimit;
                // The emitter's particle limit is clamped to the layer's capacity, so births never
                // write past the particle array.
                if (maxParticles > layer.Capacity) maxParticles = layer.Capacity;

                // Процесс новых рождений частиц.
                #region Emit
                float emitRate = emitter.EmissionRate;
                // EmissionRate acts as the seconds between births: the accumulator gains deltaTime
                // and each birth costs emitRate. Zero or a negative value disables emission.
                if (emitRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // Elapsed time grows every frame, even outside the emit window. A Duration
                        // of -1 means the context never stops emitting.
                        float timeComplete = (emitterContext.ElapsedTime += deltaTime);

                        if (emitter.Duration == -1f || timeComplete <= emitter.Duration)
                        {
                            // The window is a fraction of the context's LifeTime. For example,
                            // LifeTime 2 with start 0.1 and end 0.5 emits from 0.2 s up to 1 s.
                            float startEmitTime = emitter.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitter.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime >= startEmitTime && emitterContext.ElapsedTime < endEmitTime)
                            {
                                // Example: rate 0.01, stored 0.005 and deltaTime 0.016 give 0.021.
                                // That yields two births with leftovers 0.011 and 0.001,
                                // interpolation fractions 0.6875 and 0.0625, and each birth
                                // pre-aged by its leftover seconds.
                                float emitCount = emitterContext.EmitCount + deltaTime;
                                while (emitCount >= emitRate && layer.ParticlesCount < maxParticles)
                                {
                                    // Вычисление точного значения времени жизни частицы.
                                    emitCount -= emitRate;

                                    // Выделение памяти под новую частицу
                                    InitParticle(random, emitter, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], emitCount * invDeltaTime);
                                    // The result is ignored; this only sets the deltas toward key
                                    // frame 1.
                                    NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

                                    // В случае некорретного значения Size после вариаций...
                                    if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emitCount))
                                    {
                                        // Добавление почетной частицы в список рожеденных частиц (аникПульская токА).
                                        ref EmitterContext newEmitter = ref emitLayer.AddEmitter();
                                        // The position is taken before the step and again after
                                        // it, so the new context starts with a previous and a
                                        // current position.
                                        newEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                        StepParticle(emitter, &particles[layer.ParticlesCount], emitCount);
                                        newEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
                                        newEmitter.Direction = particles[layer.ParticlesCount].Direction;
                                        newEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
                                        newEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
                                        newEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
                                        newEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
                                        newEmitter.Size.X = particles[layer.ParticlesCount].SizeX;
                                        newEmitter.EmitParticleCount = emitLayer.Emitter.InitialParticleCount;
                                        // deltaTime is subtracted up front, so the next frame's
                                        // addition starts this context's accumulator from the
                                        // leftover.
                                        newEmitter.EmitCount = emitCount - deltaTime;
                                        newEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                        // A context that fails the probability test starts at
                                        // float.MinValue. Adding frame times cannot lift it into
                                        // an emit window that starts at zero or later, so it never
                                        // emits.
                                        newEmitter.ElapsedTime = random.NextFloat() <= emitLayer.Emitter.EmitProbability ? .0f: float.MinValue;
                                        layer.ParticlesCount++;
                                    }
                                }
                                // When births stopped at the particle limit, the backlog is cut to
                                // less than one interval; for example, 0.035 % 0.01 gives 0.005.
                                if (emitCount >= emitRate) emitCount %= emitRate;
                                emitterContext.EmitCount = emitCount;
                            }
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Processes lifetime of the particle.
        /// </summary>
        /// <param name="particle">Particle's data pointer.</param>
        /// <param name="keyFrames"></param>
        /// <param name="timeInSeconds"></param>
        /// <returns>Is particle still alive or removed.</returns>
        protected unsafe bool ProcessLifeTime(Particle1294344* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // KeyFrameIndex already points at the target frame, so the segment ends at its
            // StartTimePercent times LifeTime. For example, 0.5 of 2 seconds ends it at 1 s.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Calculates particle's parameters update.
        /// </summary>
        /// <param name="description"></param>
        /// <param name="particle"></param>
        /// <param name="timeInSeconds"></param>
        protected unsafe void StepParticle(Emitter description, Particle1294344* particle, float timeInSeconds)
        {
            // Update color channels
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            // Each channel changes linearly by its per-second delta, so it reaches NextKeyFrame's
            // target at the segment end.
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            // Update size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // Update other parameters
            particle->RenderSizeX = particle->SizeX;
            // Gravitational acceleration, affects the direction of distance
            Vector2D gravity = new Vector2D();
            particle->Direction.X += gravity.X * timeInSeconds;
            particle->Direction.Y += gravity.Y * timeInSeconds;
            // Update positions
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // RenderPosition is rebuilt from EmitPosition and Position, so the turbulence
            // displacement added below lasts only one step.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Update in teh turbulenceArea
            Vector2D texturePositionCoord = new Vector2D((particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width,
                                                            (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height);
            // The render position is mapped into the 0..1 range of TurbulenceArea. For example,
            // area X 100 and width 200 give 0.25 for X 150. Turbulence applies only inside the
            // area.
            if (texturePositionCoord.X >= 0f && texturePositionCoord.Y >= 0f && texturePositionCoord.X < 1f && texturePositionCoord.Y < 1f)
            {
                // The effect ramps up with elapsed time. A fade-in of 2 s at 0.5 s elapsed gives
                // 0.25, and the factor is capped at 1.
                float timeFactor = particle->ElapsedTime / description.TurbulenceFadeInTime;
                if (timeFactor > 1) timeFactor = 1;
                // Warning! Unsafe code!
                byte* textureImage = (byte*)(IntPtr)description.TurbulenceMapImage;
                // Calculate position
                float vr = textureImage[(int)(texturePositionCoord.X * description.TurbulenceMapImageSize.Width)
                    + (int)(texturePositionCoord.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
                // vg reads the same map with the two normalised coordinates swapped, giving a
                // second sample.
                float vg = textureImage[(int)(texturePositionCoord.Y * description.TurbulenceMapImageSize.Width)
                    + (int)(texturePositionCoord.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];

                vr *= 0.003921569f;
                vg *= 0.003921569f;
                // Normalize values
                texturePositionCoord.X = vr * 2 - 1;
                texturePositionCoord.Y = vg * 2 - 1;
                // Scaling pixels in range -1 to +1
                Vector2D.Multiply(in texturePositionCoord, description.TurbulenceAffectPosition * timeFactor, out texturePositionCoord);
                Vector2D.Add(in particle->RenderPosition, in texturePositionCoord, out particle->RenderPosition);
                // Calculate scale
                float turbulenceSizeFactor = description.TurbulenceAffectSize * timeFactor;
                // vr is recentred here for the size offset; it is scaled by TurbulenceAffectSize
                // and the fade factor, and the result is clamped so the size never goes negative.
                vr = vr * 2 - 1;
                vr = vr * turbulenceSizeFactor;
                particle->RenderSizeX += vr;
                if (particle->RenderSizeX < 0f) particle->RenderSizeX = 0f;
            }
        }

        /// <summary>
        /// Calculates the transition to the following particle condition.
        /// </summary>
        /// <param name="random">Random seeder.</param>
        /// <param name="emitter"></param>
        /// <param name="particle"></param>
        /// <returns></returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle1294344* particle)
        {
            // Past the last keyframe, the particle dies unless Loopback is set and it has a
            // lifetime. Loopback restarts it from keyframe 0 with its elapsed time reset.
            if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
            {
                if (emitter.Loopback == false || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0f) return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            ref KeyFrame2 gen = ref emitter.KeyFrames[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = gen.UpdateFlags;
            // The source frame's UpdateFlags choose which channels animate, and the incremented
            // index names the destination frame.
            particle->KeyFrameIndex++;

            float actualLifeTTime;
            float _dir;

            // Въебываем параметры целевой генерации
            // Цель? Донести целевые значения в кадрах предопределенных частиц.
            ref KeyFrame2 dest = ref emitter.KeyFrames[particle->KeyFrameIndex];
            // This is the reciprocal of the seconds left until the destination frame starts. For
            // example, LifeTime 2, StartTimePercent 0.5 and 0.2 s elapsed give 1 / 0.8 = 1.25.
            actualLifeTTime = 1f / (dest.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // Опрашиваем флаги предопределенных частиц
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                _dir = 1f - random.NextFloat() * 2f;
                float r = dest.Color.R;
                // The delta is the distance to the target, with variance, divided by the remaining
                // time. For example, ColorR 0.2 toward 1.0 with 1.25 gives 1.0 per second.
                particle->DeltaColorR = (r + dest.ColorVariance.R * _dir - particle->ColorR) * actualLifeTTime;
            }
            else particle->DeltaColorR = 0f;

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                _dir = 1f - random.NextFloat() * 2f;
                float g = dest.Color.G;
                particle->DeltaColorG = (g + dest.ColorVariance.G * _dir - particle->ColorG) * actualLifeTTime;
            }
            else particle->DeltaColorG = 0f;

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                _dir = 1f - random.NextFloat() * 2f;
                float b = dest.Color.B;
                particle->DeltaColorB = (b + dest.ColorVariance.B * _dir - particle->ColorB) * actualLifeTTime;
            }
            else particle->DeltaColorB = 0f;

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                _dir = 1f - random.NextFloat() * 2f;
                float a = dest.Color.A;
                particle->DeltaColorA = (a + dest.ColorVariance.A * _dir - particle->ColorA) * actualLifeTTime;
            }
            else particle->DeltaColorA = 0f;

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                _dir = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (dest.Size.X + dest.SizeVariance.X * _dir - particle->SizeX) * actualLifeTTime;
            }
            else particle->DeltaSizeX = 0f;

            // It returns true whenever a destination frame was set up, including after a loopback
            // restart.
            return true;
        }
    }
}
