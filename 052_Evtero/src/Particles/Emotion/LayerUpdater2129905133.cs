/*
 * Advances one particle layer per frame and spawns its new particles, working in place on the
 * layer's raw particle buffer. Update first steps each live particle through physics and keyframe
 * interpolation of color, size and frame, and removes those that have no next keyframe. It copies
 * each survivor's state into the birth layer's emitter context at the same index. It then emits
 * new particles from this layer's own emitter contexts, first any pending burst count and then by
 * elapsed time, and adds one birth-layer context per particle it keeps. InitParticle sets starting
 * values, NextKeyFrame sets per-second deltas toward the next keyframe, ProcessLifeTime ages a
 * particle and reports whether its segment is still running, and StepParticle integrates one time
 * step.
 */
using Evtero.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater2129905133 : LayerUpdater
    {
        /// <summary>
        /// Update reads layer.ParticlesData as an array of Particle15974472, so this is the byte
        /// size of one slot.
        /// </summary>
        public unsafe override int ParticleSize => sizeof(Particle15974472);

        /// <summary>
        /// Fills a fresh particle slot from the layer's emitter settings and the emitter context it
        /// is born from. delta places the birth point between the context's current position (0)
        /// and its previous position (1), so particles born earlier in a frame start nearer where
        /// the emitter was. Each varied value draws r and uses r' = 1 - 2r as base + variance * r';
        /// with r = 0.75, r' = -0.5, so LifeTime 2 with variance 0.4 gives 1.8.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
          in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
        {
            Vector2D texc, pos;

            ref Emitter emitter = ref layer.Emitter;
            float random_value = 1.0f - random.NextFloat() * 2.0f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * random_value;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;

            Vector2D tmp;
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out tmp);
            Vector2D.Multiply(in tmp, delta, out tmp);
            Vector2D.Add(in emitterContext.Position, in tmp, out particle->EmitPosition);

            // The emitter function supplies the shape-local offset; Update calls Prepare on it
            // before any emission in the frame.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);

            // The two draws kept in texc do double duty: they jitter the offset within plus or
            // minus PositionVariance and later pick the color-mask texel, so a particle's position
            // offset and its mask color are tied together.
            texc.X = random.NextFloat();
            pos.X += (texc.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            pos.X += emitter.EmitterPosition.X - origin.X;

            texc.Y = random.NextFloat();
            pos.Y += (texc.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            pos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of transform is applied, with no translation; the offset stays
            // relative to EmitPosition, and RenderPosition adds the two.
            particle->Position.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Position.Y = transform.C * pos.X + transform.D * pos.Y;


            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction comes from the untransformed offset shifted by DirectionOrigin, so
            // particles fly away from that point; a zero vector is left unnormalized and gives no
            // launch speed.
            pos.X += emitter.DirectionOrigin.X;
            pos.Y += emitter.DirectionOrigin.Y;

            if (pos.X != 0.0f || pos.Y != 0.0f)
            {
                Vector2D.Normalize(in pos, out pos);
            }

            // Transformed after normalizing, so a scaling transform also scales the launch speed.
            particle->Direction.X = transform.A * pos.X + transform.B * pos.Y;
            particle->Direction.Y = transform.C * pos.X + transform.D * pos.Y;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            float speed = emitter.Speed + emitter.SpeedVariance * random_value;

            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * random_value;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * random_value;

            // SpeedInheritance adds a share of the emitting context's Direction on top of the
            // launch velocity; 0 inherits nothing.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Coordinates scale by size minus one so that a texc in 0..1 stays inside the image;
            // with Width 64 and texc.X 0.5, u = (int)31.5 = 31.
            int u = (int)(texc.X * (emitter.ColorMaskImageSize.Width - 1));
            int v = (int)(texc.Y * (emitter.ColorMaskImageSize.Height - 1));

            // Mask pixels are read as 32-bit ARGB values laid out row by row, Width values per
            // row.
            uint* mask = (uint*)emitter.ColorMaskImage.ToPointer();

            // Position the iterator in the correct row
            mask += u + v * emitter.ColorMaskImageSize.Width;

            // Load the color mask
            Color color_mask;
            color_mask.Argb = *mask;
            ColorF color_mask_f;
            // Each channel becomes 0..1 so it can scale keyframe colors.
            color_mask_f.R = color_mask.R / 255.0f;
            color_mask_f.G = color_mask.G / 255.0f;
            color_mask_f.B = color_mask.B / 255.0f;
            color_mask_f.A = color_mask.A / 255.0f;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            // ColorMaskR is kept so NextKeyFrame can scale every later target by the same mask.
            // The mask applies only to the keyframe color, before blending with the inherited
            // context color: color 1.0, mask 0.5, ColorInheritance 0.25 and context 0.8 give 0.5 *
            // 0.75 + 0.8 * 0.25 = 0.575, and then the variance term is added.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorMaskR = color_mask_f.R;
            particle->ColorR *= color_mask_f.R;
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * random_value;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorMaskG = color_mask_f.G;
            particle->ColorG *= color_mask_f.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * random_value;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorMaskB = color_mask_f.B;
            particle->ColorB *= color_mask_f.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * random_value;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorMaskA = color_mask_f.A;
            particle->ColorA *= color_mask_f.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * random_value;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            // Size uses the same inheritance blend as color but has no mask; RenderSize starts
            // equal to Size, and StepParticle keeps the two in step.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * random_value;
            particle->RenderSizeX = particle->SizeX;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            particle->SizeY = layer.KeyFrames[0].Size.Y;
            particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
            particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * random_value;
            particle->RenderSizeY = particle->SizeY;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * random_value;

            random_value = 1.0f - random.NextFloat() * 2.0f;
            // Both emission paths call NextKeyFrame right after this, and it sets FrameSpeed again
            // whenever it returns true.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_value;
        }

        /// <summary>
        /// frameTime is in milliseconds. Order matters: live particles are stepped and removed
        /// first, so birth-layer contexts match the surviving particles before new particles and
        /// contexts are appended to both arrays at index ParticlesCount.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random,
            in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // Time to second
            float timeInSeconds = frameTime * 0.001f;
            // Turns a leftover time into the fraction of the frame that is passed to InitParticle
            // as delta.
            float timeInSecondsInverse = 1.0f / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;

            // Pinning the byte buffer lets particles be addressed as a typed array; the pointers
            // are valid only inside this block.
            fixed (byte* data = layer.ParticlesData)
            {
                Particle15974472* particles = (Particle15974472*)data;
                Layer birth_layer = layer.BirthLayer;

                // One physics context per call, on the stack; it holds gravity and wind already
                // scaled for this frame and is shared by every StepParticle below.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];

                context->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                // ParticlesCount shrinks while this loop runs, so the bound is read again on each
                // pass.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // True while the particle's age is still before the start of the keyframe it
                    // is moving toward; it then gets a normal step.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, context, &particles[i], timeInSeconds);
                    }
                    else
                    {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                        {
                            // Birth-layer context i is paired with particle i, as the copy below
                            // reads it, so it is dropped with the particle; the pairing must still
                            // hold after the swap that follows.
                            birth_layer.RemoveEmitter(i);

                            // Remove this particle
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            particles[i].ElapsedTime -= timeInSeconds;
                        }

                        // Re-run index i: either the swapped-in last particle still needs this
                        // frame's update, or the particle just entered its next keyframe and must
                        // be checked again. ElapsedTime was already advanced, so the frame time is
                        // taken back above before the retry adds it again.
                        i--;
                        continue;
                    }

                    // Hands this particle's new state to its birth-layer context: the old Position
                    // becomes PrevPosition, so the birth layer can spread its spawn points along
                    // this frame's path through InitParticle's delta.
                    ref EmitterContext emitterContext = ref birth_layer.EmitterContexts[i];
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

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                // This layer's own contexts are read and updated below, while birth_layer receives
                // one new context per particle that is counted.
                var emitterContexts = layer.EmitterContexts;

                // Create particles from exist emitters
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // The limit is kept at or below Capacity, so new particles are written only at
                // indices below Capacity.
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                // Burst emission: each context releases its EmitParticleCount at once, born at its
                // current position (delta 0) and with no extra aging. When the limit stops the
                // loop, the rest stays in EmitParticleCount and comes out in later frames.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitterContexts[i];

                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                    {
                        InitParticle(random, layer, ref emitter, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
                        // Sets the deltas toward the first target keyframe; the particle is not
                        // aged or stepped this frame.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                        // Each particle that is counted gets exactly one new birth-layer context,
                        // so the two arrays stay paired by index.
                        ref EmitterContext ec = ref birth_layer.AddEmitter();
                        ec.Position = particles[layer.ParticlesCount].RenderPosition;
                        // With PrevPosition equal to Position, the birth layer's first particles
                        // are not spread along a path.
                        ec.PrevPosition = ec.Position;
                        ec.Direction = particles[layer.ParticlesCount].Direction;
                        ec.Color.R = particles[layer.ParticlesCount].ColorR;
                        ec.Color.G = particles[layer.ParticlesCount].ColorG;
                        ec.Color.B = particles[layer.ParticlesCount].ColorB;
                        ec.Color.A = particles[layer.ParticlesCount].ColorA;
                        ec.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                        ec.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                        // The new context's own burst, released when the birth layer runs its
                        // burst loop.
                        ec.EmitParticleCount = birth_layer.EmitterEnvironment.InitialParticleCount;
                        ec.EmitCount = 0;
                        ec.LifeTime = particles[layer.ParticlesCount].LifeTime;
                        // EmitProbability decides once whether the context ever emits by time. A
                        // roll at or under it starts the age at 0; otherwise Single.MinValue keeps
                        // the age negative, because adding frame times to so large a magnitude
                        // leaves it unchanged.
                        ec.ElapsedTime = random.NextFloat() <= birth_layer.EmitterEnvironment.EmitProbability ? 0 : Single.MinValue;

                        layer.ParticlesCount++;

                        emitter.EmitParticleCount--;
                    }
                }

                // Create particles
                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;

                // EmissionRate acts as seconds between particles: each context's EmitCount gathers
                // time, and each full EmissionRate releases one particle.
                var emission_rate = environment.EmissionRate;

                if (emission_rate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitterContexts[i];
                        var elapsed_time = emitter.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsed_time < 0) continue;
                        // Duration -1 lets the context emit for its whole life; otherwise it stops
                        // once its age passes Duration.
                        if ((environment.Duration == -1 || elapsed_time <= environment.Duration))
                        {
                            float emit_count;

                            // A window other than the default 0..1 limits emission to part of the
                            // context's lifetime: with LifeTime 2, start 0.25 and end 0.5,
                            // particles come only while the age is between 0.5 and 1.0. Outside
                            // the window EmitCount is not advanced, so no time is saved up.
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                            {
                                float start_time = environment.StartEmitTimePercent * emitter.LifeTime;

                                float end_time = environment.EndEmitTimePercent * emitter.LifeTime;

                                if ((emitter.ElapsedTime < start_time) || (emitter.ElapsedTime > end_time))
                                {
                                    continue;
                                }
                            }

                            // emit_count holds the time not yet spent on particles, this frame's
                            // included.
                            emit_count = emitter.EmitCount + timeInSeconds;

                            // With EmissionRate 0.02, a 0.05 s frame and EmitCount 0.01,
                            // emit_count is 0.06, so about three particles are made with leftovers
                            // 0.04, 0.02 and 0. Each leftover is how long ago that particle was
                            // born, and leftover divided by frame time (0.8, 0.4, 0) sets its
                            // birth point between the context's current and previous position.
                            while (emit_count >= emission_rate && layer.ParticlesCount < particleLimit)
                            {
                                emit_count -= emission_rate;
                                InitParticle(random, layer, ref emitter, in origin, in transform, &particles[layer.ParticlesCount],
                                  emit_count * timeInSecondsInverse);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);

                                // Give the new particle its partial-frame age at once so particles
                                // born at different moments in one frame do not bunch together. If
                                // that time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emit_count);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    ref EmitterContext ec = ref birth_layer.AddEmitter();

                                    // PrevPosition keeps the birth point and Position the point
                                    // after the partial-frame step, so the new context starts with
                                    // the motion the particle has already made.
                                    ec.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

                                    // Physics for the same partial age; StepParticle leaves
                                    // ElapsedTime alone, since ProcessLifeTime has already
                                    // advanced it.
                                    StepParticle(in layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], emit_count);

                                    ec.Position = particles[layer.ParticlesCount].RenderPosition;
                                    ec.Direction = particles[layer.ParticlesCount].Direction;
                                    ec.Color.R = particles[layer.ParticlesCount].ColorR;
                                    ec.Color.G = particles[layer.ParticlesCount].ColorG;
                                    ec.Color.B = particles[layer.ParticlesCount].ColorB;
                                    ec.Color.A = particles[layer.ParticlesCount].ColorA;
                                    ec.Size.X = particles[layer.ParticlesCount].RenderSizeX;
                                    ec.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
                                    ec.EmitParticleCount = birth_layer.EmitterEnvironment.InitialParticleCount;
                                    // One more addition of timeInSeconds makes this equal to
                                    // emit_count, the time the particle has existed.
                                    ec.EmitCount = emit_count - timeInSeconds;
                                    ec.LifeTime = particles[layer.ParticlesCount].LifeTime;
                                    ec.ElapsedTime = random.NextFloat() <= birth_layer.EmitterEnvironment.EmitProbability ? 0 : Single.MinValue;

                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached only when particleLimit stopped the loop; the backlog is cut
                            // to less than one interval instead of being carried over, so 0.07
                            // with rate 0.02 becomes about 0.01.
                            if (emit_count >= emission_rate)
                            {
                                emit_count %= emission_rate;
                            }

                            emitter.EmitCount = emit_count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the time to the particle's age and returns true while the age is below the start of
        /// the keyframe it is heading to; NextKeyFrame has already moved KeyFrameIndex to that
        /// target. With LifeTime 2 and a target StartTimePercent of 0.5, it returns false once the
        /// age reaches 1.0. The age is advanced even when false is returned.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Gravity and wind are scaled once per Update; StepParticle uses MagneticPoint,
        /// BlendPosition and the Bezier points unscaled.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds. Color, size and frame move by their per-second
        /// deltas. Motion is an Euler step: velocity (Direction) is updated first, and the new
        /// velocity then moves Position. The age is not changed here; ProcessLifeTime does that
        /// before each call.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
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

            Vector2D acceleration = Vector2D.Zero;

            // Radial and tangential acceleration act along the offset from EmitPosition and its
            // perpendicular (y, -x); a zero offset has no direction, so both are skipped.
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
            {
                Vector2D normal, temp;
                Vector2D.Normalize(in particle->Position, out normal);
                temp = new Vector2D(normal.Y, -normal.X);

                normal.X *= particle->RadialAccel;
                normal.Y *= particle->RadialAccel;

                temp.X *= particle->TangentialAccel;
                temp.Y *= particle->TangentialAccel;

                acceleration.X = normal.X + temp.X;
                acceleration.Y = normal.Y + temp.Y;
            }

            acceleration.X += context->Gravity.X;
            acceleration.Y += context->Gravity.Y;

            Vector2D temp_vector;
            // The magnetic pull grows with the distance from the particle's absolute position to
            // MagneticPoint, like a spring.
            temp_vector.X = (physicsEnvironment.MagneticPoint.X - (particle->EmitPosition.X + particle->Position.X)) * physicsEnvironment.MagneticForce;
            temp_vector.Y = (physicsEnvironment.MagneticPoint.Y - (particle->EmitPosition.Y + particle->Position.Y)) * physicsEnvironment.MagneticForce;

            Vector2D.Add(in acceleration, in temp_vector, out acceleration);

            // Drag is proportional to the current velocity.
            temp_vector.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            temp_vector.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

            Vector2D.Add(in acceleration, in temp_vector, out acceleration);

            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly without entering Direction, so it gives a steady
            // drift that drag does not slow.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            // RenderPosition is rebuilt from EmitPosition and Position on each step, so the blend
            // and the Bezier offset below change only the drawn position and the contexts that
            // copy it, never the simulated Position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Grows with the fraction of lifetime elapsed: age 1, LifeTime 2 and
            // BlendAlphaMultiplier 0.5 give 0.25.
            float blend_rate = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;

            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blend_rate, out particle->RenderPosition);

            float cubic_rate = particle->ElapsedTime / particle->LifeTime;

            Vector2D new_position;
            // A cubic Bezier curve sampled at the lifetime fraction gives an extra offset that is
            // added on top.
            Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, cubic_rate, out new_position);

            Vector2D.Add(in particle->RenderPosition, in new_position, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves the particle into its next keyframe segment and sets per-second deltas so that
        /// each flagged value reaches a newly varied target when the age hits that keyframe's start
        /// time. Returns false only when there is no next keyframe, and then leaves the particle
        /// unchanged.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
        {
            // On the last keyframe there is no next target. With Loopback the particle restarts
            // from keyframe 0 and its age resets; without it the caller removes the particle. A
            // particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
                {
                    return false;
                }

                // Values are not reset: the particle moves from its current color and size toward
                // keyframe 1.
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0.0f;
            }

            ref KeyFrame2 keyframe_0 = ref keyframes[particle->KeyFrameIndex];
            particle->KeyFrameIndex++;
            ref KeyFrame2 keyframe_1 = ref keyframes[particle->KeyFrameIndex];

            // Inverse of the time left in the segment: with LifeTime 2, age 0.4 and a next
            // StartTimePercent of 0.5 it is 1 / 0.6, so a color 0.3 short of its target gets a
            // delta of 0.5 per second.
            var time_factor = 1.0f / (keyframe_1.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // The flags of the keyframe being left choose which values animate in this segment;
            // unflagged ones get a zero delta and hold still.
            var update_flags = keyframe_0.UpdateFlags;

            float random_value;

            // A random value is drawn only when the flag is set, so the flags change how many
            // draws are taken from the sequence.
            if (((update_flags & ParticlesFlags.ColorR) != 0))
            {
                random_value = 1.0f - random.NextFloat() * 2.0f;
                // Targets are scaled by the particle's color mask, as its starting color was, and
                // the variance is rolled again for each keyframe.
                var color = keyframe_1.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (color + keyframe_1.ColorVariance.R * random_value - particle->ColorR) * time_factor;
            }
            else
            {
                particle->DeltaColorR = 0;
            }

            if (((update_flags & ParticlesFlags.ColorG) != 0))
            {
                random_value = 1.0f - random.NextFloat() * 2.0f;
                var color = keyframe_1.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (color + keyframe_1.ColorVariance.G * random_value - particle->ColorG) * time_factor;
            }
            else
            {
                particle->DeltaColorG = 0;
            }

            if (((update_flags & ParticlesFlags.ColorB) != 0))
            {
                random_value = 1.0f - random.NextFloat() * 2.0f;
                var color = keyframe_1.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (color + keyframe_1.ColorVariance.B * random_value - particle->ColorB) * time_factor;
            }
            else
            {
                particle->DeltaColorB = 0;
            }

            if (((update_flags & ParticlesFlags.ColorA) != 0))
            {
                random_value = 1.0f - random.NextFloat() * 2.0f;
                var color = keyframe_1.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (color + keyframe_1.ColorVariance.A * random_value - particle->ColorA) * time_factor;
            }
            else
            {
                particle->DeltaColorA = 0;
            }

            if (((update_flags & ParticlesFlags.SizeX) != 0))
            {
                random_value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframe_1.Size.X + keyframe_1.SizeVariance.X * random_value - particle->SizeX) * time_factor;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }

            if (((update_flags & ParticlesFlags.SizeY) != 0))
            {
                random_value = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeY = (keyframe_1.Size.Y + keyframe_1.SizeVariance.Y * random_value - particle->SizeY) * time_factor;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }

            // Drawn before the branch because both branches use it: FrameSpeed either becomes the
            // rate that reaches the target frame or is varied around the emitter's FrameSpeed.
            random_value = 1.0f - random.NextFloat() * 2.0f;
            if (((update_flags & ParticlesFlags.Frame) != 0))
            {
                particle->FrameSpeed = (keyframe_1.Frame + keyframe_1.FrameVariance * random_value - particle->Frame) * time_factor;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * random_value;
            }

            return true;
        }
    }
}
