/*
 * Advances one particle layer by a frame and emits new particles into it, working directly on the
 * layer's raw ParticlesData bytes as an array of Particle16236616 records. Update first ages each
 * live particle and steps its physics and color and size interpolation. A particle that reaches
 * its keyframe moves on to the next one or is swap-removed. Then Update emits pending burst
 * particles for each emitter context, and after that time-based particles at EmissionRate; both
 * are capped by the smaller of the particle limit and the layer capacity. InitParticle sets a new
 * particle's keyframe-0 state, and each call site follows it with NextKeyFrame to set the
 * per-second deltas toward keyframe 1. ProcessLifeTime, StepParticle and NextKeyFrame share the
 * particle's ElapsedTime, which counts from spawn or from the last loopback, not per keyframe.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1056425468 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reinterprets the pinned ParticlesData bytes as
        /// an array of this struct, so indexing steps by this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle16236616);
        /// <summary>
        /// Fills a fresh particle from the emitter settings and keyframe 0. delta places the spawn
        /// point between the emitter's current and previous position: 0 uses the current position,
        /// 1 the previous one and 0.5 the midpoint. Bursts pass 0, while rate emission passes the
        /// leftover fraction of the frame, so a particle born earlier in the frame starts nearer to
        /// where the emitter was.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            ref var emitter = ref layer.Emitter;
            // Each 1 - NextFloat()*2 maps a 0..1 draw to a signed factor in 1..-1, so a variance
            // widens a value equally either way; with LifeTime 2 and variance 0.5 the lifetime
            // falls between 1.5 and 2.5.
            var h = 1f - random.NextFloat() * 2f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * h;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;
            var emitPositionDelta = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitPositionDelta);
            Vector2D.Multiply(in emitPositionDelta, delta, out emitPositionDelta);
            // EmitPosition is the world anchor the particle moves relative to; Position below
            // holds only its offset from that anchor.
            Vector2D.Add(in emitterContext.Position, in emitPositionDelta, out particle->EmitPosition);
            Vector2D emitPosition;
            // The emitter function picks a local spawn offset from its parameters; Update calls
            // Prepare on it before any emission.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitPosition);
            var variance = new Vector2D();
            // The same two draws jitter the position and pick the color-mask pixel, so the mask
            // color matches where in the area the particle appears.
            variance.X = random.NextFloat();
            emitPosition.X += (variance.X * 2f - 1f) * emitter.PositionVariance.X;
            // Shifts the offset from the origin to the emitter's own position.
            emitPosition.X += emitter.EmitterPosition.X - origin.X;
            variance.Y = random.NextFloat();
            emitPosition.Y += (variance.Y * 2f - 1f) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;
            // Applies the 2x2 transform (A B over C D) to the offset, so the layer's rotation and
            // scale apply to where particles spawn.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            var t = 1f - random.NextFloat() * 2f;
            // Angle is in degrees; the direction is rotated by the same transform as the position
            // and then scaled by the random speed to become the velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t), out var cosDirection, out var sinDirection);
            particle->Direction.X = transform.A * cosDirection + transform.B * sinDirection;
            particle->Direction.Y = transform.C * cosDirection + transform.D * sinDirection;
            t = 1f - random.NextFloat() * 2f;
            var speed = emitter.Speed + emitter.SpeedVariance * t;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            t = 1f - random.NextFloat() * 2f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;
            t = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;
            // Adds a share of the emitter's own motion: SpeedInheritance 0 ignores it and 1 adds
            // it in full.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            // Scales the 0..1 draws to pixel indices; with a 64-pixel-wide mask and a draw of 0.5
            // the column is (int)(0.5*63) = 31.
            var colorMaskX = (int)(variance.X * (emitter.ColorMaskImageSize.Width - 1));
            var colorMaskY = (int)(variance.Y * (emitter.ColorMaskImageSize.Height - 1));
            unsafe
            {
                var colorMaskPtr = (uint*)(void*)((IntPtr)emitter.ColorMaskImage);
                // Row-major 32-bit pixels: the column plus the row times the width.
                colorMaskPtr += colorMaskX + colorMaskY * emitter.ColorMaskImageSize.Width;
                var colorMask = new Color { Argb = *colorMaskPtr };
                // Converts the 0..255 channels to 0..1 so they can scale the keyframe colors.
                var colorMaskF = new ColorF { R = colorMask.R * (1f / 255f), G = colorMask.G * (1f / 255f), B = colorMask.B * (1f / 255f), A = colorMask.A * (1f / 255f) };
                t = 1f - random.NextFloat() * 2f;
                particle->ColorR = layer.KeyFrames[0].Color.R;
                // The mask channel is kept on the particle because NextKeyFrame scales every later
                // target color by it.
                particle->ColorMaskR = colorMaskF.R;
                particle->ColorR *= colorMaskF.R;
                // ColorInheritance blends the masked keyframe color with the emitter context's
                // color. At 0 the keyframe color is kept, at 1 the context color is taken, and at
                // 0.25 the result is three quarters keyframe and one quarter context. The random
                // variance is added after the blend.
                particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                particle->ColorR += layer.KeyFrames[0].ColorVariance.R * t;
                t = 1f - random.NextFloat() * 2f;
                particle->ColorG = layer.KeyFrames[0].Color.G;
                particle->ColorMaskG = colorMaskF.G;
                particle->ColorG *= colorMaskF.G;
                particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                particle->ColorG += layer.KeyFrames[0].ColorVariance.G * t;
                t = 1f - random.NextFloat() * 2f;
                particle->ColorB = layer.KeyFrames[0].Color.B;
                particle->ColorMaskB = colorMaskF.B;
                particle->ColorB *= colorMaskF.B;
                particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                particle->ColorB += layer.KeyFrames[0].ColorVariance.B * t;
                t = 1f - random.NextFloat() * 2f;
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorMaskA = colorMaskF.A;
                particle->ColorA *= colorMaskF.A;
                particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * t;
                t = 1f - random.NextFloat() * 2f;
                particle->SizeX = layer.KeyFrames[0].Size.X;
                // Size is blended with the context size in the same way as color but is not
                // masked, and RenderSize starts equal to it.
                particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * t;
                particle->RenderSizeX = particle->SizeX;
                t = 1f - random.NextFloat() * 2f;
                particle->SizeY = layer.KeyFrames[0].Size.Y;
                particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
                particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * t;
                particle->RenderSizeY = particle->SizeY;
                t = 1f - random.NextFloat() * 2f;
                particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * t;
                t = 1f - random.NextFloat() * 2f;
                particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;
                t = 1f - random.NextFloat() * 2f;
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
            }
        }
        /// <summary>
        /// frameTime is in milliseconds and is converted to seconds. ParticlesData stays pinned for
        /// the whole update, so the particle pointers passed to InitParticle, StepParticle and the
        /// others stay valid.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            var timeInSeconds = frameTime * 0.001f;
            var invTimeInSeconds = 1f / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;
            fixed (byte* particlesPtr = layer.ParticlesData)
            {
                var particles = (Particle16236616*)particlesPtr;
                // One physics context lives on the stack for this call. It carries the layer's
                // elapsed time and the scaled gravity and wind, and every StepParticle call below
                // shares it.
                var physicsEnvironment = stackalloc PhysicsEnvironmentContext[1];
                unsafe
                {
                    physicsEnvironment->ElapsedTime = layer.ElapsedTime;
                }
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironment);
                // Each particle is aged, and it is stepped while it has not yet reached its target
                // keyframe. Otherwise it advances to the next keyframe or is removed, and the i--
                // makes the loop handle the same slot again.
                for (var i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, &particles[i], timeInSeconds);
                        continue;
                    }
                    else if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        // Swap-removal copies the last particle into this slot, so particle order
                        // is not kept; the moved particle is processed on the next pass over this
                        // index.
                        layer.ParticlesCount--;
                        particles[i] = particles[layer.ParticlesCount];
                    }
                    else
                    {
                        // Takes back the time just added, because reprocessing this index calls
                        // ProcessLifeTime with the same time again. The particle is then tested
                        // and stepped against its new keyframe without being aged twice.
                        particles[i].ElapsedTime -= timeInSeconds;
                    }
                    i--;
                }
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The effective cap is the smaller of the configured limit and the buffer
                // capacity, so writes at ParticlesCount stay inside the buffer.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
                for (var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                {
                    ref var emitterContext = ref emitterContexts[emitterIndex];
                    // Burst particles spawn at the emitter's current position with no ageing. Any
                    // count left when the cap is reached stays in EmitParticleCount for a later
                    // frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                var emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0f)
                {
                    for (var emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
                    {
                        ref var emitterContext = ref emitterContexts[emitterIndex];
                        emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterContext.ElapsedTime < 0) continue;
                        // A Duration of -1 means the context emits with no time limit.
                        if (emitterEnvironment.Duration != -1 && emitterContext.ElapsedTime > emitterEnvironment.Duration) continue;
                        // The window check is skipped for the default 0..1 range. With LifeTime 2,
                        // start 0.25 and end 0.5, the context emits only while its ElapsedTime is
                        // between 0.5 and 1.0.
                        if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
                        {
                            var minimumEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            var maximumEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < minimumEmitTime || emitterContext.ElapsedTime > maximumEmitTime) continue;
                        }

                        // EmitCount accumulates seconds, and EmissionRate is the number of seconds
                        // between particles. Example: a carried 0.02 plus a 0.1 frame gives 0.12
                        // at rate 0.05, so particles are emitted with leftovers 0.07 and 0.02, and
                        // 0.02 is carried to the next frame.
                        var emitCount = emitterContext.EmitCount + timeInSeconds;
                        while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            emitCount -= emissionRate;
                            // The leftover divided by the frame time gives the spawn fraction, so
                            // 0.07 / 0.1 places the particle 70% of the way back toward the
                            // previous emitter position.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * invTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                            // The new particle is aged by its leftover time. If that passes a
                            // keyframe, it moves on to its next keyframe as a live particle does,
                            // and it is not counted only when NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
                            // ProcessLifeTime with zero time only re-tests the particle against
                            // its new target keyframe.
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                            // A particle that is not kept is not counted, so the next InitParticle
                            // overwrites its slot.
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironment, &particles[layer.ParticlesCount], emitCount);
                                layer.ParticlesCount++;
                            }
                        }
                        // This runs only when the cap stopped emission. Whole intervals are
                        // dropped and the fraction is kept, so 0.12 at rate 0.05 becomes 0.02
                        // rather than a backlog.
                        if (emitCount >= emissionRate) emitCount %= emissionRate;
                        emitterContext.EmitCount = emitCount;
                    }
                }
            }

        }
        /// <summary>
        /// Ages the particle and reports whether it is still before the start time of its target
        /// keyframe, KeyFrameIndex. ElapsedTime is absolute, so with LifeTime 2 and a target
        /// StartTimePercent of 0.5 this returns true until ElapsedTime reaches 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Stores the scaled gravity and wind in the per-update context, so StepParticle uses them
        /// without rescaling for each particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            var scaleValue = scale;
            var gravity = environment.Gravity;
            var wind = environment.Wind;
            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
            Vector2D.Multiply(in scaleValue, in wind, out context->Wind);
        }
        /// <summary>
        /// Advances one particle by timeInSeconds. Color, size and rotation move linearly by the
        /// per-second deltas NextKeyFrame set, so they reach their keyframe targets at the keyframe
        /// time. Forces change the velocity before the velocity moves the position.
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
            //beginof RadialAccel
            var force = Vector2D.Zero;
            var normal = new Vector2D();
            // Radial and tangential force need a direction from the spawn anchor, so a particle
            // exactly at its anchor gets neither.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out normal);
                // The tangent is the normal turned a quarter turn; a positive RadialAccel pushes
                // outward along the normal.
                var tangent = new Vector2D(normal.Y, -normal.X);
                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;
                tangent.X *= particle->TangentialAccel;
                tangent.Y *= particle->TangentialAccel;
                force.X = normal.X + tangent.X; force.Y = normal.Y + tangent.Y;
            }
            //endof RadialAccel
            //beginof Gravity
            force.X += context->Gravity.X; force.Y += context->Gravity.Y;
            //endof Gravity
            //beginof MagneticForce
            var magneticForceVelocity = new Vector2D();
            // Pulls toward MagneticPoint in proportion to the distance from the unblended
            // position, EmitPosition plus Position.
            magneticForceVelocity.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticForceVelocity.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in force, in magneticForceVelocity, out force);
            //endof MagneticForce
            //beginof AirResistance
            var airResistance = new Vector2D();
            // Drag is proportional to the current velocity and opposes it.
            airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in force, in airResistance, out force);
            //endof AirResistance
            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves the position directly and never builds up in the velocity, so drag does
            // not act on it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            //beginof BlendPosition
            var blendFactor = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            var blendPosition = physicsEnvironment.BlendPosition;
            Vector2D.Mix(in particle->RenderPosition, in blendPosition, blendFactor, out particle->RenderPosition);
            //endof BlendPosition
        }
        /// <summary>
        /// Moves the particle's target from KeyFrameIndex to the next keyframe and sets per-second
        /// rates, so each flagged property reaches its randomized target when the target keyframe
        /// starts. The flags come from the keyframe being left, so they govern the segment that
        /// starts there. Returns false only when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last keyframe the particle dies unless the emitter loops and it has a
            // lifetime, in which case it restarts from keyframe 0 with its elapsed time reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A single keyframe leaves nothing to loop to, and a non-positive lifetime would
                // put every keyframe time at zero or below.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }
            ref var keyFrame = ref keyframes[particle->KeyFrameIndex];
            var kfFlags = keyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref var nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The inverse of the seconds left until the target keyframe starts. Example: ColorR is
            // 0.2 heading for 1.0 with a mask of 1 and no variance, LifeTime is 2, the target
            // start is 0.5 and elapsed time is 0.4. That leaves 0.6 s, so DeltaColorR is 0.8 /
            // 0.6, about 1.33 per second.
            var timeDelta = 1f / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((kfFlags & ParticlesFlags.ColorR) != 0)
            {
                // A variance draw is taken only for flagged properties, so the random sequence
                // depends on which flags the keyframe has.
                var variance = 1f - random.NextFloat() * 2f;
                var color = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (color + nextKeyFrame.ColorVariance.R * variance - particle->ColorR) * timeDelta;
            }
            else particle->DeltaColorR = 0f;
            if ((kfFlags & ParticlesFlags.ColorG) != 0)
            {
                var variance = 1f - random.NextFloat() * 2f;
                var color = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (color + nextKeyFrame.ColorVariance.G * variance - particle->ColorG) * timeDelta;
            }
            else particle->DeltaColorG = 0f;
            if ((kfFlags & ParticlesFlags.ColorB) != 0)
            {
                var variance = 1f - random.NextFloat() * 2f;
                var color = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (color + nextKeyFrame.ColorVariance.B * variance - particle->ColorB) * timeDelta;
            }
            else particle->DeltaColorB = 0f;
            if ((kfFlags & ParticlesFlags.ColorA) != 0)
            {
                var variance = 1f - random.NextFloat() * 2f;
                var color = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (color + nextKeyFrame.ColorVariance.A * variance - particle->ColorA) * timeDelta;
            }
            else particle->DeltaColorA = 0f;
            if ((kfFlags & ParticlesFlags.SizeX) != 0)
            {
                var variance = 1f - random.NextFloat() * 2f;
                // Unlike the color targets, the size and rotation targets are not masked.
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * variance - particle->SizeX) * timeDelta;
            }
            else particle->DeltaSizeX = 0f;
            if ((kfFlags & ParticlesFlags.SizeY) != 0)
            {
                var variance = 1f - random.NextFloat() * 2f;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * variance - particle->SizeY) * timeDelta;
            }
            else particle->DeltaSizeY = 0f;
            if ((kfFlags & ParticlesFlags.Rotate) != 0)
            {
                var variance = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * variance - particle->Rotate) * timeDelta;
            }
            else particle->DeltaRotate = 0f;
            // This draw is always taken and serves both branches.
            var v = 1f - random.NextFloat() * 2f;
            if ((kfFlags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, the frame speed is set so the target frame is reached on
                // time. Otherwise a new random speed is picked from the emitter, replacing the one
                // set before.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * v - particle->Frame) * timeDelta;
            }
            else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;

            return true;
        }
    }
}
