/*
 * Advances one particle layer per frame and spawns its new particles, while each live particle
 * also feeds an emitter context of the birth layer at the same index. Update first ages each
 * particle through its keyframes, steps its physics and copies its position, velocity, color and
 * size into that context; particles past their last keyframe are swap-removed and their
 * birth-layer emitter is removed. It then emits bursts from each of this layer's own contexts,
 * then emits by time interval, aging each new particle by its leftover time. InitParticle sets
 * starting values, NextKeyFrame sets per-second rates toward the next keyframe, ProcessLifeTime
 * checks the keyframe deadline and StepParticle integrates values and motion.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2121778669 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads ParticlesData as a packed array of
        /// records this size.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle7848008);
            }
        }

        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the context it is born
        /// from. delta places the birth point between the context's current position (0) and its
        /// previous one (1). Every value draws from the shared generator in a fixed order, so
        /// adding, removing or reordering a draw changes every later particle for the same seed.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D randomAdjust;
            Vector2D position;

            ref Emitter emitter = ref layer.Emitter;

            float rand;

            // Maps a draw x to 1 - 2x, so variance is added on either side of the base value: x =
            // 0.25 gives 0.5, and LifeTime 2 with variance 0.5 becomes 2.25.
            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D deltaPosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with delta 0.68 the
            // particle starts 68% of the way back along the context's last move.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);

            // The emitter shape's offset, before jitter and before the transform; it is kept local
            // so the same value can also seed the direction below.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            randomAdjust.X = random.NextFloat();
            // Jitter here uses 2x - 1 rather than 1 - 2x, which is the same symmetric range around
            // zero.
            position.X += (randomAdjust.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            randomAdjust.Y = random.NextFloat();
            position.Y += (randomAdjust.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Position is the 2x2 transform applied to the local offset and stays relative to
            // EmitPosition; physics works on this offset, and RenderPosition is their sum.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The direction starts from the untransformed local offset measured from the point
            // -DirectionOrigin, so with DirectionOrigin zero particles fly outward from the
            // emitter point.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;

            // A zero vector is left as it is rather than normalized, so such a particle gets no
            // speed from the emitter and moves only by inherited velocity and forces.
            if (position.X != 0 || position.Y != 0)
            {
                Vector2D.Normalize(in position, out position);
            }

            // The same transform is applied to the unit direction before the random speed scales
            // it into a velocity.
            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            rand = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * rand;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

            // Adds the parent context's velocity scaled by SpeedInheritance, so a particle born
            // from a moving parent carries part of its motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Blends the keyframe color with the context color by ColorInheritance: Color.R 1,
            // context 0.2 and inheritance 0.5 give 0.6 before the variance is added.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;
            // Size and RenderSize start equal; StepParticle keeps them in step, and the context
            // copies take RenderSize.
            particle->RenderSizeX = particle->SizeX;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rand;
            particle->RenderSizeY = particle->SizeY;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rand;

            rand = 1.0f - random.NextFloat() * 2.0f;
            // This starting frame speed lasts only until the NextKeyFrame call that follows
            // InitParticle, which replaces FrameSpeed.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
        }

        /// <summary>
        /// frameTime is taken in milliseconds and turned into seconds; a frameTime of zero makes
        /// the inverse below infinite.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float frameTimeInSeconds = frameTime * 0.001f;
            float inverseFrameTimeInSeconds = 1.0f / frameTimeInSeconds;

            layer.ElapsedTime += frameTimeInSeconds;

            // The byte array is pinned so the particle pointers stay valid for the whole pass.
            fixed (byte* particlePtr = layer.ParticlesData)
            {
                Particle7848008* particles = (Particle7848008 *)particlePtr;

                Layer birthLayer = layer.BirthLayer;
                // One physics context per call on the stack, holding gravity and wind already
                // scaled by scale, shared by every StepParticle call in this pass.
                PhysicsEnvironmentContext* physicsEinvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEinvironmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEinvironmentContext);

                // ParticlesCount can drop inside this loop, so the bound is reread each pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time first; true means the particle is still
                    // before its current keyframe deadline and is stepped normally.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEinvironmentContext, &particles[i], frameTimeInSeconds);
                    }
                    else
                    {
                        // Past the deadline: either the particle has no further keyframe and is
                        // removed, or it moves to the next keyframe and the same slot is checked
                        // again.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Particle i pairs with birthLayer.EmitterContexts[i], so its
                            // birth-layer emitter is removed together with it.
                            birthLayer.RemoveEmitter(i);

                            layer.ParticlesCount--;
                            // Swap-remove: the last particle moves into slot i, and the i-- below
                            // makes sure that moved particle is processed too.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Undoes the time ProcessLifeTime just added, since the retry adds it
                            // again; several keyframes can be crossed in one frame this way. After
                            // a loopback this takes ElapsedTime from 0 to minus one frame, and the
                            // retry brings it back to 0.
                            particles[i].ElapsedTime -= frameTimeInSeconds;
                        }
                        // Retries slot i, which now holds either the same particle at its next
                        // keyframe or the particle swapped in from the end.
                        i--;
                        continue;
                    }

                    // Only survivors reach here; the birth-layer context takes the particle's new
                    // state, so any particles it emits start from the updated position.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;
                    emitterContext.Direction = particles[i].Direction;

                    emitterContext.Color.R = particles[i].ColorR;
                    emitterContext.Color.G = particles[i].ColorG;
                    emitterContext.Color.B = particles[i].ColorB;
                    emitterContext.Color.A = particles[i].ColorA;

                    emitterContext.Size.X = particles[i].RenderSizeX;
                    emitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Prepare is called once before any InitParticle in this pass, so every Emit call
                // below sees the prepared parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;

                // The room for particles is the smaller of ParticleLimit and Capacity; a negative
                // limit becomes a large unsigned value, so Capacity then sets the bound.
                uint spareParticles = (uint)(layer.EmitterEnvironment.ParticleLimit);
                if (spareParticles > layer.Capacity)
                {
                    spareParticles = layer.Capacity;
                }

                // Burst pass: each context emits its pending EmitParticleCount at once, at its
                // current position.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    // When the limit is reached, the remaining count is kept and the burst goes on
                    // in a later frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < spareParticles)
                    {
                        // delta 0 puts the burst at the context's current position, with no
                        // interpolation back along its path.
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], 0);
                        // Moves the new particle from keyframe 0 to 1 and sets its per-second
                        // rates; the return value is not checked here.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // The new particle gets a birth-layer context at the index it is about to
                        // occupy, which keeps the two arrays paired.
                        ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();
                        newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        newEmitterContext.PrevPosition = newEmitterContext.Position;
                        newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                        newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                        newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        newEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                        // The child context starts with the birth layer's initial burst count,
                        // which a birth-layer update emits as its own burst.
                        newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;

                        newEmitterContext.EmitCount = 0.0f;
                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // An emitter that loses the EmitProbability roll starts at float.MinValue.
                        // Adding frame times never brings it back near zero, so the rate pass
                        // skips it as a context below zero and it never emits by rate.
                        newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;

                // EmissionRate acts as the interval in seconds between emissions; zero or less
                // turns the rate pass off.
                if (emissionRate > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        ref float elapsedTime = ref emitterContext.ElapsedTime;

                        float elapsedTimeInLoop = elapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTimeInLoop < 0) continue;

                        // Duration -1 means no limit; after Duration the context is skipped, and
                        // its EmitCount is not advanced while skipped.
                        if (emitterEnvironment.Duration != -1.0f && elapsedTimeInLoop > emitterEnvironment.Duration)
                        {
                            continue;
                        }

                        // Emission is limited to a window within the context's lifetime: LifeTime
                        // 2 with percents 0.25 and 0.5 emits only while ElapsedTime is from 0.5 to
                        // 1.0.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
                            emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float st = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float et = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                            if (emitterContext.ElapsedTime < st || emitterContext.ElapsedTime > et)
                            {
                                continue;
                            }
                        }

                        // Accumulated time since the last emission: EmitCount 0.02 plus a 0.25 s
                        // frame gives 0.27, which at interval 0.1 emits particles with 0.17 and
                        // 0.07 s left.
                        float currentEmitTime = emitterContext.EmitCount + frameTimeInSeconds;

                        while (currentEmitTime >= emissionRate && layer.ParticlesCount < spareParticles)
                        {
                            currentEmitTime -= emissionRate;

                            // The time left over is how long ago this particle was due, so
                            // currentEmitTime / frame time places it along the context's path:
                            // 0.17 / 0.25 = 0.68 of the way back.
                            InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], currentEmitTime * inverseFrameTimeInSeconds);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged and stepped by its own leftover time. If
                            // that time passes a keyframe, the particle moves on to its next
                            // keyframe as a live particle does, and it is not counted only when
                            // NextKeyFrame ends it.
                            bool visible = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, currentEmitTime);
                            while (!visible && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                visible = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (visible)
                            {
                                // A particle that is not counted gets no context, and its slot is
                                // reused by the next emission.
                                ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();
                                newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                // PrevPosition is read before stepping and Position after, so the
                                // child context's first move matches the particle's catch-up step.
                                StepParticle(layer.PhysicsEnvironment, physicsEinvironmentContext, &particles[layer.ParticlesCount], currentEmitTime);
                                newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;

                                newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;

                                newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                newEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                                newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;

                                // Stored one frame time below the age: age 0.07 with a 0.25 s
                                // frame gives -0.18, so adding one frame time in a later rate pass
                                // yields 0.07.
                                newEmitterContext.EmitCount = currentEmitTime - frameTimeInSeconds;
                                newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                newEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // Only left at or above the interval when the particle limit stopped the
                        // loop; the modulo drops the whole intervals, so 0.35 at interval 0.1
                        // becomes about 0.05.
                        if (currentEmitTime >= emissionRate)
                        {
                            currentEmitTime %= emissionRate;
                        }

                        emitterContext.EmitCount = currentEmitTime;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle's age and reports whether it is still before the start of the
        /// keyframe it is moving toward. With LifeTime 2 and keyframe 1 at 0.5, it returns true
        /// while ElapsedTime is below 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale once per Update; StepParticle reads only
        /// these scaled values, not the raw ones in the environment.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Moves every animated value along by its per-second rate for timeInSeconds, then
        /// integrates motion in the offset Position. RenderPosition is rebuilt from scratch at the
        /// end, so the blend and curve offsets affect drawing only and never feed back into
        /// physics.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7848008* particle, float timeInSeconds)
        {
            // The deltas come from NextKeyFrame and are set so that linear steps reach each
            // keyframe target at the keyframe's time.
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

            Vector2D acceleration = Vector2D.Zero;
            Vector2D tmp;

            // Radial and tangential acceleration need a direction from the emit point, so a
            // particle exactly on that point gets neither.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D radialAccel;
                Vector2D tangentialAccel;

                Vector2D.Normalize(particle->Position, out radialAccel);
                // (y, -x) is the radial unit vector turned a quarter circle, giving the tangential
                // axis.
                tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

                radialAccel.X *= particle->RadialAccel;
                radialAccel.Y *= particle->RadialAccel;

                tangentialAccel.X *= particle->TangentialAccel;
                tangentialAccel.Y *= particle->TangentialAccel;

                acceleration.X = radialAccel.X + tangentialAccel.X;
                acceleration.Y = radialAccel.Y + tangentialAccel.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            // The magnetic pull grows with distance: it is MagneticForce times the vector from the
            // particle's absolute position (EmitPosition + Position) to MagneticPoint.
            tmp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            tmp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(acceleration, tmp, out acceleration);

            // Drag opposes the current velocity in proportion to it, scaled by AirResistance.
            tmp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            tmp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(acceleration, tmp, out acceleration);

            // Velocity is updated before position, so the position step below uses the new
            // velocity.
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly and is not added to the velocity, so it does not
            // build up over frames.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The mix amount grows with age: ElapsedTime 1 of LifeTime 2 with multiplier 0.4 gives
            // 0.2.
            float interpolationAmount = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, interpolationAmount, out particle->RenderPosition);

            float coefficient = particle->ElapsedTime / particle->LifeTime;
            Vector2D blend;
            // Adds an offset from a cubic Bezier curve sampled at the particle's age fraction, on
            // top of the blended position.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, coefficient,  out blend);
            Vector2D.Add(particle->RenderPosition, blend, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates so each flagged value
        /// reaches its target when that keyframe's time arrives. Returns false only when the
        /// particle is on its last keyframe and cannot loop back; Update then removes it.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            // Looping back needs Loopback, at least two keyframes and a positive lifetime; it
            // restarts the particle at keyframe 0 with age 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            // Flags come from the keyframe being left and decide which values move during the
            // coming interval.
            ref KeyFrame2 keyframe0 = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyframe0.UpdateFlags;
            particle->KeyFrameIndex++;

            float inverseInterval;
            float rand;
            float current;

            ref KeyFrame2 keyframe1 = ref keyframes[particle->KeyFrameIndex];

            // Time left until the next keyframe, measured from the actual age, so a particle that
            // overshot the previous keyframe still arrives on time: target at 0.5 of LifeTime 2
            // with age 0.2 gives 1 / 0.8.
            inverseInterval = 1.0f / (keyframe1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Example: ColorA 1 moving to target 0 over 0.8 s gives a rate of -1.25 per second; a
            // value without its flag gets rate 0 and is held.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                current = keyframe1.Color.R;
                particle->DeltaColorR = (current + keyframe1.ColorVariance.R * rand - particle->ColorR) * inverseInterval;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                current = keyframe1.Color.G;
                particle->DeltaColorG = (current + keyframe1.ColorVariance.G * rand - particle->ColorG) * inverseInterval;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                current = keyframe1.Color.B;
                particle->DeltaColorB = (current + keyframe1.ColorVariance.B * rand - particle->ColorB) * inverseInterval;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                current = keyframe1.Color.A;
                particle->DeltaColorA = (current + keyframe1.ColorVariance.A * rand - particle->ColorA) * inverseInterval;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframe1.Size.X + keyframe1.SizeVariance.X * rand - particle->SizeX) * inverseInterval;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (keyframe1.Size.Y + keyframe1.SizeVariance.Y * rand - particle->SizeY) * inverseInterval;
            }
            else
            {
                particle->DeltaSizeY = 0.0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                rand = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyframe1.Rotate + keyframe1.RotateVariance * rand - particle->Rotate) * inverseInterval;
            }
            else
            {
                particle->DeltaRotate = 0.0f;
            }

            // This draw is made whether or not the Frame flag is set, unlike the flagged draws
            // above, which happen only for set flags.
            rand = 1.0f - random.NextFloat() * 2.0f;

            // With Frame set, FrameSpeed is chosen to reach the keyframe's frame on time;
            // otherwise a new speed is drawn from the emitter's base and variance.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyframe1.Frame + keyframe1.FrameVariance * rand - particle->Frame) * inverseInterval;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
            }

            return true;
        }
    }
}
