/*
 * Advances one particle layer by a frame: live particles are aged, stepped through keyframe
 * segments with simple physics, and retired once they run out of keyframes. New particles are then
 * spawned from the layer's emitter contexts, first from each context's pending burst count and
 * then at a steady rate. Particles are packed Particle16236616 records in the layer's byte buffer,
 * and every particle that is added or kept gets a context in the birth layer that Update refreshes
 * from the particle's state. InitParticle seeds a particle from the emitter and keyframe 0,
 * NextKeyFrame sets the per-second rates toward the next keyframe, ProcessLifeTime ages a particle
 * and says whether its segment is still running, and StepParticle integrates rates and forces. A
 * new particle needs NextKeyFrame right after InitParticle, because InitParticle leaves every rate
 * unset and KeyFrameIndex at 0.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Keeps no state of its own; everything it reads or writes belongs to the Layer passed to each
    /// call.
    /// </summary>
    public class LayerUpdater1056425469 : LayerUpdater
    {
        /// <summary>
        /// Update reinterprets Layer.ParticlesData as an array of this struct, so the buffer is
        /// indexed in steps of this size.
        /// </summary>
        public override unsafe int ParticleSize =>
            sizeof(Particle16236616);

        /// <summary>
        /// Each randomised field follows base + variance * (1 - 2u) for a fresh random u; LifeTime
        /// 2 with variance 0.5 and u = 0.25 gives 2 + 0.5 * 0.5 = 2.25. The delta argument is a
        /// fraction between the context's current and previous positions, placing the particle
        /// along the path the emitter moved this frame.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D v0, emitPosition;
            ref Emitter emitter = ref layer.Emitter;

            float temp = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            // Starts on keyframe 0 with a zero clock; NextKeyFrame then moves the index to 1 and
            // sets up the first segment.
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D offset;
            // EmitPosition = Position + (PrevPosition - Position) * delta; with current 10,
            // previous 0 and delta 0.25 it is 10 - 2.5 = 7.5, and delta 0 gives the current
            // position.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out offset);
            Vector2D.Multiply(in offset, delta, out offset);
            Vector2D.Add(in emitterContext.Position, in offset, out particle->EmitPosition);

            // The emitter shape function writes a point into emitPosition; jitter and the emitter
            // position relative to origin are added before the transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out emitPosition);

            // The raw random values are kept in v0 because the same pair also picks the
            // colour-mask pixel below.
            v0.X = random.NextFloat();
            emitPosition.X += (v0.X * 2 - 1) * emitter.PositionVariance.X;
            emitPosition.X += emitter.EmitterPosition.X - origin.X;

            v0.Y = random.NextFloat();
            emitPosition.Y += (v0.Y * 2 - 1) * emitter.PositionVariance.Y;
            emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, so Position is an offset from
            // EmitPosition and carries no translation.
            particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
            particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

            // RenderPosition is EmitPosition plus the local offset, the same rule StepParticle
            // applies before blending.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            temp = 1 - random.NextFloat() * 2;
            float xa, ya;
            // Angle is in degrees; the unit vector (cos, sin) goes through the same 2x2 transform
            // as the position and is scaled to speed below.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out xa, out ya);
            particle->Direction.X = transform.A * xa + transform.B * ya;
            particle->Direction.Y = transform.C * xa + transform.D * ya;

            temp = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * temp;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            temp = 1 - random.NextFloat() * 2;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;

            temp = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;

            // Inherited velocity is added after the speed scale and outside the transform.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // The jitter values choose a mask pixel: u = 0.5 on a 64-pixel-wide mask gives column
            // (int)(0.5 * 63) = 31, and the row-major offset is column plus row times width, read
            // as one packed 32-bit value.
            int xm = (int)(v0.X * (emitter.ColorMaskImageSize.Width - 1));
            int ym = (int)(v0.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* offset1 = (uint*)emitter.ColorMaskImage;
            offset1 += xm + ym * emitter.ColorMaskImageSize.Width;
            Color argb; argb.Argb = *offset1;
            // The mask channels are also stored on the particle because NextKeyFrame multiplies
            // each later keyframe colour by them.
            ColorF colorMask; colorMask.R = argb.RConst; colorMask.G = argb.GConst; colorMask.B = argb.BConst; colorMask.A = argb.AConst;

            temp = 1 - random.NextFloat() * 2;
            // Per channel: keyframe-0 colour, times mask, blended with the context colour by
            // ColorInheritance, plus variance. Colour 1, mask 0.5, inheritance 0.25, context 0.2
            // and no variance give 0.5 * 0.75 + 0.2 * 0.25 = 0.425; the variance is not scaled by
            // the mask.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;
            temp = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;
            temp = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * temp;
            temp = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp;

            temp = 1 - random.NextFloat() * 2;
            // Size follows the same inherit-then-vary rule as colour but has no mask, and the
            // render size starts equal to the base size.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
            particle->RenderSizeX = particle->SizeX;
            temp = 1 - random.NextFloat() * 2;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * temp;
            particle->RenderSizeY = particle->SizeY;

            temp = 1 - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp;

            temp = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp;

            temp = 1 - random.NextFloat() * 2;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
        }

        /// <summary>
        /// Runs three phases in this order: age, step or retire existing particles and resync their
        /// birth-layer contexts; spend each context's pending burst count; then emit by rate. New
        /// particles go at index ParticlesCount, and additions stop once the count reaches the
        /// smaller of ParticleLimit and Capacity.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
            in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is in milliseconds: 16 ms gives delta 0.016 s and invDelta 62.5.
            float delta = frameTime * 0.001f;
            float invDelta = 1 / delta;

            layer.ElapsedTime += delta;

            // Pinning ParticlesData stops the buffer moving while raw pointers into it are used
            // for the whole update.
            fixed (byte* layerParticlesPtr = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)layerParticlesPtr;
                Layer layerBirth = layer.BirthLayer;

                // Gravity and wind are scaled once into this stack context and shared by every
                // StepParticle call in this update.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int j = 0; j < layer.ParticlesCount; j++)
                {
                    if (ProcessLifeTime(&particles[j], layer.KeyFrames, delta))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[j], delta);
                    }
                    else
                    {
                        // With no next keyframe the particle dies: the last particle is copied
                        // into slot j and the count shrinks, so the live range stays contiguous;
                        // with 5 particles and j = 1, particle 4 moves to slot 1 and the count
                        // becomes 4.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[j]))
                        {
                            layerBirth.RemoveEmitter(j);

                            layer.ParticlesCount--;
                            particles[j] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // ProcessLifeTime already added delta; taking it back off lets the
                            // retry re-add it so the particle is not aged twice this frame.
                            particles[j].ElapsedTime -= delta;
                        }

                        // Revisiting slot j handles either the particle moved in from the end or
                        // the same particle checked against its new keyframe, so one frame can
                        // cross several keyframes.
                        j--;

                        continue;
                    }

                    // The birth-layer context at index j is refreshed from particle j;
                    // PrevPosition keeps last frame's position for the in-between placement in
                    // InitParticle.
                    ref EmitterContext context = ref layerBirth.EmitterContexts[j];
                    context.PrevPosition = context.Position;
                    context.Position = particles[j].RenderPosition;
                    context.Direction = particles[j].Direction;
                    context.Color.R = particles[j].ColorR;
                    context.Color.G = particles[j].ColorG;
                    context.Color.B = particles[j].ColorB;
                    context.Color.A = particles[j].ColorA;
                    context.Size.X = particles[j].RenderSizeX;
                    context.Size.Y = particles[j].RenderSizeY;
                }

                // Prepare runs once before any Emit call this frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // With ParticleLimit 1000 and Capacity 256, limit becomes 256.
                uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (limit > layer.Capacity)
                {
                    limit = layer.Capacity;
                }
                for (int j = 0; j < layer.EmittersCount; j++)
                {
                    ref EmitterContext context = ref emitterContexts[j];
                    // Burst phase: each context hands out its EmitParticleCount at its current
                    // position, and whatever the limit stops is left on the context for a later
                    // frame.
                    while (context.EmitParticleCount > 0 && layer.ParticlesCount < limit)
                    {
                        Particle16236616* particle = &particles[layer.ParticlesCount];
                        InitParticle(random, layer, ref context, in origin, in transform, particle, delta * 0);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);

                        // The child context starts at the particle's state with PrevPosition equal
                        // to Position, so its first in-between placement has no offset.
                        ref EmitterContext contextBirth = ref layerBirth.AddEmitter();
                        contextBirth.Position = particle->RenderPosition;
                        contextBirth.PrevPosition = contextBirth.Position;
                        contextBirth.Direction = particle->Direction;
                        contextBirth.Color.R = particle->ColorR;
                        contextBirth.Color.G = particle->ColorG;
                        contextBirth.Color.B = particle->ColorB;
                        contextBirth.Color.A = particle->ColorA;
                        contextBirth.Size.X = particle->RenderSizeX;
                        contextBirth.Size.Y = particle->RenderSizeY;
                        // The child starts with its own burst count, an empty rate accumulator and
                        // the particle's lifetime, which bounds its start/end emission window.
                        contextBirth.EmitParticleCount = layerBirth.EmitterEnvironment.InitialParticleCount;
                        contextBirth.EmitCount = 0;
                        contextBirth.LifeTime = particle->LifeTime;
                        // A context that fails the probability roll gets float.MinValue, which
                        // stays negative after adding any frame delta.
                        contextBirth.ElapsedTime = random.NextFloat() <= layerBirth.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                        layer.ParticlesCount++;

                        context.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                // EmitCount accumulates seconds and one particle is emitted per EmissionRate
                // seconds, so EmissionRate acts as a period rather than a count per second.
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext context = ref emitterContexts[i];
                        float elapsedTime = context.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        // Duration -1 means no end; otherwise a context stops rate emission once
                        // its own elapsed time passes Duration.
                        if (environment.Duration != -1 && elapsedTime > environment.Duration)
                        {
                            continue;
                        }
                        // The percentages cut a window from the context's lifetime: LifeTime 4,
                        // start 0.25 and end 0.5 allow emission only between 1 and 2 seconds.
                        if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                        {
                            float st = environment.StartEmitTimePercent * context.LifeTime;
                            float et = environment.EndEmitTimePercent * context.LifeTime;
                            if (context.ElapsedTime < st || context.ElapsedTime > et)
                            {
                                continue;
                            }
                        }

                        // EmitCount 0.01, delta 0.016 and EmissionRate 0.01 give 0.026; two
                        // particles emit, leaving 0.016 then 0.006, and each leftover is how long
                        // ago that particle was born within this frame.
                        float emitCount = context.EmitCount + delta;
                        while (emitCount >= emissionRate && layer.ParticlesCount < limit)
                        {
                            emitCount -= emissionRate;

                            Particle16236616* particle = &particles[layer.ParticlesCount];
                            // The leftover becomes a fraction of the frame: 0.016 * 62.5 = 1
                            // places the first particle at PrevPosition and 0.006 * 62.5 = 0.375
                            // places the second closer to Position.
                            InitParticle(random, layer, ref context, in origin, in transform, particle, emitCount * invDelta);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particle);

                            // The particle is aged by its leftover and stepped once so it sits
                            // where a mid-frame birth would put it; if that already ends its first
                            // segment, ParticlesCount is not raised and the slot is reused by the
                            // next emission.
                            if (ProcessLifeTime(particle, layer.KeyFrames, emitCount))
                            {
                                ref EmitterContext contextBirth = ref layerBirth.AddEmitter();
                                // PrevPosition is read before the catch-up step, so the child
                                // context records the motion of that step.
                                contextBirth.PrevPosition = particle->RenderPosition;

                                StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, particle, emitCount);
                                contextBirth.Position = particle->RenderPosition;
                                contextBirth.Direction = particle->Direction;
                                contextBirth.Color.R = particle->ColorR;
                                contextBirth.Color.G = particle->ColorG;
                                contextBirth.Color.B = particle->ColorB;
                                contextBirth.Color.A = particle->ColorA;
                                contextBirth.Size.X = particle->RenderSizeX;
                                contextBirth.Size.Y = particle->RenderSizeY;
                                contextBirth.EmitParticleCount = layerBirth.EmitterEnvironment.InitialParticleCount;
                                // This offsets the child's accumulator by the parent's age within
                                // the frame; delta 0.016 and leftover 0.006 start it at -0.01.
                                contextBirth.EmitCount = emitCount - delta;
                                contextBirth.LifeTime = particle->LifeTime;
                                contextBirth.ElapsedTime = random.NextFloat() <= layerBirth.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

                                layer.ParticlesCount++;
                            }
                        }
                        // When the limit stops the loop, whole unspent periods are dropped so no
                        // backlog builds up; 0.035 with rate 0.01 keeps 0.005.
                        if (emitCount >= emissionRate)
                        {
                            emitCount %= emissionRate;
                        }
                        context.EmitCount = emitCount;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true while the clock is still before the start time of keyframe KeyFrameIndex;
        /// with LifeTime 2 and that keyframe at 0.5, it stays true until ElapsedTime reaches 1
        /// second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled component-wise by the layer scale; every other physics value
        /// is read unscaled from the environment.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Integrates one particle over timeInSeconds: the linear rates from NextKeyFrame move
        /// colour, size, rotation and frame, then summed acceleration updates velocity first and
        /// the new velocity moves the offset, while wind moves the offset directly without entering
        /// velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
            PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
        {
            // update color
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            // update size
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            // update rotate
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            // update frame
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D acceleration = Vector2D.Zero;
            // Radial and tangential acceleration need a direction from the emit point, so they are
            // skipped at zero offset. The tangent (y, -x) turns radial (1, 0) into (0, -1).
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D position;
                Vector2D.Normalize(in particle->Position, out position);
                Vector2D position1 = new Vector2D(position.Y, -position.X);
                position.X *= particle->RadialAccel;
                position.Y *= particle->RadialAccel;
                position1.X *= particle->TangentialAccel;
                position1.Y *= particle->TangentialAccel;
                acceleration.X = position.X + position1.X;
                acceleration.Y = position.Y + position1.Y;
            }
            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;
            Vector2D vdist;
            // apply magnetic
            vdist.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            vdist.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in acceleration, in vdist, out acceleration);
            // apply air resistance
            Vector2D v3;
            // Linear drag opposite the current velocity.
            v3.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            v3.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in acceleration, in v3, out acceleration);
            // update direction
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            // update position
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // update wind
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            // calc final position
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // blend position
            float blendPercent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendPercent, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves a particle onto its next segment, returning false when it has none. Each flagged
        /// property gets a randomised target on the next keyframe and a per-second rate that
        /// reaches it by that keyframe's start; unflagged properties get rate 0 and hold their
        /// value.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {
            // At the last keyframe, looping needs Loopback, at least two keyframes and a positive
            // lifetime; a loop restarts the clock and begins again from keyframe 0.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) return false;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so each keyframe decides which
            // properties change on the way out of it.
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Reciprocal of the time left to the next keyframe: LifeTime 2, next start 0.5 and
            // ElapsedTime 0.2 give 1 / 0.8 = 1.25, so each rate is (target - current) * 1.25 per
            // second.
            float timeInSeconds = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float temp;
            float arg;
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                // The target is multiplied by the particle's mask channel to match the masked
                // start colour; the variance stays unmasked.
                arg = nextKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (arg + nextKeyFrame.ColorVariance.R * temp - particle->ColorR) * timeInSeconds;
            }
            else
            {
                particle->DeltaColorR = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                arg = nextKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (arg + nextKeyFrame.ColorVariance.G * temp - particle->ColorG) * timeInSeconds;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                arg = nextKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (arg + nextKeyFrame.ColorVariance.B * temp - particle->ColorB) * timeInSeconds;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                arg = nextKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (arg + nextKeyFrame.ColorVariance.A * temp - particle->ColorA) * timeInSeconds;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * temp - particle->SizeX) * timeInSeconds;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (nextKeyFrame.Size.Y + nextKeyFrame.SizeVariance.Y * temp - particle->SizeY) * timeInSeconds;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * temp - particle->Rotate) * timeInSeconds;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // update frame
            temp = 1 - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * temp - particle->Frame) * timeInSeconds;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
            }

            return true;
        }
    }
}
