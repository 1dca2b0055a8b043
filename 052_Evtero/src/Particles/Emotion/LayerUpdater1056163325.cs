/*
 * Advances one particle layer by one frame and spawns its new particles; each live particle also
 * drives a matching emitter context in the birth layer. Update converts the frame time from
 * milliseconds to seconds and ages each particle with ProcessLifeTime. A particle still before its
 * target keyframe moves with StepParticle. Otherwise NextKeyFrame gives it new per-second rates,
 * or the particle is removed by swapping the last particle into its slot. New particles come first
 * from each emitter context's burst count and then at EmissionRate over time. Each one is built by
 * InitParticle and NextKeyFrame and gets a child emitter context through AddEmitter, so particle i
 * and birth-layer context i are read as a pair.
 */
namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1056163325 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData as a packed array of
        /// this struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle15974472);
        /// <summary>
        /// Fills a new particle from the emitter settings, the emitter context and the first
        /// keyframe; delta is how far back in the frame, as a fraction, the particle was born.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, 
            ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            float __t, __x, __y;
            Vector2D __a = default, __b;

            Emitter __emitter = layer.Emitter;

            // Turns a 0..1 draw into -1..1 so each variance spreads evenly on both sides; LifeTime
            // 2 with variance 0.5 gives 1.5 to 2.5.
            __t = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = __emitter.LifeTime + __emitter.LifeTimeVariance * __t;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            // 根据Delta在上一位置与当前位置之间插值计算发射位置
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out __a); // = PrevPosition - Position
            Vector2D.Multiply(__a, delta, out __a); // = (PrevPosition - Position) * Delta
            // delta 0, as in bursts, emits at the current position; delta 0.8 emits 80% of the way
            // back toward PrevPosition.
            Vector2D.Add(emitterContext.Position, __a, out particle->EmitPosition); // = Position + (PrevPosition - Position) * Delta

            // The emitter function gives the shape offset; Prepare is called earlier in Update,
            // before any InitParticle call.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out __a);

            // __x and __y are kept after the jitter is applied and are reused for the color mask
            // lookup, so the jitter side and the sampled mask pixel come from the same draw.
            __x = random.NextFloat();
            __b.X = __a.X + (__x * 2 - 1) * __emitter.PositionVariance.X;
            // The offset is made relative to origin before the transform, so the matrix rotates
            // and scales about that point.
            __b.X += __emitter.EmitterPosition.X - origin.X;

            __y = random.NextFloat();
            __b.Y = __a.Y + (__y * 2 - 1) * __emitter.PositionVariance.Y;
            __b.Y += __emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part of the transform is applied; Position stays relative to
            // EmitPosition, which carries the translation.
            particle->Position.X = transform.A * __b.X + transform.B * __b.Y;
            particle->Position.Y = transform.C * __b.X + transform.D * __b.Y;

            // RenderPosition is always EmitPosition plus Position until StepParticle blends it.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            __t = 1.0f - random.NextFloat() * 2.0f;
            // The launch angle is given in degrees with its variance, and it is transformed by the
            // same matrix as the position offset.
            float __c0, __c1; Utils.MathHelper.CosSin(Utils.MathHelper.ToRadians(__emitter.Angle + __emitter.AngleVariance * __t), out __c0, out __c1);
            particle->Direction.X = transform.A * __c0 + transform.B * __c1;
            particle->Direction.Y = transform.C * __c0 + transform.D * __c1;

            __t = 1.0f - random.NextFloat() * 2.0f;
            float __speed = __emitter.Speed + __emitter.SpeedVariance * __t;
            particle->Direction.X *= __speed;
            particle->Direction.Y *= __speed;

            __t = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = __emitter.RadialAccel + __emitter.RadialAccelVariance * __t;

            __t = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = __emitter.TangentialAccel + __emitter.TangentialAccelVariance * __t;

            // Inherited emitter velocity is added after the transform, so SpeedInheritance is not
            // rotated by the matrix.
            particle->Direction.X += emitterContext.Direction.X * __emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * __emitter.SpeedInheritance;

            int __p, __q;
            // Scaling by size minus 1 keeps the index inside the row-major 32-bit ARGB image even
            // when NextFloat returns 1, the only value that reaches the last column or row.
            __p = (int)(__x * (__emitter.ColorMaskImageSize.Width - 1));
            __q = (int)(__y * (__emitter.ColorMaskImageSize.Height - 1));
            uint* __position = (uint*)(System.IntPtr)__emitter.ColorMaskImage;
            // Moves the pointer to pixel (p, q) as p + q * Width.
            __position += __p + __q * __emitter.ColorMaskImageSize.Width;

            Color __color;
            __color.Argb = *__position;
            ColorF __colorF;
            // Converts each byte channel to the 0..1 range.
            __colorF.R = __color.R * (1.0f / 255.0f);
            __colorF.G = __color.G * (1.0f / 255.0f);
            __colorF.B = __color.B * (1.0f / 255.0f);
            __colorF.A = __color.A * (1.0f / 255.0f);

            __t = 1.0f - random.NextFloat() * 2.0f;
            // Each channel is the keyframe color times the mask, blended toward the context color
            // by ColorInheritance, plus variance; color 1, mask 0.5, inheritance 0.25 and context
            // 0.8 give 0.375 + 0.2 = 0.575.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask value is stored so that NextKeyFrame scales every later keyframe target by
            // the same pixel.
            particle->ColorMaskR = __colorF.R;
            particle->ColorR *= __colorF.R;
            particle->ColorR = particle->ColorR * (1.0f - __emitter.ColorInheritance) + emitterContext.Color.R * __emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * __t;

            __t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = __colorF.G;
            particle->ColorG *= __colorF.G;
            particle->ColorG = particle->ColorG * (1.0f - __emitter.ColorInheritance) + emitterContext.Color.G * __emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * __t;

            __t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = __colorF.B;
            particle->ColorB *= __colorF.B;
            particle->ColorB = particle->ColorB * (1.0f - __emitter.ColorInheritance) + emitterContext.Color.B * __emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * __t;

            __t = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = __colorF.A;
            particle->ColorA *= __colorF.A;
            particle->ColorA = particle->ColorA * (1.0f - __emitter.ColorInheritance) + emitterContext.Color.A * __emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * __t;

            __t = 1.0f - random.NextFloat() * 2.0f;
            // Size follows the color blend but has no mask; RenderSize starts equal to Size.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - __emitter.SizeInheritance) + emitterContext.Size.X * __emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * __t;
            particle->RenderSizeX = particle->SizeX;

            __t = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - __emitter.SizeInheritance) + emitterContext.Size.Y * __emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * __t;
            particle->RenderSizeY = particle->SizeY;

            __t = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * __t;

            __t = 1.0f - random.NextFloat() * 2.0f;
            // This is the initial frame rate; NextKeyFrame overwrites it, from the keyframes or
            // again from the emitter.
            particle->FrameSpeed = __emitter.FrameSpeed + __emitter.FrameSpeedVariance * __t;
        }
        /// <summary>
        /// scale multiplies gravity and wind only; origin and transform are passed through to
        /// InitParticle for new particles.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, 
            in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds, and every rate and duration below is in seconds.
            float __timeInSeconds = frameTime * 0.001f;
            // The inverse turns leftover emission time into the 0..1 delta fraction for
            // InitParticle.
            float __invTimeInSeconds = 1.0f / __timeInSeconds;
            layer.ElapsedTime += __timeInSeconds;
            // The particle pointers are valid only inside this fixed block; the array is pinned
            // for the whole update, emission included.
            fixed (byte* MyParticles = layer.ParticlesData)
            {
                Particle15974472* __an_Particles = (Particle15974472*)MyParticles;

                Layer __birthLayer = layer.BirthLayer;
                // Gravity and wind are scaled once per frame and shared by every StepParticle call
                // in this frame.
                PhysicsEnvironmentContext* __physicsEnvironment = stackalloc PhysicsEnvironmentContext[1];
                __physicsEnvironment->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, __physicsEnvironment);

                for (int __particleIterator = 0; __particleIterator < layer.ParticlesCount; __particleIterator++)
                {
                    // 粒子生命周期处理(可能执行KeyFrame.Next)

                    if (ProcessLifeTime(&__an_Particles[__particleIterator], layer.KeyFrames, __timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, __physicsEnvironment, &__an_Particles[__particleIterator], __timeInSeconds);
                    }
                    else
                    {
                        // 当KeyFrame.Next执行失败时，移除粒子
                        if (NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &__an_Particles[__particleIterator]) == false)
                        {
                            // Removal is swap-with-last: the birth-layer context is removed at the
                            // same index, and the last particle is copied into this slot.
                            __birthLayer.RemoveEmitter(__particleIterator);
                            layer.ParticlesCount--;
                            __an_Particles[__particleIterator] = __an_Particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added this frame's time; taking it back lets
                            // the rerun below add it once more without aging the particle twice.
                            __an_Particles[__particleIterator].ElapsedTime -= __timeInSeconds;
                        }
                        // Reruns this index, either for the particle just swapped in, which has
                        // not yet been processed this frame, or for the same particle with its new
                        // keyframe rates.
                        __particleIterator--;
                        continue;
                    }

                    // The child context at the particle's index mirrors the particle so the birth
                    // layer can emit from it.
                    ref EmitterContext __childEmitter = ref __birthLayer.EmitterContexts[__particleIterator];
                    // The old position is kept so the child layer can spread its emissions along
                    // this frame's movement.
                    __childEmitter.PrevPosition = __childEmitter.Position;
                    __childEmitter.Position = __an_Particles[__particleIterator].RenderPosition;
                    __childEmitter.Direction = __an_Particles[__particleIterator].Direction;
                    __childEmitter.Color.R = __an_Particles[__particleIterator].ColorR;
                    __childEmitter.Color.G = __an_Particles[__particleIterator].ColorG;
                    __childEmitter.Color.B = __an_Particles[__particleIterator].ColorB;
                    __childEmitter.Color.A = __an_Particles[__particleIterator].ColorA;
                    __childEmitter.Size.X = __an_Particles[__particleIterator].RenderSizeX;
                    __childEmitter.Size.Y = __an_Particles[__particleIterator].RenderSizeY;
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] __emitterContexts = layer.EmitterContexts;
                // The uint cast turns a negative limit into a large value, which the Capacity
                // clamp then bounds.
                uint __aPratcleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (__aPratcleLimit > layer.Capacity)
                    __aPratcleLimit = layer.Capacity;

                // 创建Burst粒子
                for (int __emitterIterator = 0; __emitterIterator < layer.EmittersCount; __emitterIterator++)
                {
                    ref EmitterContext __emitterContext = ref __emitterContexts[__emitterIterator];
                    // A burst count left over when the limit is reached stays on the context and
                    // is emitted in a later frame.
                    while (__emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < __aPratcleLimit)
                    {
                        // Delta 0 places burst particles at the context's current position.
                        InitParticle(random, layer, ref __emitterContext, origin, transform, &__an_Particles[layer.ParticlesCount], 0);

                        // The return value is not checked here; a particle with no next keyframe
                        // is handled by the life-time check in a later Update.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &__an_Particles[layer.ParticlesCount]);

                        // PrevPosition equals Position, so the child's first interpolation covers
                        // no distance.
                        ref EmitterContext __childEmitter = ref __birthLayer.AddEmitter();
                        __childEmitter.Position = __an_Particles[layer.ParticlesCount].RenderPosition;
                        __childEmitter.PrevPosition = __childEmitter.Position;
                        __childEmitter.Direction = __an_Particles[layer.ParticlesCount].Direction;
                        __childEmitter.Color.R = __an_Particles[layer.ParticlesCount].ColorR;
                        __childEmitter.Color.G = __an_Particles[layer.ParticlesCount].ColorG;
                        __childEmitter.Color.B = __an_Particles[layer.ParticlesCount].ColorB;
                        __childEmitter.Color.A = __an_Particles[layer.ParticlesCount].ColorA;
                        __childEmitter.Size.X = __an_Particles[layer.ParticlesCount].RenderSizeX;
                        __childEmitter.Size.Y = __an_Particles[layer.ParticlesCount].RenderSizeY;
                        // The new child context gets the birth layer's initial burst and an empty
                        // time accumulator.
                        __childEmitter.EmitParticleCount = __birthLayer.EmitterEnvironment.InitialParticleCount;
                        __childEmitter.EmitCount = 0.0f;
                        __childEmitter.LifeTime = __an_Particles[layer.ParticlesCount].LifeTime;

                        // 如果是分层功能的情况下要直接设置发射概率
                        __childEmitter.ElapsedTime = random.NextFloat() <= __birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;
                        __emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment __emitter = ref layer.EmitterEnvironment;
                float __emissionRate = __emitter.EmissionRate;
                if (__emissionRate > 0)
                {
                    // 连续创建的Particle
                    for (int __emitterIterator = 0; __emitterIterator < layer.EmittersCount; __emitterIterator++)
                    {
                        ref EmitterContext __emitterContext = ref __emitterContexts[__emitterIterator];

                        // ElapsedTime advances for every context, including those outside Duration
                        // or the emit window.
                        float __lastElapsed = (__emitterContext.ElapsedTime += __timeInSeconds);
                        // A context that failed its probability roll never emits over time.
                        if (__lastElapsed < 0) continue;
                        // Duration -1 means the context emits for its whole life.
                        if ((__emitter.Duration == -1 || __lastElapsed <= __emitter.Duration))
                        {
                            // 当初始化定义了StartEmitTimePercent以及EndEmitTimePercent定义EmitParticle的末尾生效
                            if (__emitter.StartEmitTimePercent != 0.0f || __emitter.EndEmitTimePercent != 1.0f)
                            {
                                // The emit window is a fraction of the context's LifeTime; start
                                // 0.2 and end 0.8 with LifeTime 5 emit only from 1 s to 4 s.
                                float __startEmitElapsed = __emitter.StartEmitTimePercent * __emitterContext.LifeTime;
                                float __endEmitElapsed = __emitter.EndEmitTimePercent * __emitterContext.LifeTime;
                                // Skipping here leaves EmitCount as it was, so no emission time
                                // builds up outside the window.
                                if (__emitterContext.ElapsedTime < __startEmitElapsed || __emitterContext.ElapsedTime > __endEmitElapsed)
                                    continue;
                            }

                            // 这里做粒子发射
                            float __jumpTime = __emitterContext.EmitCount + __timeInSeconds;
                            // EmissionRate is seconds per particle: with rate 0.1, accumulator
                            // 0.05 and a 0.016 s frame, jumpTime is 0.066 and nothing is emitted;
                            // with a 0.25 s frame it is 0.3, and particles come out with leftover
                            // times 0.2, 0.1 and about 0.
                            while (__jumpTime >= __emissionRate)
                            {
                                // At the limit the loop stops, and the remaining time is trimmed
                                // below.
                                if (layer.ParticlesCount >= __aPratcleLimit) break;

                                // 根据EmissionRate分担时间单位
                                __jumpTime -= __emissionRate;

                                // The leftover divided by the frame time places the birth along
                                // the emitter's path; leftover 0.2 in a 0.25 s frame gives delta
                                // 0.8.
                                InitParticle(random, layer, ref __emitterContext, origin, transform, &__an_Particles[layer.ParticlesCount], 
                                    __jumpTime * __invTimeInSeconds);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &__an_Particles[layer.ParticlesCount]);

                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&__an_Particles[layer.ParticlesCount], layer.KeyFrames, __jumpTime);
                                // Each successful NextKeyFrame is checked again with zero time,
                                // because the leftover was already added.
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &__an_Particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&__an_Particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // If the particle is not kept, ParticlesCount does not grow, so
                                // the next InitParticle writes over this slot.
                                if (kept)
                                {
                                    ref EmitterContext __childEmitter = ref __birthLayer.AddEmitter();
                                    // PrevPosition is taken before the leftover step, so the child
                                    // context's movement covers the particle's first partial step.
                                    __childEmitter.PrevPosition = __an_Particles[layer.ParticlesCount].RenderPosition;
                                    StepParticle(layer.PhysicsEnvironment, __physicsEnvironment, &__an_Particles[layer.ParticlesCount], __jumpTime);
                                    __childEmitter.Position = __an_Particles[layer.ParticlesCount].RenderPosition;
                                    __childEmitter.Direction = __an_Particles[layer.ParticlesCount].Direction;
                                    __childEmitter.Color.R = __an_Particles[layer.ParticlesCount].ColorR;
                                    __childEmitter.Color.G = __an_Particles[layer.ParticlesCount].ColorG;
                                    __childEmitter.Color.B = __an_Particles[layer.ParticlesCount].ColorB;
                                    __childEmitter.Color.A = __an_Particles[layer.ParticlesCount].ColorA;
                                    __childEmitter.Size.X = __an_Particles[layer.ParticlesCount].RenderSizeX;
                                    __childEmitter.Size.Y = __an_Particles[layer.ParticlesCount].RenderSizeY;
                                    __childEmitter.EmitParticleCount = __birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // This stores leftover minus frame time; leftover 0.2 in a
                                    // 0.25 s frame gives -0.05, which becomes 0.2 once the same
                                    // 0.25 s is added to it.
                                    __childEmitter.EmitCount = __jumpTime - (float)__timeInSeconds;
                                    __childEmitter.LifeTime = __an_Particles[layer.ParticlesCount].LifeTime;

                                    // 如果是分层功能的情况下要直接设置发射概率
                                    __childEmitter.ElapsedTime = random.NextFloat() <= __birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // 这里处理超出部分，直接将这些超出的时间进行取模操作就可以了
                            if (__jumpTime >= __emissionRate)
                                __jumpTime %= __emissionRate;
                            __emitterContext.EmitCount = __jumpTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex points at the keyframe the particle is heading toward, because
        /// NextKeyFrame has already advanced it.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle , KeyFrame2[] keyFrames , float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // Time is added even when false is returned; with LifeTime 2 and a keyframe start of
            // 0.5, this stays true until age 1.0.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Multiplies gravity and wind by the layer scale into the per-frame context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Applies the rates set by NextKeyFrame, then integrates acceleration into Direction,
        /// Direction and wind into Position, and finally blends the drawn position.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context , 
            Particle15974472* particle , float timeInSeconds)
        {
            // The deltas are per-second rates, so the target values are reached exactly when the
            // next keyframe starts.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D __a = Vector2D.Zero;
            // At the emit point the radial direction is undefined, so radial and tangential
            // acceleration are skipped there.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D __t = default;
                Vector2D.Normalize(in particle->Position, out __t);
                // The perpendicular (y, -x) gives the tangential direction; positive RadialAccel
                // pushes away from the emit point.
                Vector2D __w = new Vector2D(__t.Y, -__t.X);
                __t.X *= particle->RadialAccel;
                __t.Y *= particle->RadialAccel;
                __w.X *= particle->TangentialAccel;
                __w.Y *= particle->TangentialAccel;
                __a.X = __t.X + __w.X;
                __a.Y = __t.Y + __w.Y;
            }

            __a.X += context->Gravity.X;
            __a.Y += context->Gravity.Y;

            // 增加磁力的影响
            Vector2D __m;
            // The magnetic pull grows with the distance from the unblended position to
            // MagneticPoint.
            __m.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            __m.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(__a, __m, out __a);

            // 增加空气阻力的影响
            Vector2D __aoe;
            // The drag is proportional to the current velocity and points against it.
            __aoe.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            __aoe.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(__a, __aoe, out __a);

            // Velocity is updated before position, so the position step uses the new velocity.
            particle->Direction.X += __a.X * timeInSeconds;
            particle->Direction.Y += __a.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and does not build up in Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // 这里做粒子的漂移处理
            float __blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            // Only RenderPosition is blended, so the drift does not build up in Position; age 1 of
            // 2 with a multiplier of 0.5 gives a weight of 0.25 toward BlendPosition.
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, __blendAlpha, out particle->RenderPosition);
        }

        /// <summary>
        /// Sets per-second rates that carry color, size and frame from their current values to the
        /// next keyframe's randomized targets by that keyframe's start time.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes , Particle15974472* particle)
        {
            // At the last keyframe the particle either dies, by returning false, or restarts from
            // keyframe 0 with its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // The flags of the keyframe being left decide which properties animate toward the next
            // one.
            ref KeyFrame2 __currentFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags __currentFlags = __currentFrame.UpdateFlags;

            // After the increment, ProcessLifeTime measures against the new keyframe's start time.
            particle->KeyFrameIndex++;
            float __timeDown , __t , __r , __g , __b , __a;
            ref KeyFrame2 __nextFrame = ref keyframes[particle->KeyFrameIndex];
            // This is the inverse of the time left: LifeTime 2, start 0.5 and age 0.4 give 1/0.6,
            // so a color going from 0.2 to 0.8 changes by 1.0 per second.
            __timeDown = 1.0f / (__nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((__currentFlags & ParticlesFlags.ColorR) != 0)
            {
                __t = 1.0f - random.NextFloat() * 2.0f;
                // Color targets are scaled by the mask sampled at birth, so the masked tint holds
                // across keyframes.
                __r = __nextFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = ((__r + __nextFrame.ColorVariance.R * __t) - particle->ColorR) * __timeDown;
            }
            else particle->DeltaColorR = 0.0f;

            if ((__currentFlags & ParticlesFlags.ColorG) != 0)
            {
                __t = 1.0f - random.NextFloat() * 2.0f;
                __g = __nextFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = ((__g + __nextFrame.ColorVariance.G * __t) - particle->ColorG) * __timeDown;
            }
            else particle->DeltaColorG = 0.0f;

            if ((__currentFlags & ParticlesFlags.ColorB) != 0)
            {
                __t = 1.0f - random.NextFloat() * 2.0f;
                __b = __nextFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = ((__b + __nextFrame.ColorVariance.B * __t) - particle->ColorB) * __timeDown;
            }
            else particle->DeltaColorB = 0.0f;

            if ((__currentFlags & ParticlesFlags.ColorA) != 0)
            {
                __t = 1.0f - random.NextFloat() * 2.0f;
                __a = __nextFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = ((__a + __nextFrame.ColorVariance.A * __t) - particle->ColorA) * __timeDown;
            }
            else particle->DeltaColorA = 0.0f;

            if ((__currentFlags & ParticlesFlags.SizeX) != 0)
            {
                __t = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = ((__nextFrame.Size.X + __nextFrame.SizeVariance.X * __t) - particle->SizeX) * __timeDown;
            }
            else particle->DeltaSizeX = 0.0f;

            if ((__currentFlags & ParticlesFlags.SizeY) != 0)
            {
                __t = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = ((__nextFrame.Size.Y + __nextFrame.SizeVariance.Y * __t) - particle->SizeY) * __timeDown;
            }
            else particle->DeltaSizeY = 0.0f;

            // The draw happens on both branches; it is used either for the keyframe frame target
            // or for the emitter's frame speed.
            __t = 1.0f - random.NextFloat() * 2.0f;
            if ((__currentFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = ((__nextFrame.Frame + __nextFrame.FrameVariance * __t) - particle->Frame) * __timeDown;
            }
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * __t;

            return true;
        }
    }
}
