/*
 * Simulates one layer of a 2D particle system each frame. It ages live particles, moves them
 * through keyframe segments and applies simple physics to them. Particles that end are removed,
 * and each one becomes a new emitter context in the layer's death layer. Particles are fixed-size
 * structs packed into the layer's byte buffer, and the live ones fill the first ParticlesCount
 * slots. After the live pass, each emitter context first releases its pending burst count, then,
 * when EmissionRate is positive, emits on a time accumulator; InitParticle builds each new
 * particle and NextKeyFrame gives it the per-second rates that StepParticle applies.
 */
namespace Evtero.Particles.Emotion
{
    using System.Runtime.CompilerServices;

    using Evtero.Utils;

    /// <summary>
    /// Particles are read and written as raw Particle16236616 structs through pointers, so these
    /// methods need the particle buffer pinned, as Update does with fixed.
    /// </summary>
    public class LayerUpdater1056425470: LayerUpdater
    {
        /// <summary>
        /// Возвращает размер одной частицы в байтах.
        /// </summary>
        /// <value>Размер одной частицы в байтах.</value>
        public override unsafe int ParticleSize
        {
            get
            {
                // Update reads layer.ParticlesData as a Particle16236616 array, so this value is
                // the stride of that buffer.
                return sizeof(Particle16236616);
            }
        }

        /// <summary>
        /// Инициализирует параметры частицы на основе сгенерированных нужных случайных величин и заданных параметров слоя и контекста эмиттера.
        /// </summary>
        /// <param name="random">Генератор случайных чисел.</param>
        /// <param name="layer">Слой эмиттеров.</param>
        /// <param name="emitterContext">Контекст эмиттера.</param>
        /// <param name="origin">Начало координат слоя эмиттеров.</param>
        /// <param name="transform">Матрица трансформации.</param>
        /// <param name="particle">Частица.</param>
        /// <param name="delta">Приращение прошедшего времени.</param>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            // r keeps the two position-jitter draws, and the same values later pick the color-mask
            // pixel, so the mask color follows where the particle landed inside the variance box.
            var r = default(Vector2D);
            var e = layer.Emitter;
            // 1 - 2x maps a draw in [0,1] to [-1,1], a symmetric spread around each base value;
            // for example LifeTime 2, LifeTimeVariance 0.5 and a draw of 0.7 give randomValue -0.4
            // and a lifetime of 1.8.
            var randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = e.LifeTime + e.LifeTimeVariance * randomValue;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            var speedInheritance = default(Vector2D);
            // EmitPosition lies on the segment from Position back toward PrevPosition by the
            // fraction delta. A delta of 0 keeps the current position; in timed emission a 0.02 s
            // frame with 0.005 s left over gives 0.25, a quarter of the way back, which spreads
            // particles along the emitter's path for the frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out speedInheritance);
            Vector2D.Multiply(in speedInheritance, delta, out speedInheritance);
            Vector2D.Add(in emitterContext.Position, in speedInheritance, out particle->EmitPosition);

            // The emitter function gives the base offset; Update calls Prepare on the same
            // parameters before any particle is emitted.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var particlePosition);

            r.X = random.NextFloat();
            // Adds jitter of up to ±PositionVariance plus the emitter's position relative to the
            // layer origin, still in untransformed layer space.
            particlePosition.X += (r.X * 2.0f - 1.0f) * e.PositionVariance.X;
            particlePosition.X += e.EmitterPosition.X - origin.X;

            r.Y = random.NextFloat();
            particlePosition.Y += (r.Y * 2.0f - 1.0f) * e.PositionVariance.Y;
            particlePosition.Y += e.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied. Position is an offset from
            // EmitPosition, which is not transformed, and the two are summed into RenderPosition.
            particle->Position.X = transform.A * particlePosition.X + transform.B * particlePosition.Y;
            particle->Position.Y = transform.C * particlePosition.X + transform.D * particlePosition.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            // Angle and AngleVariance are in degrees. The unit direction is turned by the same 2x2
            // transform and then scaled by speed, so Direction holds a velocity.
            MathHelper.CosSin(MathHelper.ToRadians(e.Angle + e.AngleVariance * randomValue), out var cos, out var sin);

            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            var speed = e.Speed + e.SpeedVariance * randomValue;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->RadialAccel = e.RadialAccel + e.RadialAccelVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->TangentialAccel = e.TangentialAccel + e.TangentialAccelVariance * randomValue;

            // Inherited emitter velocity is added after scaling, so it is neither multiplied by
            // the particle speed nor transformed.
            particle->Direction.X += emitterContext.Direction.X * e.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * e.SpeedInheritance;

            // Pixel coordinates span 0 to size-1; a 64-pixel-wide mask with r.X 0.5 gives
            // (int)31.5 = 31. The image is read as row-major 32-bit pixels, so the offset is x +
            // y*Width.
            var colorMaskX = (int)(r.X * (e.ColorMaskImageSize.Width - 1));
            var colorMaskY = (int)(r.Y * (e.ColorMaskImageSize.Height - 1));
            var colorData = (uint*)(void*)(System.IntPtr)e.ColorMaskImage;

            colorData += colorMaskX + colorMaskY * e.ColorMaskImageSize.Width;

            var colorZero = default(Color);
            colorZero.Argb = *colorData;

            var colorMask = default(ColorF);
            // 0.003921569 is about 1/255, so each 8-bit channel becomes a factor from 0 to 1.
            colorMask.R = colorZero.R * 0.003921569f;
            colorMask.G = colorZero.G * 0.003921569f;
            colorMask.B = colorZero.B * 0.003921569f;
            colorMask.A = colorZero.A * 0.003921569f;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            // Each channel takes the keyframe 0 color, multiplies it by the mask, blends it toward
            // the context color by ColorInheritance, then adds variance. Color 1, mask 0.5,
            // inheritance 0.25 and context 0.8 give 0.5*0.75 + 0.8*0.25 = 0.575 before variance.
            // The mask factor is stored because NextKeyFrame scales later target colors by it.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask.R;

            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1.0f - e.ColorInheritance) + emitterContext.Color.R * e.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;

            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1.0f - e.ColorInheritance) + emitterContext.Color.G * e.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;

            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1.0f - e.ColorInheritance) + emitterContext.Color.B * e.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;

            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1.0f - e.ColorInheritance) + emitterContext.Color.A * e.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            // Size uses the same inheritance blend as color but no mask. RenderSize starts equal,
            // so a particle not stepped this frame still renders at its initial size.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - e.SizeInheritance) + emitterContext.Size.X * e.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randomValue;
            particle->RenderSizeX = particle->SizeX;
            
            randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - e.SizeInheritance) + emitterContext.Size.Y * e.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * randomValue;
            particle->RenderSizeY = particle->SizeY;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * randomValue;

            randomValue = 1.0f - random.NextFloat() * 2.0f;

            particle->FrameSpeed = e.FrameSpeed + e.FrameSpeedVariance * randomValue;
        }

        /// <summary>
        /// Обновляет состояние генератора эмиттеров.
        /// </summary>
        /// <param name="layer">Слой эмиттеров.</param>
        /// <param name="random">Генератор случайных чисел.</param>
        /// <param name="origin">Начало координат слоя эмиттеров.</param>
        /// <param name="transform">Матрица трансформации.</param>
        /// <param name="scale">Масштаб слоя.</param>
        /// <param name="frameTime">Прошедшее время с момента предыдущего вызова метода в миллисекундах.</param>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var deltaTime = frameTime * 0.001f;        //  Переводим время в секунды.
            // Used to turn leftover emission time into the fraction InitParticle uses to place a
            // particle between PrevPosition and Position.
            var invDeltaTime = 1.0f / deltaTime;

            // Layer time feeds the physics context; emitter contexts keep their own clocks.
            layer.ElapsedTime += deltaTime;

            // Particles are addressed by pointer for the rest of Update, so the buffer must stay
            // pinned in place throughout.
            fixed (byte* data = layer.ParticlesData)
            {
                var particle = (Particle16236616*)data;

                var deathLayer = layer.DeathLayer;

                // A single context on the stack holds this frame's scaled gravity and wind, and
                // every StepParticle call below shares it.
                var physicsContext = stackalloc PhysicsEnvironmentContext[1];

                physicsContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

                for (var j = 0; j < layer.ParticlesCount; j++)
                {
                    // A particle still inside its current keyframe segment is just stepped by the
                    // full frame time.
                    if (ProcessLifeTime(&particle[j], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &particle[j], deltaTime);

                        continue;
                    }

                    // The particle has passed its segment's end. If NextKeyFrame moves it on, the
                    // time just added is taken back and j is revisited, so ProcessLifeTime adds it
                    // again and checks the new segment; this repeats when one frame crosses
                    // several keyframes. After a loop restart ElapsedTime was set to 0, so it is 0
                    // again after the re-add.
                    if (NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[j]))
                    {
                        particle[j].ElapsedTime -= deltaTime;
                        j--;
                        continue;
                    }

                    // An ended particle becomes an emitter in the death layer, carrying its
                    // rendered position, velocity, color and size. PrevPosition equals Position,
                    // so its first emissions get no motion spread.
                    ref var newEmitterContext = ref deathLayer.AddEmitter();
                    newEmitterContext.Position = particle[j].RenderPosition;
                    newEmitterContext.PrevPosition = newEmitterContext.Position;
                    newEmitterContext.Direction = particle[j].Direction;
                    newEmitterContext.Color.R = particle[j].ColorR;
                    newEmitterContext.Color.G = particle[j].ColorG;
                    newEmitterContext.Color.B = particle[j].ColorB;
                    newEmitterContext.Color.A = particle[j].ColorA;
                    newEmitterContext.Size.X = particle[j].RenderSizeX;
                    newEmitterContext.Size.Y = particle[j].RenderSizeY;
                    // In Update only the timed emission checks ElapsedTime; the burst loop does
                    // not, so the burst count set here stands whatever the EmitProbability roll
                    // gives. LifeTime later scales the emission window percents.
                    newEmitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                    newEmitterContext.EmitCount = 0;
                    newEmitterContext.LifeTime = particle[j].LifeTime;
                    newEmitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                    // Swap-remove copies the last live particle into slot j, and j is revisited
                    // because that particle has not been updated this frame. Particle order is not
                    // kept. When j was the last slot, the loop ends after the decrement.
                    layer.ParticlesCount--;

                    particle[j] = particle[layer.ParticlesCount];
                    j--;
                }

                // Prepare runs once per frame, before any InitParticle call uses the emitter
                // function.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;
                // The cap is the smaller of ParticleLimit and Capacity, so new particles are
                // written only below Capacity; a negative ParticleLimit becomes a large uint and
                // is then clamped to Capacity.
                var limit = (uint)layer.EmitterEnvironment.ParticleLimit;

                if (limit > layer.Capacity)
                    limit = layer.Capacity;

                // Burst emission: each context drains its EmitParticleCount while there is room,
                // and whatever the limit blocks stays pending for later frames. Burst particles
                // start at the context's current position (delta 0) and are not aged or stepped
                // this frame.
                for (var i = 0; i < layer.EmittersCount; i++)
                {
                    ref var emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particle[layer.ParticlesCount], 0);

                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnvironment.EmissionRate;

                // Timed emission is off when EmissionRate is 0 or less. EmissionRate is seconds
                // per particle, and EmitCount carries unspent time between frames.
                if (emissionRate > 0)
                    for (var i = 0; i < layer.EmittersCount; i++)
                    {
                        ref var emitterContext = ref emitterContexts[i];

                        emitterContext.ElapsedTime += deltaTime;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;

                        var currentTime = emitterContext.ElapsedTime;

                        // A Duration of -1 means no limit; otherwise emission stops once the
                        // context's clock passes it.
                        if (emitterEnvironment.Duration != -1 && currentTime > emitterEnvironment.Duration)
                            continue;

                        // The window is a fraction of the context's LifeTime and is only checked
                        // when it differs from the full 0..1 range. LifeTime 2 with percents 0.25
                        // and 0.5 emits from 0.5 s to 1 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // For example, rate 0.01 with 0.004 carried and a 0.016 s frame gives
                        // 0.02. That emits two particles with leftovers 0.01 and 0, and each
                        // particle's leftover is how long ago in the frame it was born.
                        var timeEmit = emitterContext.EmitCount + deltaTime;

                        while (timeEmit >= emissionRate && layer.ParticlesCount < limit)
                        {
                            timeEmit -= emissionRate;

                            // The leftover, as a fraction of the frame, places the particle back
                            // along the emitter's path.
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particle[layer.ParticlesCount], timeEmit * invDeltaTime);

                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, timeEmit);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                StepParticle(layer.PhysicsEnvironment, physicsContext, &particle[layer.ParticlesCount], timeEmit);
                                layer.ParticlesCount++;
                            }
                        }

                        // When the limit stopped emission, whole pending intervals are dropped so
                        // a backlog is not released all at once later; 0.035 at rate 0.01 keeps
                        // 0.005.
                        if (timeEmit >= emissionRate)
                            timeEmit %= emissionRate;

                        emitterContext.EmitCount = timeEmit;
                    }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe being approached, because NextKeyFrame increments
        /// it. The method returns true until the particle reaches that keyframe's start: with
        /// LifeTime 2 and StartTimePercent 0.5, true while elapsed is under 1 s. The time is added
        /// even when false is returned.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are combined with the layer scale once per Update, and StepParticle
        /// reads only these results.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds with explicit rates: NextKeyFrame's per-second
        /// deltas for color, size and rotation, and FrameSpeed for the frame.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Forces add up into lastForce, which is applied directly as acceleration.
            var lastForce = Vector2D.Zero;

            // Radial and tangential terms need a direction from the emit point, so they are
            // skipped when the particle sits exactly on it and normalizing has no direction.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                var invRadial = default(Vector2D);
                Vector2D.Normalize(in particle->Position, out invRadial);

                // (y, -x) is the radial unit vector turned a quarter turn. A positive RadialAccel
                // pushes away from EmitPosition.
                var invTangential = new Vector2D(invRadial.Y, -invRadial.X);

                invRadial.X *= particle->RadialAccel;
                invRadial.Y *= particle->RadialAccel;

                invTangential.X *= particle->TangentialAccel;
                invTangential.Y *= particle->TangentialAccel;

                lastForce.X = invRadial.X + invTangential.X;
                lastForce.Y = invRadial.Y + invTangential.Y;
            }

            lastForce.X += context->Gravity.X;
            lastForce.Y += context->Gravity.Y;

            var magneticVec = default(Vector2D);
            // The magnetic pull grows linearly with the distance from the particle's absolute
            // position to MagneticPoint, like a spring.
            magneticVec.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticVec.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in lastForce, in magneticVec, out lastForce);

            var resistanceForce = default(Vector2D);
            // Drag is proportional to velocity and opposes it.
            resistanceForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            resistanceForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in lastForce, in resistanceForce, out lastForce);

            // Velocity is updated before position, so the position step uses the new velocity.
            // Wind moves position directly and is untouched by drag.
            particle->Direction.X += lastForce.X * timeInSeconds;
            particle->Direction.Y += lastForce.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and Position every step, so the blend
            // below never compounds across frames.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend weight grows with the life fraction: ElapsedTime 1 of LifeTime 2 with
            // multiplier 0.5 gives 0.25.
            var coefficient = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, coefficient, out particle->RenderPosition);
        }

        /// <summary>
        /// Продвигает состояние частицы к следующему ключевому кадру.
        /// </summary>
        /// <param name="random">Генератор случайных чисел.</param>
        /// <param name="emitter">Генератор эмиттеров.</param>
        /// <param name="keyframes">Ключевые кадры для взаимной интерполяции значений параметров.</param>
        /// <param name="particle">Частица.</param>
        /// <returns>Истина если переход к новому ключевому кадру прошел успешно либо ложь при неудаче.</returns>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last key frame, a looping emitter restarts the particle from frame 0 with its
            // elapsed time reset. Otherwise false tells the caller the particle has ended. A
            // particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Fewer than two keyframes cannot loop, because the code below reads the keyframe
                // after the current one.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            // The flags of the keyframe being left choose which channels interpolate in the new
            // segment.
            ref var keyframe1 = ref keyframes[particle->KeyFrameIndex];

            var flags = keyframe1.UpdateFlags;

            particle->KeyFrameIndex++;

            ref var keyframe2 = ref keyframes[particle->KeyFrameIndex];

            // This is the reciprocal of the time left until the target keyframe starts. Each delta
            // is (randomized target - current value) times it, so the value reaches the target at
            // that moment; ColorR 0.2, target 1 with mask 0.5, target at 1.5 s and elapsed 1 s
            // give (0.5 - 0.2) * 2 = 0.6 per second.
            var invTimeDelta = 1.0f / (keyframe2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // A cleared flag sets the rate to 0, which holds that channel at its current value for
            // the whole segment.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                var random21 = 1.0f - random.NextFloat() * 2.0f;
                // Target colors are scaled by the mask stored in InitParticle; size, rotation and
                // frame targets are not.
                var colorDef = keyframe2.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (colorDef + keyframe2.ColorVariance.R * random21 - particle->ColorR) * invTimeDelta;
            }
            else
                particle->DeltaColorR = 0;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                var random21 = 1.0f - random.NextFloat() * 2.0f;
                var colorDef = keyframe2.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (colorDef + keyframe2.ColorVariance.G * random21 - particle->ColorG) * invTimeDelta;
            }
            else
                particle->DeltaColorG = 0;

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                var random21 = 1.0f - random.NextFloat() * 2.0f;
                var colorDef = keyframe2.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (colorDef + keyframe2.ColorVariance.B * random21 - particle->ColorB) * invTimeDelta;
            }
            else
                particle->DeltaColorB = 0;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                var random21 = 1.0f - random.NextFloat() * 2.0f;
                var colorDef = keyframe2.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (colorDef + keyframe2.ColorVariance.A * random21 - particle->ColorA) * invTimeDelta;
            }
            else
                particle->DeltaColorA = 0;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                var random21 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframe2.Size.X + keyframe2.SizeVariance.X * random21 - particle->SizeX) * invTimeDelta;
            }
            else
                particle->DeltaSizeX = 0;

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                var random21 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (keyframe2.Size.Y + keyframe2.SizeVariance.Y * random21 - particle->SizeY) * invTimeDelta;
            }
            else
                particle->DeltaSizeY = 0;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                var random21 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyframe2.Rotate + keyframe2.RotateVariance * random21 - particle->Rotate) * invTimeDelta;
            }
            else
                particle->DeltaRotate = 0;

            // One draw is taken whether or not the Frame flag is set.
            var random2 = 1.0f - random.NextFloat() * 2.0f;

            // With the flag, FrameSpeed is set so the frame reaches the target frame at the
            // keyframe. Without it, FrameSpeed is drawn again from the emitter's base and variance
            // for the new segment.
            if ((flags & ParticlesFlags.Frame) != 0)
                particle->FrameSpeed = (keyframe2.Frame + keyframe2.FrameVariance * random2 - particle->Frame) * invTimeDelta;
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random2;

            return true;
        }
    }
}
