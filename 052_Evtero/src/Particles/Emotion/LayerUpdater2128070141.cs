/*
 * Advances one particle layer by a frame and emits its new particles; the particles live as raw
 * structs in the layer's byte buffer. Every live particle also drives the emitter context at its
 * own index in the birth layer, so these particles act as moving emitters for that layer. Update
 * first ages each particle with ProcessLifeTime: a particle still short of its target keyframe
 * moves by StepParticle, and one that has reached it goes to NextKeyFrame, which may retire it. It
 * then emits burst counts and then time-rate particles, each set up by InitParticle followed by
 * NextKeyFrame. NextKeyFrame turns keyframe targets into per-second rates that StepParticle
 * applies.
 */
using System;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2128070141 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record, which lets the layer's byte buffer be read as an array
        /// of that struct.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle14139464);
            }
        }

        /// <summary>
        /// Fills a particle slot from the emitter settings and keyframe 0. Callers pass delta as 0
        /// or as the leftover emit time divided by the frame time. Each spread uses v = 1 - 2r, so
        /// r = 0.25 gives v = 0.5 and the spread falls evenly on both sides of the base value.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
        {
            Vector2D emitVariance, emitPosition;

            ref Emitter emitter = ref layer.Emitter;
            // Example: LifeTime 2 with LifeTimeVariance 0.5 and v = -0.4 gives a lifetime of 1.8
            // seconds.
            float v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v;
            (*particle).KeyFrameIndex = 0;
            (*particle).ElapsedTime = 0;
            Vector2D targetToSourceV;
            // EmitPosition starts at the context's current position and moves delta of the way
            // back toward its previous position. With delta 0.25 and a context that moved from
            // (0,0) to (8,0), the particle starts at (6,0), where the emitter was earlier in the
            // frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out targetToSourceV);
            Vector2D.Multiply(in targetToSourceV, delta, out targetToSourceV);
            Vector2D.Add(in emitterContext.Position, in targetToSourceV, out (*particle).EmitPosition);

            // The emitter function gives a local offset, and each axis then gets a jitter of up to
            // plus or minus PositionVariance.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out emitPosition);
            emitVariance.X = random.NextFloat();
            // The jitter fraction in emitVariance is kept, because the color mask is later sampled
            // at the same relative spot.
            emitPosition.X += (emitVariance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;
            emitVariance.Y = random.NextFloat();
            emitPosition.Y += (emitVariance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            // origin is subtracted before the 2x2 matrix is applied, so rotation and scaling act
            // about origin. Position stays an offset from EmitPosition, and RenderPosition is the
            // sum of the two.
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;
            (*particle).Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            (*particle).Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            v = 1.0f - random.NextFloat() * 2.0f;
            // The angle is in degrees, and its unit vector is turned by the same matrix as the
            // position before being scaled by speed.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * v), out float cos, out float sin);
            (*particle).Direction.X = transform.A * cos + transform.B * sin;
            (*particle).Direction.Y = transform.C * cos + transform.D * sin;
            v = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * v;
            (*particle).Direction.X *= speed;
            (*particle).Direction.Y *= speed;
            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v;
            // After the accelerations are set, the emitter context's direction times
            // SpeedInheritance is added to the velocity without the matrix, so 0 ignores the
            // parent's motion and 1 adds all of it.
            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v;
            (*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            (*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The mask pixel uses the same fractions as the position jitter. For a 64 px wide mask
            // with fraction 0.5, px = (int)(0.5 * 63) = 31.
            int px = (int)(emitVariance.X * (emitter.ColorMaskImageSize.Width - 1));
            int py = (int)(emitVariance.Y * (emitter.ColorMaskImageSize.Height - 1));
            // The mask is read as rows of 32-bit ARGB pixels, Width pixels per row.
            uint* ptr = (uint*)((IntPtr)emitter.ColorMaskImage).ToPointer();
            ptr += px + py * emitter.ColorMaskImageSize.Width;
            Color tmpColor;
            tmpColor.Argb = *ptr;
            ColorF colorMask;
            // Each channel is divided by 255 to bring 0 to 255 down to 0 to 1. The mask is stored
            // in the particle so that NextKeyFrame can apply it to later keyframe colors too.
            colorMask.R = tmpColor.R * 0.003921569f;
            colorMask.G = tmpColor.G * 0.003921569f;
            colorMask.B = tmpColor.B * 0.003921569f;
            colorMask.A = tmpColor.A * 0.003921569f;

            // Each channel is keyframe color times mask, blended with the parent context's color
            // by ColorInheritance, then spread. With inheritance 0.25, own 0.8 and parent 0.4, the
            // blend gives 0.8 * 0.75 + 0.4 * 0.25 = 0.7.
            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorR = layer.KeyFrames[0].Color.R;
            (*particle).ColorMaskR = colorMask.R;
            (*particle).ColorR *= colorMask.R;
            (*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            (*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * v;

            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorG = layer.KeyFrames[0].Color.G;
            (*particle).ColorMaskG = colorMask.G;
            (*particle).ColorG *= colorMask.G;
            (*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            (*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * v;

            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorB = layer.KeyFrames[0].Color.B;
            (*particle).ColorMaskB = colorMask.B;
            (*particle).ColorB *= colorMask.B;
            (*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            (*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * v;

            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).ColorA = layer.KeyFrames[0].Color.A;
            (*particle).ColorMaskA = colorMask.A;
            (*particle).ColorA *= colorMask.A;
            (*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            (*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * v;

            // Only the X size is animated, and RenderSizeX starts equal to it.
            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).SizeX = layer.KeyFrames[0].Size.X;
            (*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            (*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * v;
            (*particle).RenderSizeX = (*particle).SizeX;

            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * v;

            // Frame is a sprite frame value that StepParticle advances by FrameSpeed each second
            // until NextKeyFrame resets the speed.
            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v;
            v = 1.0f - random.NextFloat() * 2.0f;
            (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
        }

        /// <summary>
        /// frameTime is in milliseconds. Live particles are aged and stepped first; then new
        /// particles come from burst counts, and then from the emission rate, up to the particle
        /// limit.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Example: frameTime 16 gives delta 0.016 s and invDelta 62.5.
            float delta = frameTime * 0.001f;
            float invDelta = 1 / delta;
            layer.ElapsedTime += delta;
            // The buffer is pinned, so every particle pointer made below stays valid until the
            // block ends.
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle14139464* particles = (Particle14139464*)ptr;
                // src.EmitterContexts[i] is read for particle slot i, so a context is removed or
                // added in the birth layer wherever a slot here is freed or filled.
                Layer src = layer.BirthLayer;
                // One scratch context holds the scaled gravity and wind, and every StepParticle
                // call in this Update shares it.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True means the particle has not yet reached the start time of the keyframe
                    // it is moving toward.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, delta))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], delta);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // The birth-layer context for slot i is removed before the last
                            // particle is copied into that slot.
                            src.RemoveEmitter(i);
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount]; //swap thie dead particle with a alive one
                        }
                        else
                        {
                            particles[i].ElapsedTime -= delta;
                        }

                        // Slot i is handled again, either because a dead particle was replaced by
                        // the last one or because a keyframe boundary was crossed and the same
                        // particle must be aged with its new keyframe. delta is taken back before
                        // the retry passes it again, so ElapsedTime grows by delta only once.
                        i--;
                        continue;
                    }

                    // The child context follows its particle, and PrevPosition keeps last frame's
                    // spot, from which InitParticle interpolates emit positions.
                    ref EmitterContext srcEmitterContext = ref src.EmitterContexts[i];
                    srcEmitterContext.PrevPosition = srcEmitterContext.Position;
                    srcEmitterContext.Position = particles[i].RenderPosition;
                    srcEmitterContext.Direction = particles[i].Direction;
                    srcEmitterContext.Color.R = particles[i].ColorR;
                    srcEmitterContext.Color.G = particles[i].ColorG;
                    srcEmitterContext.Color.B = particles[i].ColorB;
                    srcEmitterContext.Color.A = particles[i].ColorA;
                    srcEmitterContext.Size.X = particles[i].RenderSizeX;
                }

                // Prepare runs once before any emission this frame, and every Emit call below uses
                // the same parameters.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The lower of ParticleLimit and Capacity caps the count, so writes never go past
                // the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;
                for (int em = 0; em < layer.EmittersCount; em++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[em];
                    // Burst counts that the limit stops stay in EmitParticleCount and are tried
                    // again in the next Update.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        // delta 0 puts burst particles at the emitter's current position, with no
                        // aging.
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        // NextKeyFrame sets the rates toward the next keyframe before the
                        // particle's values are copied into the new child context.
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        {
                            // Each new particle gets a child context that starts with its own
                            // position, direction, color and size, plus the birth layer's initial
                            // burst count.
                            ref EmitterContext t = ref src.AddEmitter();
                            t.Position = particles[layer.ParticlesCount].RenderPosition;
                            t.PrevPosition = t.Position;
                            t.Direction = particles[layer.ParticlesCount].Direction;
                            t.Color.R = particles[layer.ParticlesCount].ColorR;
                            t.Color.G = particles[layer.ParticlesCount].ColorG;
                            t.Color.B = particles[layer.ParticlesCount].ColorB;
                            t.Color.A = particles[layer.ParticlesCount].ColorA;
                            t.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                            t.EmitParticleCount = src.EmitterEnvironment.InitialParticleCount;
                            t.EmitCount = 0.0f;
                            t.LifeTime = particles[layer.ParticlesCount].LifeTime;
                            // float.MinValue keeps ElapsedTime below zero, so the rate loop skips a
                            // child that fails the probability roll and it never emits by rate. Roll
                            // 0.3 against probability 0.5 lets it emit.
                            t.ElapsedTime = (random.NextFloat() <= src.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue);
                        }
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnviroment = ref layer.EmitterEnvironment;
                // The rate works as seconds per particle, since it is compared against time added
                // up in EmitCount. A value of 0 or less turns rate emission off.
                float emitRate = emitterEnviroment.EmissionRate;
                if (emitRate > 0)
                {
                    for (int em = 0; em < layer.EmittersCount; em++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[em];
                        // ElapsedTime is the context's age. A context set to float.MinValue stays
                        // far below zero even after delta is added.
                        float totalEmittedTime = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (totalEmittedTime < 0)
                            continue;
                        // A Duration of -1 means rate emission never times out.
                        if (emitterEnviroment.Duration != -1 && totalEmittedTime > emitterEnviroment.Duration)
                            continue;
                        // The window is a share of the context's lifetime. Start 0.2, end 0.8 and
                        // LifeTime 2 allow emission only from 0.4 to 1.6 s. Outside it, EmitCount
                        // is left as it was, so no time builds up.
                        if (emitterEnviroment.StartEmitTimePercent != 0 || emitterEnviroment.EndEmitTimePercent != 1)
                        {
                            float startEmitTime = emitterEnviroment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnviroment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                continue;
                        }

                        // Example: rate 0.01, EmitCount 0.006 and delta 0.016 give 0.022, which
                        // emits twice and leaves 0.002.
                        float totalEmitCount = emitterContext.EmitCount + delta;
                        while (totalEmitCount >= emitRate && layer.ParticlesCount < particleLimit)
                        {
                            totalEmitCount -= emitRate;
                            // The leftover is how long ago within the frame this particle was due.
                            // Leftover 0.004 of delta 0.016 gives 0.25, which places it a quarter
                            // of the way back along the emitter's path.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, totalEmitCount * invDelta);
                            NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                            // The new particle is aged by the leftover time. If that time passes a
                            // keyframe, the particle moves on to its next keyframe as a live
                            // particle does, and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, totalEmitCount);
                            while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            if (kept)
                            {
                                // PrevPosition takes the position before the leftover step and
                                // Position the one after it, so the child's interpolation covers
                                // that motion.
                                ref EmitterContext t = ref src.AddEmitter();
                                t.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
                                StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], totalEmitCount);
                                t.Position = particles[layer.ParticlesCount].RenderPosition;
                                t.Direction = particles[layer.ParticlesCount].Direction;
                                t.Color.R = particles[layer.ParticlesCount].ColorR;
                                t.Color.G = particles[layer.ParticlesCount].ColorG;
                                t.Color.B = particles[layer.ParticlesCount].ColorB;
                                t.Color.A = particles[layer.ParticlesCount].ColorA;
                                t.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                t.EmitParticleCount = src.EmitterEnvironment.InitialParticleCount;
                                // The child's accumulator is set to leftover minus delta. For
                                // 0.004 and 0.016 that is -0.012, which becomes 0.004 once the
                                // next 0.016 is added.
                                t.EmitCount = totalEmitCount - delta;
                                t.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                t.ElapsedTime = (random.NextFloat() <= src.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue);
                                layer.ParticlesCount++;
                            }
                        }
                        // The loop only ends at or above emitRate when the particle limit stopped
                        // it. The modulo then drops whole intervals, so 0.035 with rate 0.01 keeps
                        // 0.005 and does not build up a backlog.
                        if (totalEmitCount >= emitRate) // for deal with too big delta(more than twice emitRate) 
                        {
                            totalEmitCount %= emitRate;
                        }
                        emitterContext.EmitCount = totalEmitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and checks it against the target keyframe's start
        /// time. LifeTime 2 with StartTimePercent 0.5 returns true while the age stays below 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            (*particle).ElapsedTime += timeInSeconds;
            return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled by scale here, once for the whole frame.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Explicit Euler step. Color, size and rotation move at the rates from NextKeyFrame, then
        /// velocity gets its acceleration and position its velocity and wind. The blend and curve
        /// at the end change only RenderPosition, so they never feed back into the physics.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
        {
            (*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
            (*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
            (*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
            (*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
            (*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
            (*particle).RenderSizeX = (*particle).SizeX;
            (*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
            (*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

            Vector2D pAccel = Vector2D.Zero;
            // The radial and tangential forces point along the offset from EmitPosition. At a zero
            // offset there is no direction to normalize, so they are skipped.
            if ((*particle).Position.X != 0 || (*particle).Position.Y != 0)
            {
                Vector2D.Normalize((*particle).Position, out Vector2D n);
                // The tangent is the radial unit vector turned a quarter turn: (1,0) gives (0,-1).
                Vector2D t = new Vector2D(n.Y, -n.X);
                n.X *= (*particle).RadialAccel;
                n.Y *= (*particle).RadialAccel;
                t.X *= (*particle).TangentialAccel;
                t.Y *= (*particle).TangentialAccel;
                pAccel.X = n.X + t.X;
                pAccel.Y = n.Y + t.Y;
            }
            pAccel.X += context->Gravity.X;
            pAccel.Y += context->Gravity.Y;
            Vector2D magnetism;
            // The pull toward MagneticPoint uses the simulated position, EmitPosition plus
            // Position, and grows in proportion to the distance.
            magnetism.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
            magnetism.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(pAccel, magnetism, out pAccel);
            Vector2D airResistance;
            // Drag opposes the velocity in proportion to it. Wind, unlike the forces, moves the
            // position directly and leaves velocity unchanged.
            airResistance.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(pAccel, airResistance, out pAccel);
            (*particle).Direction.X += pAccel.X * timeInSeconds;
            (*particle).Direction.Y += pAccel.Y * timeInSeconds;
            (*particle).Position.X += (*particle).Direction.X * timeInSeconds;
            (*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
            (*particle).Position.X += context->Wind.X * timeInSeconds;
            (*particle).Position.Y += context->Wind.Y * timeInSeconds;

            (*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
            (*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

            // The weight grows with age. Age 1 of LifeTime 4 with multiplier 2 gives 0.5 toward
            // BlendPosition.
            float interpolationWeight = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, interpolationWeight, out (*particle).RenderPosition);

            // The curve offset is evaluated at the age fraction, which restarts at 0 when Loopback
            // resets the age.
            float time = (*particle).ElapsedTime / (*particle).LifeTime;
            Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2,
                physicsEnvironment.EndPoint, time, out Vector2D cpos);
            Vector2D.Add((*particle).RenderPosition, cpos, out (*particle).RenderPosition);
        }

        /// <summary>
        /// Moves the particle to the next keyframe and sets per-second rates so that each flagged
        /// property reaches that keyframe's spread value at its start time. Returns false only when
        /// the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle)
        {
            // On the last keyframe there is no target left; without Loopback, or with no lifetime,
            // the particle dies. With Loopback, age and index restart at 0, so it runs the
            // keyframe sequence again.
            if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0)
                    return false;
                (*particle).KeyFrameIndex = 0;
                (*particle).ElapsedTime = 0;
            }

            ref var curKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // The flags of the keyframe being left decide which properties animate toward the new
            // target. A cleared flag sets that property's rate to zero, so the property holds its
            // value.
            var flag = curKeyFrame.UpdateFlags;

            (*particle).KeyFrameIndex++;

            float timeBetaInv;
            float v,r,g,b,a;

            ref var keyFrame = ref keyframes[(*particle).KeyFrameIndex];
            // timeBetaInv is one over the time left until the target keyframe. Target start 0.5 of
            // LifeTime 2 at age 0.2 leaves 0.8 s, so alpha moving from 1 to 0 changes at -1.25 per
            // second.
            timeBetaInv = 1.0f / (keyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
            if((flag & ParticlesFlags.ColorR)!=0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                // Target colors are multiplied by the mask stored at spawn, so masked particles
                // keep their tint at every keyframe.
                r = keyFrame.Color.R * (*particle).ColorMaskR;
                (*particle).DeltaColorR = ( r + keyFrame.ColorVariance.R * v - (*particle).ColorR) * timeBetaInv;
            }
            else
            { (*particle).DeltaColorR = 0.0f; }

            if((flag & ParticlesFlags.ColorG)!=0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                g = keyFrame.Color.G * (*particle).ColorMaskG;
                (*particle).DeltaColorG = ( g + keyFrame.ColorVariance.G * v - (*particle).ColorG) * timeBetaInv;
            }
            else
            { (*particle).DeltaColorG = 0.0f; }

            if((flag & ParticlesFlags.ColorB)!=0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                b = keyFrame.Color.B * (*particle).ColorMaskB;
                (*particle).DeltaColorB = ( b + keyFrame.ColorVariance.B * v - (*particle).ColorB) * timeBetaInv;
            }
            else
            { (*particle).DeltaColorB = 0.0f; }

            if((flag & ParticlesFlags.ColorA)!=0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                a = keyFrame.Color.A * (*particle).ColorMaskA;
                (*particle).DeltaColorA = ( a + keyFrame.ColorVariance.A * v - (*particle).ColorA) * timeBetaInv;
            }
            else
            { (*particle).DeltaColorA = 0.0f; }

            // Size and rotation use the same rule as color, but with no mask.
            if((flag & ParticlesFlags.SizeX)!=0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaSizeX = ( keyFrame.Size.X + keyFrame.SizeVariance.X * v - (*particle).SizeX) * timeBetaInv;
            }
            else
            { (*particle).DeltaSizeX = 0.0f;}

            if((flag & ParticlesFlags.Rotate)!=0)
            {
                v = 1.0f - random.NextFloat() * 2.0f;
                (*particle).DeltaRotate = ( keyFrame.Rotate + keyFrame.RotateVariance * v - (*particle).Rotate) * timeBetaInv;
            }
            else
            { (*particle).DeltaRotate = 0.0f; }

            // One random value is drawn here whether or not the Frame flag is set, and it serves
            // both branches below.
            v = 1.0f - random.NextFloat() * 2.0f;

            // With the flag set, FrameSpeed is chosen so the frame reaches the target value on
            // time; without it, a new emitter frame speed is drawn.
            if ((flag & ParticlesFlags.Frame) != 0)
                (*particle).FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * v - (*particle).Frame) * timeBetaInv;
            else
                (*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;

            return true;
        }
    }
}
