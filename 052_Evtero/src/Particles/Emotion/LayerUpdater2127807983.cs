/*
 * Runs one layer of a 2D particle system each frame: it ages and moves live particles through
 * their keyframes, removes finished ones, and then creates new particles from the layer's emitter
 * contexts, both in bursts and by timed emission. Particles are stored as Particle13877320 structs
 * in the layer's byte buffer and are reached by pointer while Update pins that buffer. Each new
 * particle that is kept gets a context in the birth layer, which is refreshed from it every frame.
 * A removed particle hands its final state to a new context in the death layer. A new particle
 * must go through InitParticle and then NextKeyFrame before it is stepped, because NextKeyFrame
 * sets the per-second rates that StepParticle applies.
 */
namespace Evtero.Particles.Emotion
{
    using System;
    using System.Numerics;
    using System.Runtime.CompilerServices;
    using Evtero.Utils;

    public class LayerUpdater2127807983 : LayerUpdater
    {
        /// <summary>
        /// Reports the byte size of one particle struct, which is the stride used to read the
        /// layer's ParticlesData buffer as a Particle13877320 array.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle13877320);


        /// <summary>
        /// Fills a freshly claimed particle slot from the emitter settings, the spawning context
        /// and keyframe 0. The delta argument is not a time step but a fraction of the frame: 0 for
        /// bursts, and for timed emission the share of the frame that has passed since the particle
        /// was due. Rate fields such as DeltaColorR are left for NextKeyFrame to set.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
        {
            Vector2D p2, position;
            ref Emitter emitter = ref layer.Emitter;

            // If NextFloat returns values in [0,1], temp lies in [-1,1]. For example, LifeTime 2
            // with LifeTimeVariance 0.5 and a draw of 0.25 gives temp 0.5 and a lifetime of 2.25.
            float temp = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D positionDelta = default;
            // Places the emit point back along the context's last movement by the frame fraction.
            // With Position (10,0), PrevPosition (0,0) and delta 0.25, EmitPosition becomes (10,0)
            // + (-10,0)*0.25 = (7.5,0). A fraction of 0 uses the current position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out positionDelta);
            Vector2D.Multiply(in positionDelta, delta, out positionDelta);
            Vector2D.Add(in emitterContext.Position, in positionDelta, out particle->EmitPosition);

            // The emitter function supplies the base offset, which is then jittered by
            // PositionVariance and shifted by the emitter's position relative to origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

            // This draw, and the one for Y, also picks the texel read from the color mask further
            // down, so a particle's mask color is tied to its position jitter.
            p2.X = random.NextFloat();
            position.X += (p2.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;

            p2.Y = random.NextFloat();
            position.Y += (p2.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies the 2x2 matrix (A B / C D) to the offset. Position stays relative to
            // EmitPosition, and RenderPosition is the absolute sum of the two.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The direction is taken from the untransformed offset plus DirectionOrigin. An offset
            // of (3,4) normalizes to (0.6,0.8). A zero vector is left at zero, because normalizing
            // it would divide by zero, and so a particle at the exact direction origin starts with
            // no emitted speed.
            position.X += emitter.DirectionOrigin.X;
            position.Y += emitter.DirectionOrigin.Y;
            if (position.X != 0.0f || position.Y != 0.0f)
            {
                Vector2D.Normalize(in position, out position);
            }

            particle->Direction.X = transform.A * position.X + transform.B * position.Y;
            particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

            temp = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * temp;

            // Direction holds a velocity from here on, not a unit vector. StepParticle integrates
            // it and applies air resistance to it.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;

            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;

            // Adds a share of the spawning context's own velocity, so particles emitted from a
            // moving context keep part of its motion.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Maps the two position draws onto texel coordinates. Scaling by size minus one keeps
            // the index within 0..Width-1 and 0..Height-1 when the draws are in [0,1].
            int x = (int)(p2.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(p2.Y * (emitter.ColorMaskImageSize.Height - 1));

            // Reads the mask as a row-major array of 32-bit ARGB values, with the row stride equal
            // to the image width.
            var colorPtr = (uint*)emitter.ColorMaskImage;
            colorPtr += x + y * emitter.ColorMaskImageSize.Width;

            Color tempColor;
            ColorF colorAdd;

            tempColor.Argb = *colorPtr;

            // Converts each 0..255 channel to the 0..1 range so that it can multiply keyframe
            // colors.
            colorAdd.R = tempColor.R * Color.OneDiv255;
            colorAdd.G = tempColor.G * Color.OneDiv255;
            colorAdd.B = tempColor.B * Color.OneDiv255;
            colorAdd.A = tempColor.A * Color.OneDiv255;

            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The mask factor is kept on the particle because NextKeyFrame multiplies every later
            // target color by it.
            particle->ColorMaskR = colorAdd.R;
            particle->ColorR *= colorAdd.R;
            // Blends the masked keyframe color with the context's color by ColorInheritance. With
            // a masked value of 0.8, a context value of 0.4 and an inheritance of 0.25, the result
            // is 0.8*0.75 + 0.4*0.25 = 0.7, before the variance is added.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;

            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorAdd.G;
            particle->ColorG *= colorAdd.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;

            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorAdd.B;
            particle->ColorB *= colorAdd.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * temp;

            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorAdd.A;
            particle->ColorA *= colorAdd.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp;

            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            // Size uses the same inheritance blend as color, but it has no mask.
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
            particle->RenderSizeX = particle->SizeX;

            temp = 1.0f - random.NextFloat() * 2.0f;
            // Frame and FrameSpeed are starting values only. NextKeyFrame replaces FrameSpeed when
            // it runs.
            particle->Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * temp);

            temp = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * temp);
        }

        /// <summary>
        /// Entry point for one frame. It steps or retires existing particles, refreshes the
        /// birth-layer contexts, and then emits new particles, first in bursts and then over time.
        /// frameTime is in milliseconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Converts milliseconds to seconds. frequency is the reciprocal, used to turn leftover
            // seconds into a fraction of the frame for InitParticle.
            float delta = frameTime * 0.001f;
            float frequency = 1.0f / delta;

            layer.ElapsedTime += delta;

            // Pins the particle buffer so that the raw pointers stay valid for the whole update.
            fixed (byte* p = layer.ParticlesData)
            {
                Particle13877320* particles = (Particle13877320*)p;
                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // local physics environment context
                PhysicsEnvironmentContext environmentContext = new PhysicsEnvironmentContext
                {
                    ElapsedTime = layer.ElapsedTime
                };
                // Gravity and wind are scaled once per frame into the local context, and every
                // StepParticle call in this frame reads that context.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, &environmentContext);

                // ParticlesCount can shrink inside this loop, and the loop bound is read again on
                // each pass, so removed slots are never visited twice.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    // True while the particle has not yet reached the start time of the keyframe
                    // it is heading to. In that case it is stepped by the full frame.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        // update particle
                        StepParticle(layer.PhysicsEnvironment, &environmentContext, &particles[i], delta);
                    }
                    else
                    {
                        // The particle has reached its target keyframe, so it either advances to
                        // the next one or, with no keyframe left, is removed.
                        if (NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]) == false)
                        {
                            // delete particle
                            birthLayer.RemoveEmitter(i);
                            // The death-layer context starts from the particle's final state, and
                            // it is filled in before the slot is overwritten.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particles[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particles[i].Direction;
                            emitterContext.Color.R = particles[i].ColorR;
                            emitterContext.Color.G = particles[i].ColorG;
                            emitterContext.Color.B = particles[i].ColorB;
                            emitterContext.Color.A = particles[i].ColorA;
                            emitterContext.Size.X = particles[i].RenderSizeX;
                            // Setting EmitParticleCount to InitialParticleCount queues a burst on
                            // the death layer, and ElapsedTime is set to float.MinValue when the
                            // probability roll fails.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0.0f;
                            emitterContext.LifeTime = particles[i].LifeTime;
                            emitterContext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;
                            // Swap-remove: the last particle is copied into slot i, and the --i
                            // below makes the loop process that moved particle next.
                            --layer.ParticlesCount;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Cancels this frame's time so that the retry after --i, which calls
                            // ProcessLifeTime again, counts delta only once. The particle is then
                            // judged against its new keyframe.
                            particles[i].ElapsedTime -= delta;
                        }

                        // Repeats index i, either for the moved-in particle or for the same
                        // particle with its new keyframe.
                        --i;
                        continue;
                    }

                    // update emitter context
                    ref EmitterContext context = ref birthLayer.EmitterContexts[i];
                    context.PrevPosition = context.Position;
                    context.Position = particles[i].RenderPosition;
                    context.Direction = particles[i].Direction;
                    context.Color.R = particles[i].ColorR;
                    context.Color.G = particles[i].ColorG;
                    context.Color.B = particles[i].ColorB;
                    context.Color.A = particles[i].ColorA;
                    context.Size.X = particles[i].RenderSizeX;
                }

                // Called before any new particle in this frame runs the emitter function inside
                // InitParticle.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                var contexts = layer.EmitterContexts;

                // Clamps the limit to Capacity so that particles[layer.ParticlesCount] never
                // indexes past it. A negative ParticleLimit casts to a very large uint and is
                // clamped the same way.
                uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (maxParticles > layer.Capacity)
                {
                    maxParticles = layer.Capacity;
                }

                // Bursts: each context releases its queued EmitParticleCount all at once, with a
                // frame fraction of 0. These particles are not aged or stepped in this frame.
                for (int i = 0; i < layer.EmittersCount; ++i)
                {
                    ref EmitterContext context = ref contexts[i];

                    // Burst
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
                    {
                        InitParticle(random, layer, ref context, origin, transform, &particles[layer.ParticlesCount], 0.0f);
                        // Sets the rates toward keyframe 1. The return value is ignored, so a
                        // burst particle is kept even if it has no further keyframe.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        
                        // Gives the new particle its own birth-layer context, at the index it
                        // takes in the particle list.
                        ref EmitterContext emitterContext = ref birthLayer.AddEmitter();
                        emitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                        emitterContext.PrevPosition = emitterContext.Position;
                        emitterContext.Direction = particles[layer.ParticlesCount].Direction;
                        emitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                        emitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                        emitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                        emitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                        emitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        emitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                        emitterContext.EmitCount = 0.0f;
                        emitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        emitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;
                        

                        ++layer.ParticlesCount;

                        // Whatever is left after the limit is reached stays queued and is released
                        // in later frames.
                        --context.EmitParticleCount;
                    }
                }

                // Emission
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // Used as the interval in seconds between emissions, not as a count: it is
                // compared with accumulated time and subtracted per particle.
                float emitLimit = environment.EmissionRate;
                
                if (emitLimit > 0.0f)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext context = ref contexts[i];

                        float elapsedEmitTime = context.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedEmitTime < 0) continue;
                        // A Duration of -1 means no limit on how long a context emits.
                        if (environment.Duration != -1.0f && elapsedEmitTime > environment.Duration) continue;
                        
                        // Continue emitting if the current emit time is withing constraints
                        if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
                        {
                            // Restricts emission to a window of the context's lifetime. For
                            // example, 0.2 and 0.8 of a lifetime of 5 allows emission between 1 s
                            // and 4 s of context time.
                            float startEmitTime = environment.StartEmitTimePercent * context.LifeTime;
                            float endEmitTime = environment.EndEmitTimePercent * context.LifeTime;

                            if (context.ElapsedTime < startEmitTime || context.ElapsedTime > endEmitTime) continue;
                        }

                        // EmitCount carries time left over from earlier frames. With EmitCount
                        // 0.05, delta 0.12 and an interval of 0.1, the total is 0.17, which gives
                        // one particle and leaves 0.07.
                        float localDeltaTime = context.EmitCount + delta;
                        while (localDeltaTime >= emitLimit && layer.ParticlesCount < maxParticles)
                        {
                            localDeltaTime -= emitLimit;
                            // The remaining time doubles as the particle's age. In the example,
                            // 0.07 * (1/0.12) is about 0.58, so the particle is placed 58% of the
                            // way back toward the previous position and then aged 0.07 s.
                            InitParticle(random, layer, ref context, origin, transform, &particles[layer.ParticlesCount], localDeltaTime * frequency);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged by its share of the frame. If that time
                            // passes a keyframe, the particle moves on to its next keyframe as a
                            // live particle does, and it is not counted only when NextKeyFrame ends
                            // it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, localDeltaTime);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                ref EmitterContext emitterContext = ref birthLayer.AddEmitter();
                                // PrevPosition is taken before the aging step and Position after
                                // it, so the new context covers the distance moved in that time.
                                emitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, &environmentContext, &particles[layer.ParticlesCount], localDeltaTime);

                                emitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
                                emitterContext.Direction = particles[layer.ParticlesCount].Direction;
                                emitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
                                emitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
                                emitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
                                emitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
                                emitterContext.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                emitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                // Stores the remaining time minus the frame length, for example
                                // 0.07 - 0.12 = -0.05. This is negative whenever the remaining
                                // time is less than delta.
                                emitterContext.EmitCount = localDeltaTime - delta;
                                emitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                emitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

                                ++layer.ParticlesCount;
                            }
                        }

                        // Only true when the particle limit stopped the loop early. The modulo
                        // drops whole missed intervals so that they do not pile up: 0.35 % 0.1
                        // leaves 0.05.
                        if (localDeltaTime >= emitLimit) localDeltaTime %= emitLimit;
                        context.EmitCount = localDeltaTime;
                    }
                }
            }
        }

        /// <summary>
        /// Adds time to the particle and reports whether it is still before the start of its target
        /// keyframe, which is StartTimePercent times LifeTime. With a lifetime of 2 and a target at
        /// 0.5, the particle moves on at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {   
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            // Gravity and wind are multiplied by scale here, so StepParticle uses them already
            // scaled.
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Color, size and frame change at the linear rates
        /// set by NextKeyFrame, and motion uses a velocity-then-position Euler step. The render
        /// position is then derived from the result.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D accel = Vector2D.Zero;
            // Radial and tangential acceleration depend on the particle's offset from its emit
            // point, so they are skipped when the offset is zero and cannot be normalized.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D p1, p2 = default;
                Vector2D.Normalize(in particle->Position, out p2);
                // (y, -x) is the unit offset turned by a quarter turn. An offset of (0,2) gives
                // radial (0,1) and tangential (1,0).
                p1.X = p2.Y;
                p1.Y = -p2.X;
                p2.X *= particle->RadialAccel;
                p2.Y *= particle->RadialAccel;
                p1.X *= particle->TangentialAccel;
                p1.Y *= particle->TangentialAccel;
                accel.X = p2.X + p1.X;
                accel.Y = p2.Y + p1.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;
            Vector2D p3, p4;
            // The magnetic pull grows with the distance from the particle's absolute position
            // (EmitPosition + Position) to MagneticPoint.
            p3.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            p3.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in p3, out accel);

            // Air resistance works against the current velocity, in proportion to it.
            p4.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            p4.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in p4, out accel);

            // The velocity is updated first, so the position step uses the new velocity. Wind then
            // moves the position directly and does not build up in the velocity.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The blend weight grows with the fraction of lifetime elapsed. At 1 s of 2 with a
            // multiplier of 0.5, the weight is 0.25 toward BlendPosition. This changes only
            // RenderPosition, not the simulated Position.
            float blendAlpha = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);


            Vector2D curvePosition = default;
            // The Bezier offset is sampled at the same lifetime fraction and added on top of the
            // blended render position.
            float t = particle->ElapsedTime / particle->LifeTime;
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out curvePosition);
            Vector2D.Add(in particle->RenderPosition, in curvePosition, out particle->RenderPosition);
        }

        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
        {
            // With a single keyframe this is always true, so the particle dies at once, looping
            // or not. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (emitter.Loopback == false || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }
                else
                {
                    // Looping restarts the particle's timeline at keyframe 0, and the lines below
                    // then aim it at keyframe 1 again.
                    particle->KeyFrameIndex = 0;
                    particle->ElapsedTime = 0.0f;
                }
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags of the keyframe being left decide which properties change on the way to
            // the next keyframe.
            var updateFlags = currentKeyFrame.UpdateFlags;
            
            particle->KeyFrameIndex++;

            float timeInSeconds;
            float temp1;

            ref KeyFrame2 targetKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // The reciprocal of the time left until the target keyframe, so each delta below
            // reaches its target exactly on arrival. With 0.5 s left, moving from 1 to 0 gives a
            // rate of -2 per second.
            timeInSeconds = 1.0f / (targetKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                temp1 = 1.0f - random.NextFloat() * 2.0f;

                // Target colors are multiplied by the mask stored in InitParticle, so the mask
                // applies across the whole life of the particle.
                float temp2 = targetKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (temp2 + targetKeyFrame.ColorVariance.R * temp1 - particle->ColorR) * timeInSeconds;
            }
            else
            {
                // A cleared flag holds the property at its current value until the next keyframe.
                particle->DeltaColorR = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                temp1 = 1.0f - random.NextFloat() * 2.0f;

                float temp2 = targetKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (temp2 + targetKeyFrame.ColorVariance.G * temp1 - particle->ColorG) * timeInSeconds;
            }
            else
            {
                particle->DeltaColorG = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                temp1 = 1.0f - random.NextFloat() * 2.0f;

                float temp2 = targetKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (temp2 + targetKeyFrame.ColorVariance.B * temp1 - particle->ColorB) * timeInSeconds;
            }
            else
            {
                particle->DeltaColorB = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                temp1 = 1.0f - random.NextFloat() * 2.0f;

                float temp2 = targetKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (temp2 + targetKeyFrame.ColorVariance.A * temp1 - particle->ColorA) * timeInSeconds;
            }
            else
            {
                particle->DeltaColorA = 0.0f;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                temp1 = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (targetKeyFrame.Size.X + targetKeyFrame.SizeVariance.X * temp1 - particle->SizeX) * timeInSeconds;
            }
            else
            {
                particle->DeltaSizeX = 0.0f;
            }

            // This draw happens whether or not the Frame flag is set, so the sequence of random
            // draws is the same either way.
            temp1 = 1.0f - random.NextFloat() * 2.0f;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With the flag set, the frame speed is chosen so that the frame reaches the
                // target frame, plus its variance, when the keyframe is reached.
                particle->FrameSpeed = (targetKeyFrame.Frame + targetKeyFrame.FrameVariance * temp1 - particle->Frame) * timeInSeconds;
            }
            else
            {
                // Without the flag, the frame speed is drawn again from the emitter's base speed
                // and variance.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp1;
            }

            return true;
        }
    }
}
