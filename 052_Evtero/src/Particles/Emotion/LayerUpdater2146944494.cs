/*
 * Simulates one layer of 2D particles kept as raw structs in a byte buffer, advancing them each
 * frame and spawning new ones from the layer's emitter contexts. Update first ages every live
 * particle with ProcessLifeTime and moves survivors with StepParticle. When a particle passes a
 * keyframe, NextKeyFrame moves it on; a particle that runs out of keyframes is removed and becomes
 * an emitter context on the death layer. Update then emits burst particles and steady-rate
 * particles, each built by InitParticle and given per-second deltas toward its next keyframe by
 * NextKeyFrame. A particle's state between calls lives entirely in its struct fields, chiefly
 * KeyFrameIndex, ElapsedTime and the Delta values.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Particles animate in segments between consecutive keyframes: KeyFrameIndex names the
    /// keyframe being approached, and the Delta fields hold the linear per-second change that
    /// reaches it on time.
    /// </summary>
    public class LayerUpdater2146944494 : LayerUpdater
    {
        /// <summary>
        /// Byte stride of one particle; Update reinterprets ParticlesData as a packed array of this
        /// struct and writes slots up to Capacity.
        /// </summary>
        public override unsafe int ParticleSize
        {
            get
            {
                return sizeof(Particle16236616);
            }
        }

        /// <summary>
        /// Fills every starting field from the emitter, the emitter context and keyframe 0. A delta
        /// of 0 places the spawn at the context's current position and 1 at its previous position.
        /// The Delta fields are left for NextKeyFrame to set.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
        {
            Vector2D maskCoord = default;
            Vector2D offset;
            ref Emitter emitter = ref layer.Emitter;
            float vector = 0;

            // Each 1 - 2*NextFloat() factor here and below spreads a base value by up to its
            // variance either way; with NextFloat in [0,1) it lies in (-1, 1].
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * (1 - random.NextFloat() * 2);
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D newPosition = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. Update passes
            // t/deltaTime, so a 0.02 s frame with a 0.005 s interval gives four spawns with delta
            // 0.75, 0.5, 0.25 and 0, spreading them along the emitter's path instead of stacking
            // them.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out newPosition);
            Vector2D.Multiply(in newPosition, delta, out newPosition);
            Vector2D.Add(in emitterContext.Position, in newPosition, out particle->EmitPosition);

            // The emitter function supplies a shape offset. The two random draws below add up to
            // PositionVariance of jitter and are kept in maskCoord, so the colour mask is sampled
            // at the matching spot of the variance box.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out offset);

            maskCoord.X = random.NextFloat();
            offset.X += (maskCoord.X * 2 - 1) * emitter.PositionVariance.X;
            offset.X += emitter.EmitterPosition.X - origin.X;
            maskCoord.Y = random.NextFloat();
            offset.Y += (maskCoord.Y * 2 - 1) * emitter.PositionVariance.Y;
            offset.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 linear part of transform is applied. Position is an offset from
            // EmitPosition, and RenderPosition is their sum.
            particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The start direction points from -DirectionOrigin toward the spawn offset. A zero
            // vector is left unnormalized and so gives no speed of its own, only inherited motion.
            offset.X += emitter.DirectionOrigin.X;
            offset.Y += emitter.DirectionOrigin.Y;

            if (offset.X != 0 || offset.Y != 0)
            {
                Vector2D.Normalize(in offset, out offset);
            }

            // The transform is applied after normalizing, so a scaling transform also scales the
            // speed.
            particle->Direction.X = transform.A * offset.X + transform.B * offset.Y;
            particle->Direction.Y = transform.C * offset.X + transform.D * offset.Y;

            vector = emitter.Speed + emitter.SpeedVariance * (1 - random.NextFloat() * 2);
            particle->Direction.X *= vector;
            particle->Direction.Y *= vector;

            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * (1 - random.NextFloat() * 2);
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * (1 - random.NextFloat() * 2);

            // SpeedInheritance adds a fraction of the context's Direction, such as the velocity
            // handed over by a dying particle.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Mask lookup: coordinates in [0,1) map onto 0..Width-1 and 0..Height-1 by truncation,
            // and the 32-bit pixel is read row-major as ARGB. For example, maskCoord.X 0.5 on a
            // mask 64 wide gives column 31.
            int x = (int)(maskCoord.X * (emitter.ColorMaskImageSize.Width - 1));
            int y = (int)(maskCoord.Y * (emitter.ColorMaskImageSize.Height - 1));
            uint* ptr = (uint*)emitter.ColorMaskImage;

            ptr += x + y * emitter.ColorMaskImageSize.Width;

            Color color;
            color.Argb = *ptr;

            ColorF colorMask;
            // 0.003921568627451 is 1/255, which maps each 0..255 channel to 0..1.
            colorMask.R = color.R * 0.003921568627451f;
            colorMask.G = color.G * 0.003921568627451f;
            colorMask.B = color.B * 0.003921568627451f;
            colorMask.A = color.A * 0.003921568627451f;

            // Each colour channel starts as keyframe 0's colour times the mask and is blended with
            // the context colour by ColorInheritance: 0 keeps the keyframe value and 1 takes the
            // context value. It then gets its variance. The mask is stored so that NextKeyFrame
            // applies it to later keyframe colours too.
            vector = 1 - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = colorMask.R;
            particle->ColorR *= colorMask.R;
            particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * vector;

            vector = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = colorMask.G;
            particle->ColorG *= colorMask.G;
            particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * vector;

            vector = 1 - random.NextFloat() * 2;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = colorMask.B;
            particle->ColorB *= colorMask.B;
            particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * vector;

            vector = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = colorMask.A;
            particle->ColorA *= colorMask.A;
            particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * vector;

            // Size uses the same inheritance blend but no mask. RenderSize starts equal to Size,
            // and StepParticle later offsets it with turbulence.
            vector = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * vector;
            particle->RenderSizeX = particle->SizeX;

            vector = 1 - random.NextFloat() * 2;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * vector;
            particle->RenderSizeY = particle->SizeY;

            vector = 1 - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * vector;

            vector = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * vector;

            vector = 1 - random.NextFloat() * 2;
            // FrameSpeed comes from the emitter here; NextKeyFrame may replace it when it sets up
            // the first segment.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * vector;


        }

        /// <summary>
        /// Runs one frame in three passes: age and remove particles, emit bursts, then emit at the
        /// steady rate. frameTime is in milliseconds.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float deltaTime = frameTime * 0.001f;
            // Inverse of the frame length, used to turn leftover emission time into InitParticle's
            // 0..1 path fraction.
            float prevDeltaTime = 1 / deltaTime;

            // Layer time sets how far the turbulence map has scrolled in StepParticle.
            layer.ElapsedTime += deltaTime;

            // The byte buffer is pinned so that it can be addressed as particle structs for the
            // whole update.
            fixed (byte* ptr = layer.ParticlesData)
            {
                Particle16236616* particles = (Particle16236616*)ptr;
                Layer deathLayer = layer.DeathLayer;

                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                // Gravity and wind are scaled by the scale vector once per frame rather than once
                // per particle.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds deltaTime to the particle's age and returns true while
                    // that age is still before the start of the keyframe it is heading for.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaTime))
                    {
                        StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], deltaTime);
                    }
                    else
                    {
                        // A false result means the last keyframe was reached and no loop is
                        // possible, so the particle dies and hands its render state to a new
                        // death-layer emitter context.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            ref EmitterContext deadEmittercontext = ref deathLayer.AddEmitter();
                            deadEmittercontext.Position = particles[i].RenderPosition;
                            // With PrevPosition equal to Position, this context starts with no
                            // path to spread its spawns along.
                            deadEmittercontext.PrevPosition = deadEmittercontext.Position;
                            deadEmittercontext.Direction = particles[i].Direction;
                            deadEmittercontext.Color.R = particles[i].ColorR;
                            deadEmittercontext.Color.G = particles[i].ColorG;
                            deadEmittercontext.Color.B = particles[i].ColorB;
                            deadEmittercontext.Color.A = particles[i].ColorA;
                            deadEmittercontext.Size.X = particles[i].RenderSizeX;
                            deadEmittercontext.Size.Y = particles[i].RenderSizeY;
                            // The death emitter starts with a burst of InitialParticleCount. It
                            // also takes the particle's LifeTime, which its emit window is
                            // measured against.
                            deadEmittercontext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            deadEmittercontext.EmitCount = 0;
                            deadEmittercontext.LifeTime = particles[i].LifeTime;
                            // If the roll fails, float.MinValue keeps ElapsedTime negative for
                            // good, so the context gives only its burst.
                            deadEmittercontext.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;

                            // Swap-remove: the last particle moves into slot i. It has not been
                            // processed this frame, so revisiting slot i handles it exactly once.
                            // If i was the last slot, the loop ends.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // The age that ProcessLifeTime added is taken back because slot i is
                            // processed again against the new keyframe, which adds deltaTime once
                            // more. If the new segment is also already over, the particle advances
                            // again.
                            particles[i].ElapsedTime -= deltaTime;
                        }
                        // Stepping i back makes the loop revisit the same slot.
                        i--;
                        continue;
                    }
                }

                // Prepare runs once per frame, before any InitParticle call in this frame uses the
                // emitter function.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitteContexts = layer.EmitterContexts;

                // Casting to uint turns a negative ParticleLimit into a very large value, so it is
                // clamped to Capacity; the clamp keeps particle indices below Capacity.
                uint __ParticleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (__ParticleLimit > layer.Capacity)
                {
                    __ParticleLimit = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitteContexts[i];

                    // Bursts spawn at the context's current position (delta 0). If the limit stops
                    // a burst, the unspent EmitParticleCount carries over to later frames. Burst
                    // particles are not stepped this frame.
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < __ParticleLimit)
                    {

                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0);

                        // Moves the particle from keyframe 0 onto its first segment and sets the
                        // deltas toward keyframe 1.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is used as the interval in seconds between emissions; zero or less
                // turns steady emission off.
                float delta = emitterEnvironment.EmissionRate;
                if (delta > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitteContexts[i];

                        // The context's age advances even in frames where it emits nothing.
                        float elapsedTime = emitterContext.ElapsedTime += deltaTime;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        // A Duration of -1 means emit forever. Past Duration the context stops
                        // steady emission, and its carry is no longer updated.
                        if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                        {
                            // The emit window is checked only when it differs from the full 0..1
                            // range. The percents scale the context's LifeTime, so with LifeTime 4
                            // and a window of 0.25..0.5 the context emits only between 1 s and 2 s
                            // of age. Time spent outside the window is not added to the carry.
                            if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                            {
                                float tmp1 = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float tmp2 = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < tmp1 || emitterContext.ElapsedTime > tmp2)
                                {
                                    continue;
                                }
                            }


                            // EmitCount holds the leftover time from earlier frames. For example,
                            // a carry of 0.004 s, a 0.02 s frame and a 0.01 s interval give t
                            // 0.024: two emissions, then a carry of 0.004.
                            float t = emitterContext.EmitCount + deltaTime;

                            while (t >= delta && layer.ParticlesCount < __ParticleLimit)
                            {
                                // After the subtraction, t is how long before the end of the frame
                                // this particle was born. It sets the spawn point along the path
                                // and the particle's starting age.
                                t -= delta;

                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], t * prevDeltaTime);

                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // The new particle is aged by t, the time it would have lived
                                // since spawning within this frame. If that passes a keyframe, it
                                // moves on to its next keyframe as a live particle does, and
                                // ParticlesCount is not raised only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, t);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                // A particle that did not survive leaves ParticlesCount unchanged,
                                // so the next emission reuses its slot.
                                if (kept)
                                {
                                    // The new particle is moved for its t seconds of life so that
                                    // spawns within one frame do not bunch up.
                                    StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], t);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This happens only when the particle limit ended the loop. The
                            // remainder drops whole missed intervals so no backlog builds up; for
                            // example, t 0.035 with an interval of 0.01 becomes 0.005.
                            if (t >= delta)
                            {
                                t %= delta;
                            }

                            emitterContext.EmitCount = t;
                        }
                    }
                }


            }

        }

        /// <summary>
        /// A keyframe's absolute start time is StartTimePercent * LifeTime; with LifeTime 2 s and
        /// 0.5, the segment ends at 1 s of age.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Stores gravity and wind, scaled by the layer's scale, in the per-frame context that
        /// StepParticle reads.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {

            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. It applies the linear property deltas first,
        /// then integrates velocity and Position. Last it builds RenderPosition and RenderSize,
        /// whose blend, curve and turbulence offsets never feed back into Position or Size.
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

            // Radial and tangential acceleration act along and across the Position offset from the
            // emit point. At zero offset there is no direction, so they are skipped.
            Vector2D e = Vector2D.Zero;

            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D n = default;
                Vector2D.Normalize(in particle->Position, out n);
                Vector2D p = new Vector2D(n.Y, -n.X);
                n.X *= particle->RadialAccel;
                n.Y *= particle->RadialAccel;
                p.X *= particle->TangentialAccel;
                p.Y *= particle->TangentialAccel;
                e.X = n.X + p.X;
                e.Y = n.Y + p.Y;

            }

            e.X += context->Gravity.X;
            e.Y += context->Gravity.Y;

            Vector2D centerDir;

            // The magnetic pull grows with the distance from the particle's world position to
            // MagneticPoint and is scaled by MagneticForce.
            centerDir.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            centerDir.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in e, in centerDir, out e);

            Vector2D n2;
            // Air resistance is a drag proportional to velocity.
            n2.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            n2.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in e, in n2, out e);

            // Velocity is updated before position, so the position step uses the new velocity.
            particle->Direction.X += e.X * timeInSeconds;
            particle->Direction.Y += e.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind shifts position directly, so it acts as a constant drift speed rather than an
            // acceleration.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend and curve use the age since birth or since the last loop as a fraction of
            // LifeTime, so both start at zero.
            float scale = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;

            // RenderPosition is mixed toward BlendPosition with a weight that grows with that
            // fraction times BlendAlphaMultiplier.
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, scale, out particle->RenderPosition);

            float t = particle->ElapsedTime / particle->LifeTime;

            Vector2D n3 = default;
            // The cubic Bezier offset runs from StartPoint at age 0 to EndPoint at an age equal to
            // LifeTime.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, t, out n3);

            Vector2D.Add(in particle->RenderPosition, in n3, out particle->RenderPosition);

            // Turbulence lookup: the sample point scrolls with layer time and is mirrored about 0.
            // It is then tiled, with each odd tile flipped so that neighbouring edges meet. For
            // example, with Width 64, x 70 lies in tile 1 at 6 and is flipped to 57.
            int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            x = (x < 0) ? -x : x;
            y = (y < 0) ? -y : y;

            int tileX = x / physicsEnvironment.TurbulenceMapImageSize.Width;
            int tileY = y / physicsEnvironment.TurbulenceMapImageSize.Height;

            x -= tileX * physicsEnvironment.TurbulenceMapImageSize.Width;
            y -= tileY * physicsEnvironment.TurbulenceMapImageSize.Height;

            x += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (x << 1)) * (tileX & 1);
            y += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (y << 1)) * (tileY & 1);

            // Turbulence fades in linearly over TurbulenceFadeInTime seconds of age and then stays
            // at full strength.
            float turbulenceScale = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;

            if (turbulenceScale > 1)
            {
                turbulenceScale = 1;
            }

            Vector2D n4;
            byte* ptr = (byte*)physicsEnvironment.TurbulenceMapImage;

            // One byte map gives two channels: X reads row y and Y reads the vertically mirrored
            // row.
            n4.X = (ptr + x)[y * physicsEnvironment.TurbulenceMapImageSize.Width];
            n4.Y = (ptr + x)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y) * physicsEnvironment.TurbulenceMapImageSize.Width];

            // 0.007843138 is 2/255, so byte b becomes b*2/255 - 1, in the range -1..1; 255 gives 1
            // and 0 gives -1.
            Vector2D.Multiply(in n4, 0.007843138f, out n4);
            Vector2D.Subtract(in n4, 1f, out n4);
            Vector2D n5 = default;
            Vector2D.Multiply(in n4, physicsEnvironment.TurbulenceAffectPosition * turbulenceScale, out n5);

            // Turbulence goes into RenderPosition and RenderSize only, which are rebuilt every
            // step, so it never accumulates.
            Vector2D.Add(in particle->RenderPosition, in n5, out particle->RenderPosition);


            float n6 = physicsEnvironment.TurbulenceAffectSize * turbulenceScale;

            particle->RenderSizeX += n4.X * n6;

            // A negative render size is clamped to zero.
            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }

            particle->RenderSizeY += n4.Y * n6;

            if (particle->RenderSizeY < 0)
            {
                particle->RenderSizeY = 0;
            }
        }

        /// <summary>
        /// Starts the segment after the current keyframe: it advances KeyFrameIndex and sets each
        /// delta so that linear steps reach the new keyframe's value at its start time. It returns
        /// false only when the last keyframe is reached and looping is not possible.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
        {

            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Looping needs Loopback, at least two keyframes and a positive LifeTime;
                // otherwise the particle's life is over.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                // A loop restarts the age and heads from keyframe 0 to keyframe 1. Properties are
                // not reset; they animate from their current values.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left and decide which properties animate in this
            // segment; a cleared flag sets the delta to zero, so that value holds.
            ParticlesFlags updateFlags = currentKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;

            float time, rnd, val, r, g, b, a;

            ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the time left until the next keyframe starts. For example, LifeTime 2,
            // StartTimePercent 0.5 and age 0.4 give 1/0.6; ColorR at 0.2 heading to 0.8 then gets
            // a delta of 1.0 per second and reaches 0.8 at 1.0 s.
            time = 1 / (keyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);


            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                rnd = 1 - random.NextFloat() * 2;
                // Target colours are multiplied by the particle's stored mask, so the mask tint
                // holds across all keyframes.
                r = keyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (r + keyFrame.ColorVariance.R * rnd - particle->ColorR) * time;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                rnd = 1 - random.NextFloat() * 2;
                g = keyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (g + keyFrame.ColorVariance.G * rnd - particle->ColorG) * time;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                rnd = 1 - random.NextFloat() * 2;
                b = keyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (b + keyFrame.ColorVariance.B * rnd - particle->ColorB) * time;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                rnd = 1 - random.NextFloat() * 2;
                a = keyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (a + keyFrame.ColorVariance.A * rnd - particle->ColorA) * time;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                rnd = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (keyFrame.Size.X + keyFrame.SizeVariance.X * rnd - particle->SizeX) * time;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                rnd = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (keyFrame.Size.Y + keyFrame.SizeVariance.Y * rnd - particle->SizeY) * time;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                rnd = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (keyFrame.Rotate + keyFrame.RotateVariance * rnd - particle->Rotate) * time;
            }
            else
            {
                particle->DeltaRotate = 0;
            }

            // rnd is drawn before the branch because both branches use it.
            rnd = 1 - random.NextFloat() * 2;

            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyFrame.Frame + keyFrame.FrameVariance * rnd - particle->Frame) * time;
            }
            else
            {
                // Without the Frame flag, the frame speed is re-rolled from the emitter at each
                // keyframe.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rnd;
            }

            return true;
        }
    }

}
