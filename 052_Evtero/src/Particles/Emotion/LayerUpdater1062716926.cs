/*
 * Advances one particle layer by one frame: live particles are aged and stepped, particles whose
 * keyframes run out are removed and turned into new emitter contexts on the death layer, and
 * emitter contexts spawn new particles. Particles are packed Particle5750856 structs in the
 * layer's byte buffer, and ParticlesCount marks how many at the front are live. InitParticle sets
 * starting values from the emitter and the first keyframe. NextKeyFrame sets per-second deltas
 * toward the next keyframe, ProcessLifeTime ages a particle against that keyframe's start time,
 * and StepParticle integrates the values and motion. Each new particle gets InitParticle and then
 * NextKeyFrame, so its deltas are set before it is stepped.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1062716926 : LayerUpdater
    {
        /// <summary>
        /// Update reads ParticlesData as an array of this struct, so this value is the byte stride
        /// of one particle in that buffer.
        /// </summary>
        public override unsafe int ParticleSize { get => sizeof(Particle5750856); }

        /// <summary>
        /// delta is the share of the frame left after this particle's emission moment. It places
        /// EmitPosition that far back from the emitter's current position toward its previous one.
        /// Update passes 0 for burst and death spawns.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            Vector2D v0, position;
            ref Emitter emitter = ref layer.Emitter;

            // LifeTime
            float alpha = (1f - (random.NextFloat() * 2f));
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * alpha;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0f;


            // Position
            Vector2D inheritancePosition;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25, the particle starts at (7.5,0), so particles
            // emitted in one frame spread along the emitter's path.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out inheritancePosition);
            Vector2D.Multiply(in inheritancePosition, delta, out inheritancePosition);
            Vector2D.Add(in emitterContext.Position, in inheritancePosition, out particle->EmitPosition);

            // The local offset is built in three steps: the emitter function's shape point, then a
            // uniform jitter of up to ±PositionVariance on each axis, then the emitter's own
            // position relative to origin.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
            v0.X = random.NextFloat();
            position.X += (v0.X * 2f - 1f) * emitter.PositionVariance.X;
            position.X += emitter.EmitterPosition.X - origin.X;
            v0.Y = random.NextFloat();
            position.Y += (v0.Y * 2f - 1f) * emitter.PositionVariance.Y;
            position.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, with no translation, because Position
            // is an offset from EmitPosition. The physics in StepParticle works on this offset.
            particle->Position.X = transform.A * position.X + transform.B * position.Y;
            particle->Position.Y = transform.C * position.X + transform.D * position.Y;

            // RenderPosition is built the same way StepParticle rebuilds it, so a particle that
            // has not been stepped still has a valid draw position.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Direction
            alpha = (1f - (random.NextFloat() * 2f));
            // Angle is in degrees. The unit vector is transformed and then scaled by speed. For
            // example, Angle 90 with no variance gives (0,1) before the transform.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * alpha), out float cV, out float sV);
            particle->Direction.X = transform.A * cV + transform.B * sV;
            particle->Direction.Y = transform.C * cV + transform.D * sV;

            alpha = (1f - (random.NextFloat() * 2f));
            float speed = emitter.Speed + emitter.SpeedVariance * alpha;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;


            // Acceleration
            alpha = (1f - (random.NextFloat() * 2f));
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * alpha;

            alpha = (1f - (random.NextFloat() * 2f));
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * alpha;

            // Inherited velocity is added after the speed scaling, so SpeedInheritance scales the
            // context's Direction by itself and the random speed does not affect it.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

            // Color
            alpha = (1f - (random.NextFloat() * 2f));
            // Each channel blends keyframe 0 with the context color by ColorInheritance and then
            // adds variance. With Color.R 1, context R 0 and ColorInheritance 0.25, the base is
            // 0.75 before the ± ColorVariance.R term. KeyFrames needs at least one entry.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * alpha;

            alpha = (1f - (random.NextFloat() * 2f));
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * alpha;

            alpha = (1f - (random.NextFloat() * 2f));
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * alpha;

            alpha = (1f - (random.NextFloat() * 2f));
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * alpha;

            // Size
            alpha = (1f - (random.NextFloat() * 2f));
            // Only the X size is tracked. RenderSizeX starts equal to it, and StepParticle later
            // adds turbulence to RenderSizeX only.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * alpha;
            particle->RenderSizeX = particle->SizeX;

            // Rotate
            alpha = (1f - (random.NextFloat() * 2f));
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * alpha;

            // Frame
            alpha = (1f - (random.NextFloat() * 2f));
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * alpha;

            // FrameSpeed
            alpha = (1f - (random.NextFloat() * 2f));
            // In every call shown, Update calls NextKeyFrame right after this method, and
            // NextKeyFrame overwrites FrameSpeed. This value is therefore replaced before the
            // particle is first stepped.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * alpha;
        }

        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // frameTime is scaled by 0.001 to seconds. tmp turns leftover seconds into a fraction
            // of the frame: with a 16 ms frame and 0.004 s left over, InitParticle gets delta
            // 0.25.
            float timeInSeconds = frameTime * 0.001f;
            float tmp = 1 / timeInSeconds;
            layer.ElapsedTime += timeInSeconds;

            // The buffer is pinned only for this block. Every particle pointer used below is valid
            // only inside it.
            fixed (byte* layerDataPointer = layer.ParticlesData)
            {
                Particle5750856* particleData = (Particle5750856*)layerDataPointer;
                Layer deathLayer = layer.DeathLayer;
                PhysicsEnvironmentContext physicsContext;

                // Turbulence scrolls with layer time, which is shared by all particles this frame.
                // Gravity and wind are scaled once here rather than once per particle.
                physicsContext.ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, &physicsContext);

                // When ProcessLifeTime reports that a particle reached its target keyframe, the
                // index is decremented so the same slot is handled again. That slot then holds
                // either the same particle aimed at its next keyframe, or the last particle
                // swapped in after a removal.
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particleData[i], layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, &physicsContext, &particleData[i], timeInSeconds);
                    }
                    else
                    {
                        // A particle with no further keyframe dies and seeds one emitter context
                        // on the death layer.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particleData[i]))
                        {
                            // PrevPosition equals Position, so death-layer particles get no path
                            // interpolation. The copied direction, color, size and lifetime are
                            // the values its inheritance factors blend in.
                            ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                            emitterContext.Position = particleData[i].RenderPosition;
                            emitterContext.PrevPosition = emitterContext.Position;
                            emitterContext.Direction = particleData[i].Direction;
                            emitterContext.Color.R = particleData[i].ColorR;
                            emitterContext.Color.G = particleData[i].ColorG;
                            emitterContext.Color.B = particleData[i].ColorB;
                            emitterContext.Color.A = particleData[i].ColorA;
                            emitterContext.Size.X = particleData[i].RenderSizeX;
                            // The InitialParticleCount burst is set whatever the probability roll
                            // gives. Only timed emission depends on the roll below.
                            emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitterContext.EmitCount = 0f;
                            emitterContext.LifeTime = particleData[i].LifeTime;
                            // When the roll fails, ElapsedTime starts at float.MinValue. Adding
                            // frame times keeps it negative, so the emission-rate loop skips this
                            // context.
                            emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            // Swap-remove: the last live particle moves into slot i, so particle
                            // order is not kept.
                            layer.ParticlesCount--;
                            particleData[i] = particleData[layer.ParticlesCount];
                        }
                        else
                        {
                            // This time is subtracted because the repeat pass's ProcessLifeTime
                            // adds the same frame time back. The particle is then aged once, but
                            // checked against its new keyframe.
                            particleData[i].ElapsedTime -= timeInSeconds;
                        }
                        i--;
                    }
                }

                // Prepare runs once per frame, before any Emit call in either spawn loop.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is clamped to Capacity, so writes at particleData[ParticlesCount] stay
                // within the buffer.
                uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particlesLimit > layer.Capacity)
                {
                    particlesLimit = layer.Capacity;
                }

                // Burst spawns drain each context's EmitParticleCount until it reaches zero or the
                // limit is hit. Whatever is not spawned stays pending for later frames. These
                // particles are not stepped this frame.
                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
                    {
                        InitParticle(random, layer, ref emitterContext, origin, transform, &particleData[layer.ParticlesCount], 0f);
                        NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particleData[layer.ParticlesCount]);
                        layer.ParticlesCount++;

                        emitterContext.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                float emissionRate = environment.EmissionRate;
                // EmissionRate acts as seconds per particle: EmitCount collects time, and each
                // spawn uses up emissionRate of it. A rate of 0 or less turns timed emission off.
                if (emissionRate > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitterContext = ref emitterContexts[i];

                        ref float emitterContextElapsedTime = ref emitterContext.ElapsedTime;
                        // The compound assignment updates the stored context time and the local
                        // copy together.
                        float emitterElapsedTime = emitterContextElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitterElapsedTime < 0) continue;
                        // A Duration of -1 means the emitter never stops on its own.
                        if (environment.Duration == -1 || emitterElapsedTime <= environment.Duration)
                        {
                            // The emission window is a fraction of the context's LifeTime. With
                            // StartEmitTimePercent 0.2, EndEmitTimePercent 0.8 and LifeTime 2, the
                            // context emits only between 0.4 and 1.6 seconds. The default 0..1
                            // window skips the check.
                            if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
                            {
                                float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
                                float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                                {
                                    continue;
                                }
                            }

                            // For example, with a rate of 0.01, a 0.016 s frame and a stored
                            // EmitCount of 0, one particle spawns and 0.006 s is left over.
                            float emitCount = emitterContext.EmitCount + timeInSeconds;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particlesLimit)
                            {
                                emitCount -= emissionRate;

                                // After the subtraction, emitCount is the time since this
                                // particle's emission moment. It sets both the position
                                // interpolation and, below, how far the particle is aged and
                                // stepped.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &particleData[layer.ParticlesCount], emitCount * tmp);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particleData[layer.ParticlesCount]);

                                // The new particle is aged by the leftover time. If that time
                                // passes a keyframe, the particle moves on to its next keyframe as
                                // a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particleData[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particleData[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particleData[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // When not kept, ParticlesCount is not incremented, so the
                                    // next spawn overwrites the slot.
                                    StepParticle(layer.PhysicsEnvironment, &physicsContext, &particleData[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }

                            // This is reached only when the limit stopped the loop. The backlog is
                            // cut to less than one interval, so it does not grow while the layer
                            // is full: 0.035 with a rate of 0.01 becomes 0.005.
                            if (emitCount >= emissionRate)
                            {
                                emitCount %= emissionRate;
                            }

                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true while the particle is still before its target keyframe's start. With
        /// LifeTime 2 and StartTimePercent 0.5, that means while ElapsedTime is below 1.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// The scale is applied per component to gravity and wind, and stored in the per-frame
        /// context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// The deltas set by NextKeyFrame are applied linearly over time. Velocity is updated
        /// before position uses it, so a force acts on position in the same step.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            Vector2D force = Vector2D.Zero;
            Vector2D acce;
            // Radial and tangential forces need a direction from the emit point, so they are
            // skipped when the offset is zero and Normalize never sees a zero vector. dirPer is
            // dir turned a quarter turn: (1,0) becomes (0,-1).
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(particle->Position, out Vector2D dir);
                Vector2D dirPer = new Vector2D(dir.Y, -dir.X);
                dir.X *= particle->RadialAccel;
                dir.Y *= particle->RadialAccel;
                dirPer.X *= particle->TangentialAccel;
                dirPer.Y *= particle->TangentialAccel;

                force.X = dir.X + dirPer.X;
                force.Y = dir.Y + dirPer.Y;
            }

            force.X += context->Gravity.X;
            force.Y += context->Gravity.Y;

            // The magnetic pull points from the particle's unblended position, EmitPosition +
            // Position, toward MagneticPoint. It grows with distance.
            Vector2D.Subtract(physicsEnvironment.MagneticPoint, particle->EmitPosition, out acce);
            Vector2D.Subtract(acce, particle->Position, out acce);
            Vector2D.Multiply(acce, physicsEnvironment.MagneticForce, out acce);
            Vector2D.Add(force, acce, out force);

            // Air resistance opposes the current velocity in proportion to it.
            acce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            acce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(force, acce, out force);

            particle->Direction.X += force.X * timeInSeconds;
            particle->Direction.Y += force.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves position directly instead of velocity, so air resistance never damps it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // The blend starts from the RenderPosition rebuilt just above, so it does not build up
            // across frames. Its weight is the life fraction times BlendAlphaMultiplier.
            float alpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, alpha, out particle->RenderPosition);

            // The turbulence lookup uses the render position scrolled by TurbulenceEvolution over
            // layer time. It is truncated to int and then made non-negative.
            int imgCoordX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
            int imgCoordY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

            imgCoordX = imgCoordX < 0 ? -imgCoordX : imgCoordX;
            imgCoordY = imgCoordY < 0 ? -imgCoordY : imgCoordY;

            // Odd tiles mirror the coordinate so adjacent tiles meet at matching pixels. With
            // width 64 and x 70, the tile is 1, the remainder is 6, and the result is 6 + (63 -
            // 12) = 57, which is 63 - 6.
            int tileCoordX = imgCoordX / physicsEnvironment.TurbulenceMapImageSize.Width;
            int tileCoordY = imgCoordY / physicsEnvironment.TurbulenceMapImageSize.Height;
            imgCoordX %= physicsEnvironment.TurbulenceMapImageSize.Width;
            imgCoordY %= physicsEnvironment.TurbulenceMapImageSize.Height;
            imgCoordX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (imgCoordX << 1)) * (tileCoordX & 1);
            imgCoordY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (imgCoordY << 1)) * (tileCoordY & 1);

            // Turbulence ramps from none to full over TurbulenceFadeInTime seconds of the
            // particle's age.
            float turbulenceAlpha = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
            if (turbulenceAlpha > 1f)
            {
                turbulenceAlpha = 1f;
            }

            byte* turbulenceMapImage = (byte*)physicsEnvironment.TurbulenceMapImage;

            Vector2D velocity;
            // The map is read as one byte per pixel in rows of Width. X samples row y, and Y
            // samples the vertically flipped row from the same map.
            velocity.X = *(turbulenceMapImage + imgCoordX + imgCoordY * physicsEnvironment.TurbulenceMapImageSize.Width);
            velocity.Y = *(turbulenceMapImage + imgCoordX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - imgCoordY) * physicsEnvironment.TurbulenceMapImageSize.Width);
            // The byte is scaled by a constant and shifted down by 1, so a byte of 0 gives -1.
            Vector2D.Multiply(velocity, 0.007843138f, out velocity);
            Vector2D.Subtract(velocity, 1f, out velocity);

            Vector2D position;
            Vector2D.Multiply(velocity, physicsEnvironment.TurbulenceAffectPosition * turbulenceAlpha, out position);
            Vector2D.Add(particle->RenderPosition, position, out particle->RenderPosition);

            // Size turbulence uses only the X sample. The render size is floored at 0.
            float sizeDelta = physicsEnvironment.TurbulenceAffectSize * turbulenceAlpha;
            particle->RenderSizeX += velocity.X * sizeDelta;

            if (particle->RenderSizeX < 0)
            {
                particle->RenderSizeX = 0;
            }
        }

        /// <summary>
        /// On the last keyframe, the particle loops back to keyframe 0 with its age reset only if
        /// Loopback is set, there are at least two keyframes and LifeTime is positive. Otherwise it
        /// returns false and Update ends the particle. Each delta is (target + variance - current)
        /// divided by the seconds left until the next keyframe.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;
            }

            // The flags come from the keyframe being left, so a keyframe's UpdateFlags govern the
            // segment that follows it.
            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = prevKeyFrame.UpdateFlags;

            particle->KeyFrameIndex++;
            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            // For example, ColorR 0.2 toward a target of 1.0, with LifeTime 2, StartTimePercent
            // 0.5 and ElapsedTime 0.2, gives 0.8 / 0.8 = 1 per second.
            float timeDifferenceInverse = 1f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                float alpha = (1f - (random.NextFloat() * 2f));
                float keyFrameColor = keyframe.Color.R;
                particle->DeltaColorR = (keyFrameColor + keyframe.ColorVariance.R * alpha - particle->ColorR) * timeDifferenceInverse;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                float alpha = (1f - (random.NextFloat() * 2f));
                float keyFrameColor = keyframe.Color.G;
                particle->DeltaColorG = (keyFrameColor + keyframe.ColorVariance.G * alpha - particle->ColorG) * timeDifferenceInverse;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != 0)
            {
                float alpha = (1f - (random.NextFloat() * 2f));
                float keyFrameColor = keyframe.Color.B;
                particle->DeltaColorB = (keyFrameColor + keyframe.ColorVariance.B * alpha - particle->ColorB) * timeDifferenceInverse;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                float alpha = (1f - (random.NextFloat() * 2f));
                float keyFrameColor = keyframe.Color.A;
                particle->DeltaColorA = (keyFrameColor + keyframe.ColorVariance.A * alpha - particle->ColorA) * timeDifferenceInverse;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                float alpha = (1f - (random.NextFloat() * 2f));
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * alpha - particle->SizeX) * timeDifferenceInverse;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                float alpha = (1f - (random.NextFloat() * 2f));
                particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * alpha - particle->Rotate) * timeDifferenceInverse;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // This draw happens whether or not the Frame flag is set. With the flag, FrameSpeed is
            // set to reach the keyframe's frame. Without it, FrameSpeed is drawn again from the
            // emitter.
            float alpha2 = (1f - (random.NextFloat() * 2f));
            if ((flags & ParticlesFlags.Frame) != 0)
            {
                particle->FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * alpha2 - particle->Frame) * timeDifferenceInverse;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * alpha2;
            }

            return true;
        }
    }
}
