/*
 * Simulates one particle layer per frame over a raw byte buffer viewed as Particle5750856 records.
 * Update works in three passes. The first ages each live particle and integrates it with
 * StepParticle while it is between keyframes. When a particle reaches a keyframe, NextKeyFrame
 * advances it, and a particle with no keyframe left is removed and its final state seeds an
 * emitter on the death layer. The second and third passes spawn particles, first from each emitter
 * context's burst count and then over time at EmissionRate; InitParticle sets each one up,
 * NextKeyFrame gives it rates, and a new birth-layer emitter context is seeded from it. The first
 * pass reads birth-layer context i for particle i, and all random draws come from one
 * XorshiftRandom in a fixed order.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Components;

#pragma warning disable IDE1006
#pragma warning disable CS0660 // Type defines operator == or operator != but does not override Object.Equals(object o)
#pragma warning disable CS0661 // Type defines operator == or operator != but does not override Object.GetHashCode()

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1045939711 : LayerUpdater
    {
        /// <summary>
        /// Update indexes ParticlesData as a packed array of this struct, one record per live
        /// particle up to ParticlesCount.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Fills a new particle from the emitter settings, the first keyframe and the spawning
        /// emitter context. delta is a fraction of the context's last move: EmitPosition = Position
        /// + (PrevPosition - Position) * delta, so 0 spawns at the current position and 1 at the
        /// previous one. Each randomized value draws its own number from random, so the draw order
        /// fixes the result for a given seed.
        /// </summary>
        protected unsafe void InitParticle(Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D random1, position;
            ref Emitter emitter = ref layer.Emitter;
            // For a NextFloat between 0 and 1 this gives a factor between -1 and 1 that scales a
            // variance; the same formula is repeated for every randomized field below.
            float variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variation;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0.0f;
            Vector2D value = default;
            // With a 16 ms frame, Update passes a leftover of 8 ms as 0.008 * 62.5 = 0.5, which
            // places the spawn halfway between Position and PrevPosition.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out value);
            Vector2D.Multiply(in value, delta, out value);
            Vector2D.Add(in emitterContext.Position, in value, out (*particle).EmitPosition);
            // The emitter shape function gives a local offset. Each axis then gets a uniform
            // jitter of up to PositionVariance and is shifted by the emitter offset relative to
            // origin. The result goes through the 2x2 matrix A B C D with no translation, and
            // RenderPosition is EmitPosition plus that transformed offset.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            random1.X = random.NextFloat();
            position.X += (random1.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            random1.Y = random.NextFloat();
            position.Y += (random1.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * position.X + transform.B * position.Y;
            (*particle).Position.Y = transform.C * position.X + transform.D * position.Y;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            variation = 1.0f - random.NextFloat() * 2.0f;
            float num, num1;
            // The angle in degrees, with its variance, becomes a unit direction that goes through
            // the same matrix and is then scaled by the randomized speed. The context's own
            // Direction is added afterwards, weighted by SpeedInheritance, so that part is not
            // scaled by speed.
            Utils.MathHelper.CosSin(Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variation), out num, out num1);
            (*particle).Direction.X = transform.A * num + transform.B * num1;
            (*particle).Direction.Y = transform.C * num + transform.D * num1;
            variation = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * variation;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variation;
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variation;
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Each color channel blends the first keyframe color toward the context color by
            // ColorInheritance and then adds variance. For example, keyframe R 1.0, context R 0.2
            // and inheritance 0.25 give 0.75 + 0.05 = 0.8 before the variance term. Size uses the
            // same blend with SizeInheritance.
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR = (*particle).ColorR + layer.KeyFrames[0].ColorVariance.R * variation;
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG = (*particle).ColorG + layer.KeyFrames[0].ColorVariance.G * variation;
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB = (*particle).ColorB + layer.KeyFrames[0].ColorVariance.B * variation;
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA = (*particle).ColorA + layer.KeyFrames[0].ColorVariance.A * variation;
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX = (*particle).SizeX + layer.KeyFrames[0].SizeVariance.X * variation;
            (*particle).RenderSizeX = (*particle).SizeX;
            // Rotate and Frame start from keyframe 0 with variance only and no inheritance;
            // FrameSpeed comes from the emitter and may be replaced by NextKeyFrame.
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variation;
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variation;
            variation = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variation;
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds in three passes: existing particles, burst
        /// emission per emitter context, then rate emission. Each pass that creates or removes a
        /// particle also adds or removes a birth-layer context, and each particle that ends adds a
        /// death-layer context.
        /// </summary>
        public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform,
            in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds. delta is the inverse of the frame step in seconds and
            // turns leftover emission time into a 0 to 1 fraction of the frame for InitParticle.
            float elapsedTime = frameTime * 0.001f;
            float delta = 1.0f / elapsedTime;
            layer.ElapsedTime += elapsedTime;
            // Pins the managed byte buffer so the particle pointers stay valid for the whole
            // update.
            fixed (byte* particlesData = layer.ParticlesData)
            {
                Particle5750856* _particles = (Particle5750856*)particlesData;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;
                // The scaled physics values live in one stack-allocated context that every
                // StepParticle call of this update shares.
                PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
                (*physicsContext).ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, in scale, physicsContext);
                // ParticlesCount can shrink inside the loop, so the bound is read again on each
                // pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not reached its target keyframe yet and is
                    // simply integrated; otherwise its keyframe advances or the particle ends.
                    if (ProcessLifeTime(&_particles[i], layer.KeyFrames, elapsedTime))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsContext, &_particles[i], elapsedTime);
                    }
                    else
                    {
                        // No further keyframe: the particle ends and its final state seeds an
                        // emitter on the death layer.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &_particles[i]))
                        {
                            // The birth-layer context at i pairs with particle i, so it is removed
                            // along with the particle.
                            birthLayer.RemoveEmitter(i);
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = _particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = _particles[i].Direction;
                            emitterContext.Color.R = _particles[i].ColorR;
                            emitterContext.Color.G = _particles[i].ColorG;
                            emitterContext.Color.B = _particles[i].ColorB;
                            emitterContext.Color.A = _particles[i].ColorA;
                            emitterContext.Size.X = _particles[i].RenderSizeX;
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = _particles[i].LifeTime;
                            // An emitter that fails the probability roll starts at float.MinValue,
                            // which keeps it below zero, so the rate loop skips it.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                            // The last particle moves into slot i. The i-- below then makes the
                            // loop process that moved particle, which has not been aged yet this
                            // frame.
                            layer.ParticlesCount--;
                            _particles[i] = _particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added this frame's time. Taking it back lets
                            // the pass through i-- add it once against the new keyframe, so the
                            // particle ages only once per frame.
                            _particles[i].ElapsedTime -= elapsedTime;
                        }
                        // Processes the same slot again, either with its new keyframe or with the
                        // particle moved in from the end. A particle whose next keyframe is also
                        // already past keeps advancing within this frame.
                        i--;
                        continue;
                    }
                    // Copies the stepped particle's state into its paired birth-layer context.
                    // PrevPosition keeps the last frame's position so spawn points can be
                    // interpolated along the motion.
                    ref EmitterContext birthEmitterContext = ref birthLayer.EmitterContexts[i];
                    birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                    birthEmitterContext.Position = _particles[i].RenderPosition;
                    birthEmitterContext.Direction = _particles[i].Direction;
                    birthEmitterContext.Color.R = _particles[i].ColorR;
                    birthEmitterContext.Color.G = _particles[i].ColorG;
                    birthEmitterContext.Color.B = _particles[i].ColorB;
                    birthEmitterContext.Color.A = _particles[i].ColorA;
                    birthEmitterContext.Size.X = _particles[i].RenderSizeX;
                }
                // Prepare runs once, before any InitParticle call of this update, and all the Emit
                // calls come after it.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The cast to uint turns a negative ParticleLimit into a large value, which the
                // clamp then lowers to Capacity, so the limit is never above Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                // Burst pass: each context spends its EmitParticleCount until it reaches zero or
                // the layer is full, and any count left stays on the context. These particles
                // spawn at the context's current position (delta 0) and are not aged.
                for (int ei = 0; ei < layer.EmittersCount; ei++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[ei];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &_particles[layer.ParticlesCount], 0.0f);
                        // Moves the particle from keyframe 0 to 1 and computes its per-second
                        // rates toward keyframe 1.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &_particles[layer.ParticlesCount]);
                        // Pairs the particle with a new birth-layer context, seeded from its start
                        // state and given the birth layer's initial burst count.
                        ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                        birthEmitterContext.Position = _particles[layer.ParticlesCount].RenderPosition;
                        birthEmitterContext.PrevPosition = birthEmitterContext.Position;
                        birthEmitterContext.Direction = _particles[layer.ParticlesCount].Direction;
                        birthEmitterContext.Color.R = _particles[layer.ParticlesCount].ColorR;
                        birthEmitterContext.Color.G = _particles[layer.ParticlesCount].ColorG;
                        birthEmitterContext.Color.B = _particles[layer.ParticlesCount].ColorB;
                        birthEmitterContext.Color.A = _particles[layer.ParticlesCount].ColorA;
                        birthEmitterContext.Size.X = _particles[layer.ParticlesCount].RenderSizeX;
                        birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        birthEmitterContext.EmitCount = 0.0f;
                        birthEmitterContext.LifeTime = _particles[layer.ParticlesCount].LifeTime;
                        // Same probability roll as for death-layer emitters.
                        birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // Rate pass: EmissionRate acts as the seconds between particles, since emitCount
                // gathers seconds and loses one EmissionRate per spawn. A rate of zero or below
                // turns this pass off.
                if (emissionRate > 0.0f)
                {
                    for (int ei = 0; ei < layer.EmittersCount; ei++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[ei];
                        ref float elapsedTime1 = ref emitterContext.ElapsedTime;
                        // Updates the context's own age in place before the checks, so it keeps
                        // aging even while it is outside its emission window.
                        float emitterElapsedTime = elapsedTime1 += elapsedTime;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0) continue;
                        // A Duration of -1 means no end to emission; any other value stops
                        // emission once the context is older than Duration.
                        if (emitterEnvironment.Duration != -1.0f && emitterElapsedTime > emitterEnvironment.Duration)
                            continue;
                        // The window test is skipped for the default 0 to 1 span. Otherwise the
                        // window is a share of the context's LifeTime: with LifeTime 2, start 0.25
                        // and end 0.75, the context emits only between 0.5 and 1.5 seconds of age.
                        if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }
                        // Worked example: rate 0.005, a stored 0.002 and a frame of 0.016 give
                        // 0.018. That spawns three particles with leftovers 0.013, 0.008 and
                        // 0.003, and 0.003 is stored.
                        float emitCount = emitterContext.EmitCount + elapsedTime;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;
                            // emitCount is how far back within this frame the particle was due, so
                            // emitCount * delta places it that fraction of the way back toward
                            // PrevPosition.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &_particles[layer.ParticlesCount], emitCount * delta);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &_particles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&_particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &_particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&_particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // Only a particle that survives its leftover aging gets a
                                // birth-layer context and is counted. A dropped one is overwritten
                                // by the next spawn in the same slot.
                                ref EmitterContext birthEmitterContext = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before the leftover step and Position
                                // after it, so the birth context sees the movement made during the
                                // leftover time.
                                birthEmitterContext.PrevPosition = _particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, physicsContext, &_particles[layer.ParticlesCount], emitCount);
                                birthEmitterContext.Position = _particles[layer.ParticlesCount].RenderPosition;
                                birthEmitterContext.Direction = _particles[layer.ParticlesCount].Direction;
                                birthEmitterContext.Color.R = _particles[layer.ParticlesCount].ColorR;
                                birthEmitterContext.Color.G = _particles[layer.ParticlesCount].ColorG;
                                birthEmitterContext.Color.B = _particles[layer.ParticlesCount].ColorB;
                                birthEmitterContext.Color.A = _particles[layer.ParticlesCount].ColorA;
                                birthEmitterContext.Size.X = _particles[layer.ParticlesCount].RenderSizeX;
                                birthEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Stores the leftover minus this frame's step; adding one frame's
                                // elapsedTime, as this rate pass does for its contexts, gives the
                                // leftover back.
                                birthEmitterContext.EmitCount = emitCount - elapsedTime;
                                birthEmitterContext.LifeTime = _particles[layer.ParticlesCount].LifeTime;
                                birthEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                                layer.ParticlesCount++;
                            }
                        }
                        // Reached only when the layer filled before the backlog was spent. The
                        // modulo drops whole missed periods so no burst builds up for later
                        // frames; for example, 0.012 with rate 0.005 keeps 0.002.
                        if (emitCount >= emissionRate)
                            emitCount %= emissionRate;
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Ages the particle and reports whether it is still before its target keyframe, which
        /// starts at StartTimePercent of LifeTime. With LifeTime 2 and StartTimePercent 0.5 this
        /// stays true until the age reaches 1 second. A timeInSeconds of zero only repeats the
        /// check.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Multiplies gravity and wind by the layer scale once per update, so StepParticle reads
        /// the scaled values from the shared context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds using the rates set by NextKeyFrame, so each
        /// value moves linearly toward its target keyframe. Velocity is updated from the summed
        /// forces first, and position from the new velocity after. Wind moves position directly and
        /// does not change velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context,
            Particle5750856* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
            Vector2D force = Vector2D.Zero;
            // Radial and tangential acceleration depend on the direction from the emit point,
            // which is undefined at a zero offset, so a particle exactly at its emit point gets
            // neither.
            if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
            {
                Vector2D.Normalize(in (*particle).Position, out Vector2D normalPosition);
                // The tangent is the normal turned a quarter turn, perpendicular to the radial
                // direction.
                Vector2D tangent = new Vector2D(normalPosition.Y, -normalPosition.X);
                normalPosition.X *= (*particle).RadialAccel;
                normalPosition.Y *= (*particle).RadialAccel;
                tangent.X *= (*particle).TangentialAccel;
                tangent.Y *= (*particle).TangentialAccel;
                force.X = normalPosition.X + tangent.X;
                force.Y = normalPosition.Y + tangent.Y;
            }
            force.X += (*context).Gravity.X;
            force.Y += (*context).Gravity.Y;
            Vector2D magneticForce;
            // Pulls toward MagneticPoint with a force proportional to the distance from the
            // particle's world position.
            magneticForce.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in force, in magneticForce, out force);
            Vector2D airResistance;
            // Air resistance opposes the current velocity in proportion to its size.
            airResistance.X = -((*particle).Direction.X) * physicsEnvironment.AirResistance;
            airResistance.Y = -((*particle).Direction.Y) * physicsEnvironment.AirResistance;
            Vector2D.Add(in force, in airResistance, out force);
            (*particle).Direction.X += force.X * timeInSeconds;
            (*particle).Direction.Y += force.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += (*context).Wind.X * timeInSeconds;
            (*particle).Position.Y += (*context).Wind.Y * timeInSeconds;
            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
            // RenderPosition is mixed toward BlendPosition by the age fraction times
            // BlendAlphaMultiplier: at half its lifetime with a multiplier of 0.4, the factor is
            // 0.2. Position itself is not blended and RenderPosition is rebuilt from it first, so
            // the pull does not build up between steps.
            float timePercent = ((*particle).ElapsedTime / (*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, timePercent, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Moves the particle's target to the next keyframe and sets per-second rates, so each
        /// flagged value reaches the new target, with its variance, when the age reaches that
        /// keyframe's start. Returns false and changes nothing when the last keyframe is passed and
        /// no loop applies.
        /// </summary>
        protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // Loopback starts again at keyframe 0 and sets the particle's age back to zero. A
            // particle with no lifetime ends even with Loopback.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                // With fewer than two keyframes there is no keyframe 1 to target after looping, so
                // the particle ends.
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
                    return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0.0f;
            }
            ref KeyFrame2 prevKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The flags come from the keyframe being left, so they decide which values animate
            // over the coming segment.
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;
            (*particle).KeyFrameIndex++;
            float deltaTime, variation, keyFrameValue, keyColorG, keyColorB, keyColorA;
            ref KeyFrame2 keyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The inverse of the time left until the new target. With LifeTime 2, StartTimePercent
            // 0.75 and age 1, it is 1 / 0.5 = 2, so a ColorR going from 0.2 to 1.0 gets a rate of
            // 0.8 * 2 = 1.6 per second.
            deltaTime = 1.0f / (keyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            // A cleared flag sets the rate to zero, which holds the value where it is until a
            // later keyframe.
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                variation = 1.0f - random.NextFloat() * 2.0f;
                keyFrameValue = keyFrame.Color.R;
                (*particle).DeltaColorR = (keyFrameValue + keyFrame.ColorVariance.R * variation - (*particle).ColorR) * deltaTime;
            }
            else (*particle).DeltaColorR = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                variation = 1.0f - random.NextFloat() * 2.0f;
                keyColorG = keyFrame.Color.G;
                (*particle).DeltaColorG = (keyColorG + keyFrame.ColorVariance.G * variation - (*particle).ColorG) * deltaTime;
            }
            else (*particle).DeltaColorG = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                variation = 1.0f - random.NextFloat() * 2.0f;
                keyColorB = keyFrame.Color.B;
                (*particle).DeltaColorB = (keyColorB + keyFrame.ColorVariance.B * variation - (*particle).ColorB) * deltaTime;
            }
            else (*particle).DeltaColorB = 0.0f;
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                variation = 1.0f - random.NextFloat() * 2.0f;
                keyColorA = keyFrame.Color.A;
                (*particle).DeltaColorA = (keyColorA + keyFrame.ColorVariance.A * variation - (*particle).ColorA) * deltaTime;
            }
            else (*particle).DeltaColorA = 0.0f;
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                variation = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * variation - (*particle).SizeX) * deltaTime;
            }
            else (*particle).DeltaSizeX = 0.0f;
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                variation = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaRotate = (keyFrame.Rotate + keyFrame.RotateVariance * variation - (*particle).Rotate) * deltaTime;
            }
            else (*particle).DeltaRotate = 0.0f;
            // This number is drawn in both cases. With the Frame flag, the frame animates toward
            // the keyframe value; without it, FrameSpeed is rolled again from the emitter's speed
            // and variance.
            variation = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                keyFrameValue = keyFrame.Frame;
                (*particle).FrameSpeed = (keyFrameValue + keyFrame.FrameVariance * variation - (*particle).Frame) * deltaTime;
            }
            else (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variation;
            return true;
        }
    }
}
