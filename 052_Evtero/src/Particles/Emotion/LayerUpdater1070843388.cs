using System;

namespace Evtero.Particles.Emotion
{
    public unsafe class LayerUpdater1070843388 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle inside ParticlesData.
        /// </summary>
        public override int ParticleSize => sizeof(Particle13877320);

        protected void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D tempVector;
            ref Emitter emitter = ref layer.Emitter;

            // The form 1 - 2r spreads the random value around zero, so every variance below acts
            // in both directions.
            float rnd = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // Пересчитываем базовую позицию частицы в соответствии с дельтой в случае прошедшей задержки между кадрами
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out Vector2D prevPosDelta);
            Vector2D.Multiply(prevPosDelta, delta, out prevPosDelta);
            // EmitPosition = Position + (PrevPosition - Position) * delta. A delta of 0 places the
            // particle at the current position, and 1 places it at the previous one.
            Vector2D.Add(emitterContext.Position, prevPosDelta, out particle->EmitPosition);

            // Позиция частицы
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D position);
            // The two random values are kept in tempVector and reused below as colour-mask
            // coordinates. This ties colour to position within the variance box.
            tempVector.X = random.NextFloat();
            position.X += (tempVector.X * 2 - 1) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            tempVector.Y = random.NextFloat();
            position.Y += (tempVector.Y * 2 - 1) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            // Only the 2x2 part of the transform is applied here. Translation comes from
            // EmitPosition.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Направление частицы
            rnd = 1 - random.NextFloat() * 2;
            Utils.MathHelper.CosSin(Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out float directionX, out float directionY);

            // The direction is rotated by the same transform as the position.
            particle->Direction.X = transform.A * directionX + transform.B * directionY;
            particle->Direction.Y = transform.C * directionX + transform.D * directionY;

            // Скорость частицы

            rnd = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Радиальное и тагенциальное ускорение частицы

            rnd = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;

            rnd = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;

            // Наследуем направление частицы от эмиттера
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Цвет маски частицы
            int colorMaskX = (int)(tempVector.X * (emitter.ColorMaskImageSize.Width - 1));
            int colorMaskY = (int)(tempVector.Y * (emitter.ColorMaskImageSize.Height - 1));

            uint* data = (uint*)emitter.ColorMaskImage;
            // The mask is read as 32-bit pixels laid out row after row.
            data += colorMaskX + colorMaskY * emitter.ColorMaskImageSize.Width;

            var colorMask = new Color(*data);
            var colorMaskF = new ColorF
                 (
                     colorMask.R / 255.0f,
                     colorMask.G / 255.0f,
                     colorMask.B / 255.0f,
                     colorMask.A / 255.0f
                 );

            // Цвет частицы

            rnd = 1 - random.NextFloat() * 2;

            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The raw mask is stored so later keyframe targets are tinted by the same pixel.
            particle->ColorMaskR = colorMaskF.R;

            particle->ColorR *= colorMaskF.R;
            // Blends the masked keyframe colour toward the emitter's colour by ColorInheritance. A
            // value of 0 keeps the keyframe colour and 1 takes the emitter's.
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;

            rnd = 1 - random.NextFloat() * 2;

            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMaskF.G;

            particle->ColorG *= colorMaskF.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;


            rnd = 1 - random.NextFloat() * 2;

            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMaskF.B;

            particle->ColorB *= colorMaskF.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;


            rnd = 1 - random.NextFloat() * 2;

            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMaskF.A;

            particle->ColorA *= colorMaskF.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;

            // Размер частицы

            rnd = 1 - random.NextFloat() * 2;

            particle->SizeX = layer.KeyFrames[0].Size.X;
            // The same inheritance blend is applied to size.
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
            particle->RenderSizeX = particle->SizeX;

            // Позиция текстуры

            rnd = 1 - random.NextFloat() * 2;

            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;

            // Скорость смены анимации
            rnd = 1 - random.NextFloat() * 2;

            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
        }

        public override void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Замер времени в секундах
            float timeInSeconds = frameTime * 0.001f;
            // Reciprocal of the frame length in seconds. For example, 16 ms gives 0.016 s and a
            // delta of 62.5. Multiplying leftover seconds by it gives the fraction of the frame
            // they cover.
            float delta = 1.0f / timeInSeconds;

            // Отслеживаем время системы - используется для совершения действий по времени
            layer.ElapsedTime += timeInSeconds;

            fixed (byte* particlesData = layer.ParticlesData)
            {
                var data = (Particle13877320*)particlesData;

                // A single context on the stack, shared by every particle step this frame.
                var context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;

                // Преобразуем физикус параметры с учётом масштаба
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

                // Проходимся по всем частицам эмиттера и обновляем информацию по частице, удаляя при этом уже истекшие
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // Обновляем время жизни
                    if (ProcessLifeTime(&data[i], layer.KeyFrames, timeInSeconds))
                    {
                        // Шагаем по частице
                        StepParticle(layer.PhysicsEnvironment, context, &data[i], timeInSeconds);
                    }
                    else
                    {
                        // Выполняем проверку на переход в следующий кейфрейм
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &data[i]))
                        {
                            // В случае, если достигли последнего кейфрейма и закольцовывание выключенно - удаляем частицу
                            layer.ParticlesCount--;
                            // Swap-remove: the last live particle fills the gap in constant time,
                            // so particle order is not kept.
                            data[i] = data[layer.ParticlesCount];
                        }
                        else
                        {
                            data[i].ElapsedTime -= timeInSeconds;
                        }

                        // Reprocess the same slot, because it now holds either this particle in
                        // its next keyframe or the last particle swapped in.
                        --i;
                    }
                }

                // Здесь мы таким образом подготавливаем функцию эмиттера, чтобы не выполнять много вычислений для каждой частицы
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                // ---------------- FIRST VERSION (FAST) ---------------- //

                // Генерим частицы, которые были в очереди на создание за прошлый кадр
                // Этот тупой код нужен, чтобы не было дыр в ритмике появления партиклов
                var emitterContexts = layer.EmitterContexts;
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // Защита от выхода за пределы эмиттера
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // First, particles queued on each emitter context are emitted, still within
                    // the limit. Any that do not fit stay queued.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        // Генерим частицу
                        InitParticle(random, layer, ref emitterContext, origin, transform, &data[layer.ParticlesCount], 0.0f);
                        // Выполняем проверку на переход в следующий кейфрейм
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &data[layer.ParticlesCount]);
                        // Добавляем частицу, т.к. её жизненный цикл активен
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                // ---------------- SECOND VERSION (NORM) ---------------- //

                // Генерим новые частицы
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;

                float emissionRate = emitterEnvironment.EmissionRate;

                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        // Если время существования эмиттера вышло - ничего не делаем
                        float emitElapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (emitElapsedTime < 0)
                            continue;

                        // A Duration of -1 means the emitter never expires.
                        if (emitterEnvironment.Duration != -1 && emitElapsedTime > emitterEnvironment.Duration)
                            continue;

                        // NOTE: Если опция имеет отличные от дефолтного значения, значит её включили - выполняем проверку на попадание во временной интервал
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            // NOTE: Проверка выполняется до увеличения эмит таймсапмов - то есть пропускается время без его учёта
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Выдача новых частиц эмиттера
                        float deltaTime = emitterContext.EmitCount + timeInSeconds;

                        // EmissionRate is the interval in seconds between particles. For example,
                        // with 0.005 and 0.012 s accumulated, two particles are emitted and 0.002
                        // s carries over.
                        while (deltaTime >= emissionRate && layer.ParticlesCount < limit)
                        {
                            deltaTime -= emissionRate;

                            // Генерим частицу
                            InitParticle(random, layer, ref emitterContext, origin, transform, &data[layer.ParticlesCount], deltaTime * delta);
                            // Выполняем проверку на переход в следующий кейфрейм
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &data[layer.ParticlesCount]);

                            // Обновляем время жизни
                            bool kept = ProcessLifeTime(&data[layer.ParticlesCount], layer.KeyFrames, deltaTime);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &data[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&data[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Шагаем по частице
                                StepParticle(layer.PhysicsEnvironment, context, &data[layer.ParticlesCount], deltaTime);
                                // Добавляем частицу, т.к. её жизненный цикл активен
                                layer.ParticlesCount++;
                            }
                        }

                        // Если упёрлись в лимит частиц - отбрасываем лишнее накопленное время
                        if (deltaTime >= emissionRate)
                        {
                            // When the limit stops emission, keep less than one interval so the
                            // backlog cannot grow across frames.
                            deltaTime %= emissionRate;
                        }

                        // Сохраняем оставшееся остаточное время для следующего прохода
                        emitterContext.EmitCount = deltaTime;
                    }
                }
            }
        }

        protected bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            // Обновляем время жизни
            particle->ElapsedTime += timeInSeconds;

            // Обновляем значение времени жизни            
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            // Производим изменения размера частицы и её цвета - всё как в лучших театрах Дубая
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // Render size restarts from the base size each step, so turbulence does not
            // accumulate.
            particle->RenderSizeX = particle->SizeX;

            // Обновляем Frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Пересчитываем позицию
            var temp = Vector2D.Zero;

            // Радиальное и тангенсальное ускорение
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(particle->Position, out Vector2D radial);
                // Perpendicular to the radial direction.
                var tangencial = new Vector2D(radial.Y, -radial.X);

                // Обрабатываем радиальное ускорение
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                // Обрабатываем тангенсальное ускорение
                tangencial.X *= particle->TangentialAccel;
                tangencial.Y *= particle->TangentialAccel;

                // Берём сумму векторов
                temp.X = radial.X + tangencial.X;
                temp.Y = radial.Y + tangencial.Y;
            }

            // Гравитация    
            temp.X += context->Gravity.X;
            temp.Y += context->Gravity.Y;

            // Магнитное поле
            Vector2D.Subtract(physicsEnvironment.MagneticPoint, particle->EmitPosition, out Vector2D magneticForce);
            Vector2D.Subtract(magneticForce, particle->Position, out magneticForce);
            Vector2D.Multiply(magneticForce, physicsEnvironment.MagneticForce, out magneticForce);

            Vector2D.Add(temp, magneticForce, out temp);

            // Воздушное сопротивление
            var airResistance = Vector2D.Zero;
            // Drag opposes the current velocity in proportion to it.
            airResistance.X -= particle->Direction.X;
            airResistance.Y -= particle->Direction.Y;
            airResistance.X *= physicsEnvironment.AirResistance;
            airResistance.Y *= physicsEnvironment.AirResistance;

            Vector2D.Add(temp, airResistance, out temp);

            // Перемножаем временное значение на время
            particle->Direction.X += temp.X * timeInSeconds;
            particle->Direction.Y += temp.Y * timeInSeconds;

            // Перемещаем относительно эмиттера
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Перемещаем частицы в зависимости от ветра
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // Recomputed here because the blend and turbulence below adjust RenderPosition only,
            // never Position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Шлейфик за частицей
            float blendPercent = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendPercent, out particle->RenderPosition);

            // Воздушная турболенция
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            // Negative coordinates are folded to positive, so the division and remainder below
            // stay non-negative.
            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            int bitmapIndexX = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int bitmapIndexY = y / physicsEnvironment.TurbulenceMapImageSize.Height;

            int clampX = x - bitmapIndexX * physicsEnvironment.TurbulenceMapImageSize.Width;
            int clampY = y - bitmapIndexY * physicsEnvironment.TurbulenceMapImageSize.Height;

            // Mirrored tiling. Odd tiles are read backwards, so the map joins without seams. For
            // example, with a width of 100, x = 130 gives tile 1 and offset 30, and it reads
            // column 69.
            clampX = clampX + (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (clampX << 1)) * (bitmapIndexX & 1);
            clampY = clampY + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (clampY << 1)) * (bitmapIndexY & 1);

            // Turbulence ramps in linearly over TurbulenceFadeInTime after the particle's birth
            // and is capped at full strength.
            float turbulenceFadeInCoefficient = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (turbulenceFadeInCoefficient > 1.0f)
            {
                turbulenceFadeInCoefficient = 1.0f;
            }

            byte* bitmap = (byte*)physicsEnvironment.TurbulenceMapImage;

            // Если здесь посмотреть глубже, то можно осознать, что перемещение происходит по осям своей картинки (куда оно только будет перемещаться в зависимости от времени и её настроек)
            // Смысл этой конструкции в перемножении всего векторного поля, представленного в виде картинки на вектор (позицию) нашего партикла. Иными словами - это эж по итогу просто умножение двух векторов
            // Изображение формировало вектор, который сдвигает частицы каждый своим пикселем и теперь мы по этому вектору смещаемся
            // x = (particle.x + tempAffectPosition.x) * scaleX; y = (particle.y + tempAffectPosition.y) * scaleY
            // Расписанный x можно перемножить со вторым y и по итогу вычислить его, что и делается ниже
            temp.X = (bitmap + clampX)[clampY * physicsEnvironment.TurbulenceMapImageSize.Width];
            // Картинка может быть побита по Y относительно реального y (смотря как вычисляется она в конструкторе эмиттера), а тут мы читаем её в нужном нам порядке
            temp.Y = (bitmap + clampX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - clampY) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // Векторное поле картинки * векторное поле вихря эффекта * множитель
            Vector2D.Multiply(temp, 2.0f / 255, out temp);
            Vector2D.Subtract(temp, 1.0f, out temp);
            Vector2D.Multiply(temp, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeInCoefficient, out Vector2D tempAffectPosition);

            Vector2D.Add(particle->RenderPosition, tempAffectPosition, out particle->RenderPosition);

            float tempAffectSizeMultiplier = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeInCoefficient;

            particle->RenderSizeX += temp.X * tempAffectSizeMultiplier;

            // Убираем размер в отрицательный диапазон - она тупо убирается
            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
        }

        protected bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // Если частица достигла своего предела
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // В случае, если закольцованность кейфреймов не выключена и у частицы есть время
                // жизни - возвращаем её обратно
                if (emitter.Loopback && keyframes.Length >= 2 && particle->LifeTime > 0)
                {
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0;
                }
                // В ином случае - возвращаем ответ, что порождённая там была ушла в нуль - она должна быть a priori удалена
                else
                {
                    return false;
                }
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            // Переходим к следующему кейфрейму
            particle->KeyFrameIndex++;

            // Возьмём один который нужен (осталось сдвинуть индекс)
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // Учитываем время следующего преобразования с точки, где сейчас находимся
            float oneByDuration = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // ColorR
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float rnd = 1 - random.NextFloat() * 2;
                float tempTargetColor = nextKeyFrame.Color.R * particle->ColorMaskR;

                particle->DeltaColorR = (tempTargetColor + nextKeyFrame.ColorVariance.R * rnd - particle->ColorR) * oneByDuration;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            // ColorG
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float rnd = 1 - random.NextFloat() * 2;
                float tempTargetColor = nextKeyFrame.Color.G * particle->ColorMaskG;

                particle->DeltaColorG = (tempTargetColor + nextKeyFrame.ColorVariance.G * rnd - particle->ColorG) * oneByDuration;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            // ColorB
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float rnd = 1 - random.NextFloat() * 2;
                float tempTargetColor = nextKeyFrame.Color.B * particle->ColorMaskB;

                particle->DeltaColorB = (tempTargetColor + nextKeyFrame.ColorVariance.B * rnd - particle->ColorB) * oneByDuration;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            // ColorA
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float rnd = 1 - random.NextFloat() * 2;
                float tempTargetColor = nextKeyFrame.Color.A * particle->ColorMaskA;

                particle->DeltaColorA = (tempTargetColor + nextKeyFrame.ColorVariance.A * rnd - particle->ColorA) * oneByDuration;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            // Size
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float rnd = 1 - random.NextFloat() * 2;

                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rnd - particle->SizeX) * oneByDuration;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            // Рассчитываем Frame (либо от текущего, либо от эмиттерной переменной)
            float rnd2 = 1 - random.NextFloat() * 2;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rnd2 - particle->Frame) * oneByDuration;
            }
            else
            {
                // Without the Frame flag, the animation speed is re-rolled from the emitter
                // settings instead of being aimed at a keyframe frame.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd2;
            }

            return true;
        }
    }
}
