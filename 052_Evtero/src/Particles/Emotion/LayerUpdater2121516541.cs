/*
 * Runs one frame of a particle layer whose particles each drive an emitter context in a child
 * "birth" layer. Update first ages every live particle with ProcessLifeTime. It moves a particle
 * with StepParticle while the particle is short of its target keyframe, and otherwise moves it to
 * the next keyframe with NextKeyFrame or removes it. Each survivor's position, velocity, colour
 * and size are then copied into the birth-layer context at the same index. Next, new particles
 * come from this layer's own contexts, first as pending bursts and then at a fixed interval. Each
 * new particle is built by InitParticle, given its first keyframe rates by NextKeyFrame, and
 * paired with a new birth-layer context.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2121516541 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets the layer's ParticlesData byte
        /// buffer as an array of these records.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Fills a new particle from the emitter settings and keyframe 0, blended with its parent
        /// context. delta is the fraction of the frame by which the particle is backdated: 0 places
        /// it at the context's current position, and larger values move it back toward
        /// PrevPosition.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin,
             in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D value, vector2D;

            // Ref alias, so the emitter's fields are read in place rather than through a copy.
            ref Emitter emitter = ref layer.Emitter;

            // Maps a random value r to 1 - 2r, a factor from -1 to 1 when r is from 0 to 1, so
            // each value is spread evenly around its base by up to its variance; this pattern
            // repeats for every randomized field below.
            float var = 1f - random.NextFloat() * 2f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0f;

            // EmitPosition = Position + (PrevPosition - Position) * delta. For example, delta 0.25
            // places the particle a quarter of the way back toward where the parent was last
            // frame.
            Vector2D prevPosDelta = default;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevPosDelta);
            Vector2D.Multiply(in prevPosDelta, delta, out prevPosDelta);
            Vector2D.Add(in emitterContext.Position, in prevPosDelta, out (*particle).EmitPosition);

            // The emitter function supplies the base local offset (its shape); it relies on
            // Prepare having been called earlier in the same Update.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out vector2D);

            // Adds up to ±PositionVariance of jitter, then shifts by the emitter's position
            // relative to origin, all still in local, untransformed space.
            value.X = random.NextFloat();
            vector2D.X += (value.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            vector2D.X += emitter.EmitterPosition.X - origin.X;

            // Same jitter and shift for Y, drawing its own random value.
            value.Y = random.NextFloat();
            vector2D.Y += (value.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            vector2D.Y += emitter.EmitterPosition.Y - origin.Y;

            (*particle).Position.X = transform.A * vector2D.X + transform.B * vector2D.Y;
            (*particle).Position.Y = transform.C * vector2D.X + transform.D * vector2D.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Angle and AngleVariance are in degrees. The unit direction is rotated and scaled by
            // the same 2x2 transform as the offset, so it stays consistent with the transformed
            // position.
            var = 1f - random.NextFloat() * 2f;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out float cos, out float sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;

            // Scales the unit direction by a randomized speed; parent velocity is added
            // afterwards, weighted by SpeedInheritance.
            var = 1f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * var;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;

            // Radial and tangential accelerations are fixed per particle here and applied by
            // StepParticle relative to the particle's offset from its EmitPosition.
            var = 1f - random.NextFloat() * 2f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;
            // Tangential acceleration also gets its own random roll, independent of the radial
            // one.
            var = 1f - random.NextFloat() * 2f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;

            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Each colour channel is a linear blend of keyframe 0's colour and the parent
            // context's colour weighted by ColorInheritance, plus a variance term. For example, R
            // 1.0, parent R 0.0 and inheritance 0.25 give 0.75 before variance.
            var = 1f - random.NextFloat() * 2f;

            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * var;
            // Green draws a fresh random factor, so channel variances are independent.
            var = 1f - random.NextFloat() * 2f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * var;
            // Blue follows the same blend and variance as red.
            var = 1f - random.NextFloat() * 2f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * var;
            // Alpha is blended and varied like the colour channels.
            var = 1f - random.NextFloat() * 2f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * var;

            // Size uses the same blend, weighted by SizeInheritance, and RenderSize starts equal
            // to Size so the first context copy sees a valid value.
            var = 1f - random.NextFloat() * 2f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            (*particle).RenderSizeX = (*particle).SizeX;
            // Height draws its own random factor, independent of width.
            var = 1f - random.NextFloat() * 2f;
            (*particle).SizeY = layer.KeyFrames[0].Size.Y;
            (*particle).SizeY = (*particle).SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            (*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * var;
            (*particle).RenderSizeY = (*particle).SizeY;

            // Starting frame comes from keyframe 0; FrameSpeed comes from the emitter, and
            // NextKeyFrame may replace it.
            var = 1f - random.NextFloat() * 2f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;
            // Frame speed is randomized around the emitter's base by up to FrameSpeedVariance.
            var = 1f - random.NextFloat() * 2f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
        }

        /// <summary>
        /// Order matters: existing particles are aged and synced to their birth-layer contexts
        /// first, then bursts are emitted, then timed emission runs. frameTime is in milliseconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale,
            float frameTime)
        {
            // Converts milliseconds to seconds, e.g. 16 ms becomes 0.016 s; invDelta turns a time
            // offset inside this frame into the fraction InitParticle expects.
            float deltaTimeInSeconds = frameTime * 0.001f;
            float invDelta = 1f / deltaTimeInSeconds;

            layer.ElapsedTime += deltaTimeInSeconds;

            // Pins the managed byte buffer so pointers into it stay valid for the whole update.
            fixed (byte* particleData = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)particleData;
            
                // Particle i of this layer owns context i of the birth layer; removal and creation
                // below keep that pairing.
                Layer birthLayer = layer.BirthLayer;

                // One per-frame context holds the elapsed time plus gravity and wind scaled for
                // this frame, shared by every StepParticle call below.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsContext).ElapsedTime = layer.ElapsedTime;

                // Gravity and wind are multiplied component-wise by scale, so later steps use the
                // scaled values.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsContext);

                // ParticlesCount can shrink inside this loop, so the bound is re-read on every
                // pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle is still before its target keyframe's start time;
                    // only then is it moved.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTimeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[i], deltaTimeInSeconds);
                    }
                    else
                    {
                        // Failure ends the particle: it is replaced by the last particle and the
                        // birth-layer context at the same index is removed, keeping indices
                        // aligned.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The birth layer's context is removed at the same index as the
                            // particle, preserving the pairing.
                            birthLayer.RemoveEmitter(i);
                            layer.ParticlesCount--;

                            // Swap-remove: the last live particle fills slot i so the array stays
                            // packed; order is not kept.
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The age added by ProcessLifeTime is undone, because the retry below
                            // adds deltaTimeInSeconds again; without this the particle would age
                            // twice this frame.
                            particles[i].ElapsedTime -= deltaTimeInSeconds;
                        }

                        // Re-runs slot i, either for the particle moved into it or for the same
                        // particle against its new keyframe.
                        i--;
                        continue;
                    }

                    // Reached only by particles that were stepped; their latest state is published
                    // to the child context they drive.
                    ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];

                    // The old position is kept as PrevPosition so child particles emitted this
                    // frame can be backdated along the parent's path.
                    emitterContext.PrevPosition = emitterContext.Position;
                    emitterContext.Position = particles[i].RenderPosition;

                    // Velocity is published so child emitters can inherit it through
                    // SpeedInheritance.
                    emitterContext.Direction = particles[i].Direction;
                    // Colour is published for the child's ColorInheritance blend.
                    emitterContext.Color.R = particles[i].ColorR;
                    // Green channel for the child's colour blend.
                    emitterContext.Color.G = particles[i].ColorG;
                    // Blue channel for the child's colour blend.
                    emitterContext.Color.B = particles[i].ColorB;
                    // Alpha for the child's colour blend.
                    emitterContext.Color.A = particles[i].ColorA;
                    // Rendered size is published for the child's SizeInheritance blend.
                    emitterContext.Size.X = particles[i].RenderSizeX;
                    // Rendered height for the child's size blend.
                    emitterContext.Size.Y = particles[i].RenderSizeY;
                }

                // Must run before any InitParticle call below, since those call Emit on the same
                // emitter function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                var emitterContexts = layer.EmitterContexts;

                // The limit is clamped to Capacity so the write slot particles[ParticlesCount]
                // stays inside the buffer.
                uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = (uint)layer.Capacity;
                }

                // Burst phase: each context emits its pending EmitParticleCount at once, stopping
                // early when the limit is reached; the rest stays pending for later frames.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];

                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
                    {
                        // Delta 0 places burst particles at the context's current position; they
                        // are not physics-stepped this frame.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);

                        // Sets up the rates toward keyframe 1.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each new particle gets a fresh child context seeded from its own state,
                        // with PrevPosition equal to Position since it has no motion yet.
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

                        // The child gets its own burst count from the birth layer's settings.
                        newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        newEmitterContext.EmitCount = 0f;

                        newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // A failed probability roll sets ElapsedTime to float.MinValue, which the
                        // timed-emission check below skips.
                        newEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                // EmissionRate is used as the interval in seconds between timed emissions, e.g.
                // 0.05 gives one particle every 50 ms; 0 or less turns timed emission off.
                float deltaTime = environment.EmissionRate;

                if (deltaTime > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        ref float elapsedTime = ref emitterContext.ElapsedTime;

                        // Advances the context's own clock and keeps the new value for the checks
                        // below.
                        float elapsedTimeTmp = elapsedTime += deltaTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTimeTmp < 0) continue;

                        // A Duration of -1 means no limit; otherwise emission stops once the
                        // context is older than Duration.
                        if (environment.Duration != -1f && elapsedTimeTmp > environment.Duration)
                        {
                            continue;
                        }

                        // Skipped when the window is the full lifetime (0 to 1). For example,
                        // LifeTime 2 s with start 0.25 and end 0.5 emits only while the context is
                        // between 0.5 s and 1.0 s old.
                        if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                        {
                            float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                            
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries time left over from earlier frames. For example,
                        // interval 0.05, carry 0.03 and frame 0.04 give 0.07: one particle is
                        // emitted and 0.02 remains.
                        float elapsedTimeOffset = emitterContext.EmitCount + deltaTimeInSeconds;

                        while (elapsedTimeOffset >= deltaTime && layer.ParticlesCount < particlesLimit)
                        {
                            // After subtracting, elapsedTimeOffset is how long ago in this frame
                            // the particle was born; InitParticle receives it as a fraction of the
                            // frame, e.g. 0.02 / 0.04 = 0.5, halfway back toward PrevPosition.
                            elapsedTimeOffset -= deltaTime;

                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount],
                                elapsedTimeOffset * invDelta);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, elapsedTimeOffset);
                            // Each extra keyframe move restarts from the new target with no more
                            // time added.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // If the particle ended, the count is not increased, so the slot is
                            // reused by the next emission.
                            if (kept)
                            {
                                // PrevPosition is the position at birth and Position the one after
                                // the catch-up step, so the child context spans the particle's
                                // first moments.
                                ref EmitterContext newEmitterContext = ref birthLayer.AddEmitter();
                                newEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                // The physics step uses only the particle's leftover age, so it is
                                // not moved for the whole frame.
                                StepParticle(in layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount],
                                    elapsedTimeOffset);

                                newEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;

                                // Velocity after the catch-up step is published for the child's
                                // SpeedInheritance.
                                newEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                newEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                newEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                newEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                newEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                newEmitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                newEmitterContext.Size.Y = particles[layer.ParticlesCount].RenderSizeY;

                                // The child's burst count again comes from the birth layer's
                                // settings.
                                newEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // The child's carry starts at the birth offset minus this frame's
                                // delta, so when its own timed emission next adds a frame's time
                                // it begins near the particle's actual age.
                                newEmitterContext.EmitCount = elapsedTimeOffset - deltaTimeInSeconds;
                                newEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                // Same probability roll as burst particles; a failed roll keeps
                                // the child from timed emission.
                                newEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }

                        // When the limit stops emission with time left over, the carry is wrapped
                        // to less than one interval so the backlog does not build up across
                        // frames.
                        if (elapsedTimeOffset >= deltaTime)
                        {
                            elapsedTimeOffset %= deltaTime;
                        }

                        // Stores the leftover time for the next frame's accumulation.
                        emitterContext.EmitCount = elapsedTimeOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and returns whether it is still before the current
        /// target keyframe's start, StartTimePercent × LifeTime; e.g. 0.5 × 2 s means true until
        /// 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[]
            keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;

            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Fills the shared context with gravity and wind scaled component-wise by scale; called
        /// once per Update before any StepParticle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Applies one explicit time step: colour, size and frame change linearly by their rates,
        /// velocity takes the summed acceleration, then the offset moves by the new velocity plus
        /// wind.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle,
            float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
            (*particle).RenderSizeY = (*particle).SizeY;

            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            // Radial and tangential terms are measured from the offset to EmitPosition; a zero
            // offset has no direction, so it is skipped rather than normalized.
            Vector2D accel = Vector2D.Zero;

            if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f)
            {
                Vector2D radial = default;
                Vector2D.Normalize(in (*particle).Position, out radial);

                // The radial unit vector turned a quarter turn, giving the tangential direction.
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= (*particle).RadialAccel;
                radial.Y *= (*particle).RadialAccel;
                tangential.X *= (*particle).TangentialAccel;
                tangential.Y *= (*particle).TangentialAccel;

                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            // Gravity is the frame-scaled value from the shared context.
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            Vector2D magnetDelta;
            // Pull toward MagneticPoint grows with the particle's distance from it, scaled by
            // MagneticForce.
            magnetDelta.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magnetDelta.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magnetDelta, out accel);

            Vector2D airResistance;
            // Drag is proportional to velocity and opposes it.
            airResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in airResistance, out accel);

            (*particle).Direction.X += accel.X * timeInSeconds;
            (*particle).Direction.Y += accel.Y * timeInSeconds;

            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // Render position is pulled toward BlendPosition by the fraction of lifetime elapsed
            // times BlendAlphaMultiplier; this changes only RenderPosition, not the simulated
            // Position.
            float mixT = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, mixT,
                out (*particle).RenderPosition);

            // A cubic Bézier offset sampled at the fraction of lifetime elapsed is added on top of
            // the blended render position.
            float cubicT = (*particle).ElapsedTime / (*particle).LifeTime;
            Vector2D cubicResult = default;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1,
                in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, cubicT, out cubicResult);
            Vector2D.Add(in (*particle).RenderPosition, in cubicResult, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Advances the particle to its next keyframe and sets per-second rates so each flagged
        /// value reaches that keyframe's value plus variance when its start time arrives. Returns
        /// false when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // Already at the last keyframe: without Loopback, or with no lifetime, the particle is
            // finished. With Loopback its keyframe index and age restart at 0.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // A lifetime of 0 or less would make ProcessLifeTime fail again right after every
                // restart, and the callers' retry loops would never finish; looping also needs a
                // keyframe 1 to advance to.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f)
                {
                    return false;
                }
                
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0f;
            }

            ref KeyFrame2 prevKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // Flags are taken from the keyframe being left, so they decide which values change on
            // the way into the next one; unflagged values get a rate of 0 and hold steady.
            ParticlesFlags flags = prevKeyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;
            
            float invDt;
            float time;
            float value;
            
            ref KeyFrame2 keyFrame = ref keyframes[(*particle).KeyFrameIndex];

            // Inverse of the time left until the new target keyframe. For example, alpha 1, target
            // 0, target at 1.0 s and age 0 give DeltaColorA = -1 per second.
            invDt = 1f / (keyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

            // A random value is drawn only when the flag is set, so clearing a flag changes the
            // later random sequence.
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                time = 1f - random.NextFloat() * 2f;
                value = keyFrame.Color.R;
                (*particle).DeltaColorR = (value + keyFrame.ColorVariance.R * time - (*particle).ColorR) * invDt;
            }
            else
            {
                (*particle).DeltaColorR = 0f;
            }

            // Green uses the same target-minus-current-over-time rate.
            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                time = 1f - random.NextFloat() * 2f;
                value = keyFrame.Color.G;
                (*particle).DeltaColorG = (value + keyFrame.ColorVariance.G * time - (*particle).ColorG) * invDt;
            }
            else
            {
                (*particle).DeltaColorG = 0f;
            }

            // Blue uses the same rate calculation as red and green.
            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                time = 1f - random.NextFloat() * 2f;
                value = keyFrame.Color.B;
                (*particle).DeltaColorB = (value + keyFrame.ColorVariance.B * time - (*particle).ColorB) * invDt;
            }
            else
            {
                (*particle).DeltaColorB = 0f;
            }

            // Alpha uses the same rate calculation as the other channels.
            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                time = 1f - random.NextFloat() * 2f;
                value = keyFrame.Color.A;
                (*particle).DeltaColorA = (value + keyFrame.ColorVariance.A * time - (*particle).ColorA) * invDt;
            }
            else
            {
                (*particle).DeltaColorA = 0f;
            }

            // Width rates are computed the same way as colour rates.
            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                time = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * time - (*particle).SizeX) * invDt;
            }
            else
            {
                (*particle).DeltaSizeX = 0f;
            }

            // Height rates are computed the same way as width.
            if ((flags & ParticlesFlags.SizeY) != 0)
            {
                time = 1f - random.NextFloat() * 2f;
                (*particle).DeltaSizeY = (keyFrame.Size.Y + keyFrame.SizeVariance.Y * time - (*particle).SizeY) * invDt;
            }
            else
            {
                (*particle).DeltaSizeY = 0f;
            }

            // Drawn before the branch, so both frame cases use exactly one random value.
            time = 1f - random.NextFloat() * 2f;

            // If set, FrameSpeed is chosen to reach the target frame on time; otherwise it is
            // re-rolled from the emitter's base speed and variance.
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                (*particle).FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * time - (*particle).Frame) * invDt;
            }
            else
            {
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * time;
            }

            // The particle continues, with its rates now aimed at the new target keyframe.
            return true;
        }
    }
}
