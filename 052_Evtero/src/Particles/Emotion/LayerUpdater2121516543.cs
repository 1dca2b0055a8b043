/*
 * Advances one particle layer per frame: it ages and moves the layer's particles through keyframed
 * color, size and frame animation, and emits new particles from the layer's emitter contexts. Each
 * live particle drives the birth layer's emitter context at the same index, refreshed every frame
 * with the particle's position, velocity, color and size. A particle that ends hands its state to
 * a new context in the death layer. Update first steps existing particles and removes finished
 * ones, then emits each context's initial burst, then emits at the configured rate. InitParticle
 * seeds a particle, NextKeyFrame sets its per-second rates toward the next keyframe, and
 * StepParticle applies physics and those rates.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2121516543 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, the stride used by the Particle7585864* indexing in
        /// Update.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle7585864);

        /// <summary>
        /// Seeds a particle from the emitter settings and keyframe 0. Each "1 - 2 × NextFloat"
        /// turns a value in [0,1) into (-1,1], so every base value is spread by up to ± its
        /// variance. The draws happen in a fixed order, so reordering them changes what a given
        /// seed produces. Callers follow this with NextKeyFrame to set rates toward keyframe 1.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
        {
            Vector2D temp;
            ref Emitter emitter = ref layer.Emitter;
            float rnd = 1.0f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rnd;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            Vector2D a;
            // EmitPosition = Position + (PrevPosition − Position) × delta: delta 0 places the
            // particle at the context's current position, and delta 0.5 places it halfway back
            // along the context's last move.
            Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out a);
            Vector2D.Multiply(a, delta, out a);
            Vector2D.Add(emitterContext.Position, a, out particle->EmitPosition);
            // The emitter shape gives an offset p that is relative to EmitPosition, not an
            // absolute position.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var p);
            temp.X = random.NextFloat();
            p.X += (temp.X * 2f - 1f) * emitter.PositionVariance.X;
            p.X += emitter.EmitterPosition.X - origin.X;
            temp.Y = random.NextFloat();
            p.Y += (temp.Y * 2f - 1f) * emitter.PositionVariance.Y;
            p.Y += emitter.EmitterPosition.Y - origin.Y;
            // p is rotated and scaled by the 2×2 matrix [A B; C D]. Position stays an offset from
            // EmitPosition, and RenderPosition is their sum.
            particle->Position.X = transform.A * p.X + transform.B * p.Y;
            particle->Position.Y = transform.C * p.X + transform.D * p.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            rnd = 1.0f - random.NextFloat() * 2f;
            // Angle is in degrees and gives the starting heading, which passes through the same
            // matrix and is then scaled by speed to give the velocity in Direction.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rnd), out var cos, out var sin);
            particle->Direction.X = transform.A * cos + transform.B * sin;
            particle->Direction.Y = transform.C * cos + transform.D * sin;
            rnd = 1.0f - random.NextFloat() * 2f;
            float speed = emitter.Speed + emitter.SpeedVariance * rnd;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rnd;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rnd;
            // Part of the emitting context's velocity is added, scaled by SpeedInheritance; 0
            // ignores the context's velocity entirely.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // Linear blend between keyframe 0 and the context's color: Color.R 1, context R 0 and
            // ColorInheritance 0.25 give 0.75, before the variance is added.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rnd;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rnd;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rnd;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rnd;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size uses the same blend as color, with SizeInheritance. RenderSize starts equal to
            // Size.
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rnd;
            particle->RenderSizeX = particle->SizeX;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * rnd;
            particle->RenderSizeY = particle->SizeY;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rnd;
            rnd = 1.0f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
        }

        /// <summary>
        /// Runs in three phases over the pinned particle array: step or retire existing particles,
        /// then burst emission, then rate-based emission. The particle count only changes within
        /// those phases.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds: 16 gives 0.016 s, and invStepTime 62.5 turns a time
            // offset inside the frame into InitParticle's delta.
            float timeInSeconds = frameTime * 0.001f;
            float invStepTime = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (void* bytes = layer.ParticlesData)
            {
                Particle7585864* particles = (Particle7585864*)bytes;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                // One stack context holds the layer age and the scaled gravity and wind, shared by
                // every StepParticle call in this update.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                physicsContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle has not reached the start time of the keyframe it is
                    // heading toward; only then is it stepped.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        // A false return means the particle ended. It becomes a death-layer
                        // emitter and is swap-removed.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Particle i and the birth layer's context i are paired, which is why
                            // the same index is removed here as in the swap below.
                            birthLayer.RemoveEmitter(i);
                            ref EmitterContext ctx = ref deathLayer.AddEmitter();
                            // The death context starts at rest: PrevPosition equals Position, so
                            // child particles in its first emission get no spread along a path.
                            ctx.Position = particles[i].RenderPosition;
                            ctx.PrevPosition = ctx.Position;
                            ctx.Direction = particles[i].Direction;
                            ctx.Color.R = particles[i].ColorR;
                            ctx.Color.G = particles[i].ColorG;
                            ctx.Color.B = particles[i].ColorB;
                            ctx.Color.A = particles[i].ColorA;
                            ctx.Size.X = particles[i].RenderSizeX;
                            ctx.Size.Y = particles[i].RenderSizeY;
                            ctx.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            ctx.EmitCount = 0f;
                            ctx.LifeTime = particles[i].LifeTime;
                            // A failed roll sets float.MinValue, so the elapsed time stays
                            // negative. The rate-based loop in this class skips contexts with
                            // negative elapsed time.
                            ctx.ElapsedTime = ((random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue);
                            // Swap-remove: the last particle moves into slot i. Particle order is
                            // not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The particle will be processed again at the same index, and
                            // ProcessLifeTime adds the frame time again; subtracting here keeps it
                            // from being counted twice.
                            particles[i].ElapsedTime -= timeInSeconds;
                        }
                        // Revisits index i, which now holds either the swapped-in particle or the
                        // same particle with its new keyframe target.
                        i--;
                        continue;
                    }
                    // The child context follows the particle. Keeping the old Position as
                    // PrevPosition lets InitParticle place that context's particles along the path
                    // of this step.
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
                // Called once, before any InitParticle in this update calls Emit with the same
                // parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The smaller of the configured limit and the layer's capacity; both emission
                // loops stop at it so they never write past the array.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext ctx2 = ref emitterContexts[j];
                    // Burst: each context sends out its remaining EmitParticleCount at once. It
                    // counts down, so a burst cut off by the limit resumes on a later update.
                    while (ctx2.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // Delta 0 places burst particles at the context's current position. They
                        // are not stepped this frame.
                        InitParticle(random, layer, ref ctx2, origin, transform, &particles[layer.ParticlesCount], 0f);
                        // Moves the particle from keyframe 0 toward keyframe 1 and sets its
                        // per-second rates.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        ref EmitterContext emitterContext2 = ref birthLayer.AddEmitter();
                        emitterContext2.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterContext2.PrevPosition = emitterContext2.Position;
                        emitterContext2.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContext2.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContext2.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContext2.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContext2.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContext2.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterContext2.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext2.EmitCount = 0f;
                        emitterContext2.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterContext2.ElapsedTime = ((random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue);
                        layer.ParticlesCount++;
                        ctx2.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // Seconds between particles: 0.01 means 100 per second. Zero or less turns off
                // rate-based emission.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate <= 0f)
                {
                    return;
                }
                for (int i2 = 0; i2 < layer.EmittersCount; i2++)
                {
                    ref EmitterContext ctx3 = ref emitterContexts[i2];
                    float duration = (ctx3.ElapsedTime += timeInSeconds);
                    // A context that failed its probability roll never emits over time.
                    if (duration < 0) continue;
                    // A Duration of -1 means the context emits for as long as it exists.
                    if (emitterEnvironment.Duration == -1f || duration <= emitterEnvironment.Duration)
                    {
                        // The window is a fraction of the context's lifetime: 0.2 and 0.8 with
                        // LifeTime 2 allow emission only between 0.4 s and 1.6 s.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * ctx3.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * ctx3.LifeTime;
                            if (ctx3.ElapsedTime < startEmitTime || ctx3.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }
                        // The leftover from the last frame plus this frame: 0.005 + 0.016 = 0.021.
                        // With rate 0.01, particles are emitted at dt 0.011 and then at 0.001, and
                        // 0.001 is carried over.
                        float dt = ctx3.EmitCount + timeInSeconds;
                        while (dt >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            dt -= emissionRate;
                            // After the subtraction, dt is how long ago in this frame the particle
                            // was born, so dt × invStepTime gives its point along the context's
                            // path (0.011 × 62.5 ≈ 0.69 of the way back).
                            InitParticle(random, layer, ref ctx3, origin, transform, &particles[layer.ParticlesCount], dt * invStepTime);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The particle is aged and stepped by the time left in the frame. If
                            // that time passes a keyframe, the particle moves on to its next
                            // keyframe as a live particle does, and it is not counted only when
                            // NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, dt);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref EmitterContext emitterContext2 = ref birthLayer.AddEmitter();
                                // PrevPosition is set before the catch-up step and Position after
                                // it, so the child context spans the particle's first movement.
                                emitterContext2.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], dt);
                                emitterContext2.Position = particles[layer.ParticlesCount].RenderPosition;
                                emitterContext2.Direction = particles[layer.ParticlesCount].Direction;
                                emitterContext2.Color.R = particles[layer.ParticlesCount].ColorR;
                                emitterContext2.Color.G = particles[layer.ParticlesCount].ColorG;
                                emitterContext2.Color.B = particles[layer.ParticlesCount].ColorB;
                                emitterContext2.Color.A = particles[layer.ParticlesCount].ColorA;
                                emitterContext2.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                emitterContext2.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Starts at minus the part of the frame before the particle's
                                // birth: dt 0.011 in a 0.016 frame gives -0.005.
                                emitterContext2.EmitCount = dt - timeInSeconds;
                                emitterContext2.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                emitterContext2.ElapsedTime = ((random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue);
                                layer.ParticlesCount++;
                            }
                        }
                        // Only reached when the particle limit stopped the loop. The backlog is
                        // cut to under one interval, so 0.035 at rate 0.01 becomes 0.005 instead
                        // of a catch-up burst later.
                        if (dt >= emissionRate)
                        {
                            dt %= emissionRate;
                        }
                        ctx3.EmitCount = dt;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time and compares it with the start time of the keyframe at KeyFrameIndex,
        /// which is the one being approached: StartTimePercent 0.5 and LifeTime 2 give true until
        /// an age of 1.0 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are multiplied by scale once per update, so each particle step uses the
        /// scaled vectors.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Color, size and frame change linearly at the rates set by NextKeyFrame. Velocity is
        /// updated before position, so each move uses the velocity from this step. Position
        /// collects only the physics. The blend and curve offsets are applied to RenderPosition
        /// afresh each step, so they never build up.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D force = Vector2D.Zero;
            // Radial and tangential acceleration are measured from EmitPosition. At a zero offset
            // there is no direction, so both are skipped.
            if (particle->Position.X != 0f || particle->Position.Y != 0f)
            {
                Vector2D normalizedPosition;
                Vector2D.Normalize(in particle->Position, out normalizedPosition);
                // Rotates the unit offset (x, y) to (y, −x), giving a direction at right angles to
                // the radius.
                Vector2D tangential = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);
                normalizedPosition.X *= particle->RadialAccel;
                normalizedPosition.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;
                force.X = normalizedPosition.X + tangential.X;
                force.Y = normalizedPosition.Y + tangential.Y;
            }
            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;
            Vector2D magneticForce;
            // Pulls toward MagneticPoint in proportion to the distance: twice as far gives twice
            // the pull.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(force, magneticForce, out force);
            Vector2D resistanceForce;
            // Drag opposes velocity in proportion to its size, scaled by AirResistance.
            resistanceForce.X = (0f - particle->Direction.X) * physicsEnvironment.AirResistance;
            resistanceForce.Y = (0f - particle->Direction.Y) * physicsEnvironment.AirResistance;
            Vector2D.Add(force, resistanceForce, out force);
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly without changing velocity, so drag never slows it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Moves the drawn position toward BlendPosition as the particle ages. At half its
            // lifetime with a multiplier of 1, it is drawn halfway there.
            float blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, blendFactor, out particle->RenderPosition);
            float t = particle->ElapsedTime / particle->LifeTime;
            // Adds the point at age fraction t on a cubic Bézier curve as an offset to the drawn
            // position.
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, t, out var temp);
            Vector2D.Add(particle->RenderPosition, temp, out particle->RenderPosition);
        }

        /// <summary>
        /// Advances to the next keyframe and sets per-second rates so each channel flagged on the
        /// current keyframe reaches the next keyframe's value, plus variance, at that keyframe's
        /// start time. Unflagged color and size channels get rate 0 and hold their values. Returns
        /// false when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
        {
            // On the last keyframe the particle dies unless Loopback restarts it from keyframe 0
            // with its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // With one keyframe, Loopback would reset to index 0 and then step to index 1,
                // past the end. The length check ends the particle instead.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            // The flags are read from the keyframe being left, not from the one being entered.
            ref KeyFrame2 curKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = curKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // This is one over the time left until the next keyframe starts. For example,
            // StartTimePercent 0.5 and LifeTime 2 with age 0.2 give 1/0.8 = 1.25, so alpha going
            // from 1 to 0 changes at −1.25 per second.
            float invDeltaTime = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float rnd2 = 1.0f - random.NextFloat() * 2f;
                float target = nextKeyFrame.Color.R;
                particle->DeltaColorR = (target + nextKeyFrame.ColorVariance.R * rnd2 - particle->ColorR) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float rnd2 = 1.0f - random.NextFloat() * 2f;
                float target2 = nextKeyFrame.Color.G;
                particle->DeltaColorG = (target2 + nextKeyFrame.ColorVariance.G * rnd2 - particle->ColorG) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float rnd2 = 1.0f - random.NextFloat() * 2f;
                float target3 = nextKeyFrame.Color.B;
                particle->DeltaColorB = (target3 + nextKeyFrame.ColorVariance.B * rnd2 - particle->ColorB) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float rnd2 = 1.0f - random.NextFloat() * 2f;
                float target4 = nextKeyFrame.Color.A;
                particle->DeltaColorA = (target4 + nextKeyFrame.ColorVariance.A * rnd2 - particle->ColorA) * invDeltaTime;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float rnd2 = 1.0f - random.NextFloat() * 2f;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * rnd2 - particle->SizeX) * invDeltaTime;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                float rnd2 = 1.0f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * rnd2 - particle->SizeY) * invDeltaTime;
            }
            else
            {
                particle->DeltaSizeY = 0f;
            }
            // This value is drawn whether or not the Frame flag is set. Without the flag, frame
            // speed goes back to the emitter's base value ± variance.
            float rnd = 1.0f - random.NextFloat() * 2f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * rnd - particle->Frame) * invDeltaTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }
            return true;
        }
    }
}
