/*
 * Advances one layer of particles each frame and emits new ones, for a particle layout carrying
 * red, green, blue, X size and rotation. Update first ages every live particle. While a particle
 * is short of its current keyframe's start time, StepParticle moves it in a straight line and
 * applies per-second deltas. Once it reaches that time, NextKeyFrame either sets new deltas toward
 * the following keyframe or ends it. Each emitter context then accumulates frame time and spawns
 * one particle per EmissionRate seconds through InitParticle, then NextKeyFrame, then a partial
 * step for its leftover time. Particles are Particle1425416 records cast from the layer's byte
 * buffer, and the first ParticlesCount slots are the live ones.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion {
    public class LayerUpdater1425464 : LayerUpdater {
        public override unsafe int ParticleSize {
            get {
                return sizeof(Particle1425416 );
            }
        }

        /// <summary>
        /// Fills a fresh particle record. Here delta is not frame time but the fraction of the
        /// frame still left after this particle's emission moment, and it is used to place the
        /// particle between the emitter's previous and current positions. KeyFrames must hold at
        /// least one entry, because keyframe 0 supplies the starting color, size and rotation.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1425416* particle, float delta) {
            Vector2D p;
            float temp;
            ref Emitter emitter = ref layer.Emitter;
            // temp = 1 - 2 * NextFloat spreads a variance on both sides; with NextFloat in 0..1 it
            // lies in -1..1, so LifeTime 2 with LifeTimeVariance 0.5 gives 1.5 to 2.5. The
            // NextFloat calls in this method come in a fixed order, so adding or moving a draw
            // changes the value every later property receives.
            temp = 1f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D deltaPosition = new Vector2D();
            // EmitPosition = Position + (PrevPosition - Position) * delta. A fraction of 0 lands
            // on the current position and 1 on the previous one, so particles spawned earlier in a
            // frame trail back along the emitter's path instead of bunching at one point.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out deltaPosition);
            Vector2D.Multiply(in deltaPosition, delta, out deltaPosition);
            Vector2D.Add(in emitterContext.Position, in deltaPosition, out particle->EmitPosition);
            // The emitter function gives a local offset. It is jittered by up to PositionVariance
            // on each axis and shifted by EmitterPosition minus origin before the 2x2 transform
            // rotates or scales it. The transform has no translation part, so EmitPosition carries
            // the placement and Position stays relative to it.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out p);
            ref Vector2D positionVariance = ref emitter.PositionVariance;
            ref Vector2D emitterPosition = ref emitter.EmitterPosition;
            p.X += (random.NextFloat() * 2 - 1) * positionVariance.X;
            p.X += emitterPosition.X - origin.X;
            p.Y += (random.NextFloat() * 2 - 1) * positionVariance.Y;
            p.Y += emitterPosition.Y - origin.Y;
            particle->Position.X = transform.A * p.X + transform.B * p.Y;
            particle->Position.Y = transform.C * p.X + transform.D * p.Y;
            // RenderPosition is EmitPosition plus Position; StepParticle recomputes it the same
            // way.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            temp = 1f - random.NextFloat() * 2.0f;
            // The angle is in degrees and is jittered before conversion. The unit direction goes
            // through the same transform as the position and only afterwards is scaled by the
            // jittered speed, so a scaling transform also scales the velocity.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out float a, out float b);
            particle->Direction.X = transform.A * a + transform.B * b;
            particle->Direction.Y = transform.C * a + transform.D * b;
            temp = 1f - random.NextFloat() * 2.0f;
            float s = emitter.Speed + emitter.SpeedVariance * temp;
            particle->Direction.X *= s;
            particle->Direction.Y *= s;
            temp = 1f - random.NextFloat() * 2.0f;
            // Only start values are set here; the per-second deltas toward keyframe 1 come from
            // NextKeyFrame, which Update calls right after this.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;
            temp = 1f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;
            temp = 1f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * temp;
            temp = 1f - random.NextFloat() * 2.0f;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
            temp = 1f - random.NextFloat() * 2.0f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp;
		}

        /// <summary>
        /// frameTime is scaled by 1e-3 into delta, so 16 becomes 0.016. Existing particles are aged
        /// before emission, so particles created in this call are aged only by their own leftover
        /// time and not by the full frame.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
            float delta = frameTime * 1e-3f;
            float invDelta = 1f / delta;
            layer.ElapsedTime += delta;
            fixed (byte* pParticlesData = layer.ParticlesData) {
                Particle1425416* pParticle = (Particle1425416 *)pParticlesData;
                // The physics context lives on the stack for this call only and carries the
                // layer's accumulated time.
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);
                // The loop condition rereads ParticlesCount on each pass because removals shrink
                // it during iteration.
                for (int i = 0; i < layer.ParticlesCount; i++) {
                    // ProcessLifeTime adds delta and reports whether the particle is still before
                    // its current keyframe's start time; only then is the particle moved by the
                    // full delta.
                    if (ProcessLifeTime(&pParticle[i], layer.KeyFrames, delta)) {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticle[i], delta);
                    } else {
                        // A particle that cannot advance is removed by copying the last live
                        // record into slot i, so order is not kept. The i-- makes the loop process
                        // the moved record; when i was the last slot, the record copies onto
                        // itself and the loop ends.
                        if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticle[i])) {
                            layer.ParticlesCount--;
                            pParticle[i] = pParticle[layer.ParticlesCount];
                        }
                        else
                        {
                            // After a keyframe change the just-added delta is taken back, and i--
                            // revisits the same particle so ProcessLifeTime adds delta again
                            // against the new keyframe. A particle can pass several keyframes in
                            // one frame this way. For a looped particle NextKeyFrame has reset
                            // ElapsedTime to 0, so the retry leaves it at exactly 0.
                            pParticle[i].ElapsedTime -= delta;
                        }
                        i--;
                    }
                }
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is capped at Capacity, so ParticlesCount never grows past Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) {
                    particleLimit = layer.Capacity;
                }
                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // A zero or negative EmissionRate turns off emission for the whole layer, while
                // existing particles are still aged above.
                if (emissionRate > 0f) {
                    for (int i = 0; i < layer.EmittersCount; i++) {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float t = emitterContext.ElapsedTime += delta;
                        // A context that failed its probability roll never emits over time.
                        if (t < 0) continue;
                        // Duration -1 means no end; otherwise a context stops emitting once its
                        // elapsed time passes Duration.
                        if (emitterEnvironment.Duration == -1f || t <= emitterEnvironment.Duration) {
                            // The percent window is checked only when it differs from the full
                            // 0..1 range, and it limits emission to a slice of the context's
                            // LifeTime: Start 0.2 and End 0.5 with LifeTime 10 emit only while
                            // ElapsedTime is between 2 and 5.
                            if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f) {
                                float a = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                float b = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

                                if (emitterContext.ElapsedTime < a || emitterContext.ElapsedTime > b) {
                                    continue;
                                }
                            }
                            // EmitCount accumulates seconds, and EmissionRate is the interval
                            // between particles. With EmissionRate 0.01, a stored 0.005 and delta
                            // 0.016, emitCount is 0.021. The loop emits at leftovers 0.011 and
                            // 0.001, passes fractions 0.6875 and 0.0625 of the frame to
                            // InitParticle, and keeps 0.001.
                            float emitCount = emitterContext.EmitCount + delta;
                            while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit) {
                                emitCount -= emissionRate;
                                // The new record is built in the first free slot,
                                // pParticle[ParticlesCount]. The count only grows if the particle
                                // survives, so a rejected one is simply overwritten by the next
                                // emission.
                                InitParticle(random, layer, ref emitterContext, origin, transform, &pParticle[layer.ParticlesCount], emitCount * invDelta);
                                NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticle[layer.ParticlesCount]);
                                // The new particle is aged by its leftover time. If that passes a
                                // keyframe, it moves on to its next keyframe as a live particle
                                // does, and it is not counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&pParticle[layer.ParticlesCount], layer.KeyFrames, emitCount);
                                while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &pParticle[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&pParticle[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept) {
                                    // A kept particle is moved by its leftover time, which is the
                                    // part of the frame after its emission moment.
                                    StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &pParticle[layer.ParticlesCount], emitCount);
                                    layer.ParticlesCount++;
                                }
                            }
                            // The remainder stays at or above EmissionRate only when the particle
                            // limit stopped the loop. Taking it modulo the interval drops the
                            // backlog, so 0.035 with interval 0.01 becomes 0.005 instead of
                            // bursting later.
                            if (emitCount >= emissionRate){
                                emitCount %= emissionRate;
                            }
                            emitterContext.EmitCount = emitCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ElapsedTime counts seconds since the particle's start or last loop, while keyframe start
        /// times are fractions of LifeTime, so StartTimePercent 0.5 on LifeTime 2 ends the segment
        /// at 1 second.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle1425416* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
        }

        /// <summary>
        /// Moves one particle forward by timeInSeconds using its stored per-second deltas;
        /// properties whose keyframe flag was off have a delta of 0 and stay put. The added
        /// acceleration is zero, so Direction stays fixed and the particle travels in a straight
        /// line at constant speed.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1425416* particle, float timeInSeconds) {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            Vector2D a = Vector2D.Zero;
            particle->Direction.X += a.X * timeInSeconds;
            particle->Direction.Y += a.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Starts the segment from the current keyframe to the next. The current keyframe's
        /// UpdateFlags choose which properties change, and each chosen property gets a delta that
        /// reaches the next keyframe's value, with its variance, exactly when ElapsedTime hits that
        /// keyframe's start time. Returns false only when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1425416* particle) {
            // Past the last keyframe the particle dies unless looping is on and it has a lifetime,
            // in which case it restarts from keyframe 0 with its elapsed time reset.
            if (particle->KeyFrameIndex >= keyframes.Length - 1) {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 keyframestart = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = keyframestart.UpdateFlags;
            particle->KeyFrameIndex++;
            float invDelta, temp, value;
            ref KeyFrame2 keyframestop = ref keyframes[particle->KeyFrameIndex];
            // invDelta is one over the time left until the next keyframe. Example: ColorR at 0.2
            // heading to 1.0, with LifeTime 2, next StartTimePercent 0.5 and ElapsedTime 0.2,
            // leaves 0.8 seconds, so DeltaColorR is 1.0 per second.
            invDelta = 1f / (keyframestop.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            // A random value is drawn only for flagged properties, so the flags also decide how
            // many NextFloat calls each keyframe change consumes.
            if ((flags & ParticlesFlags.ColorR) != 0) {
                temp = 1.0f - random.NextFloat() * 2.0f;
                value = keyframestop.Color.R;
                particle->DeltaColorR = (value + keyframestop.ColorVariance.R * temp - particle->ColorR) * invDelta;
            } else {
                particle->DeltaColorR = 0f;
            }
            if ((flags & ParticlesFlags.ColorG) != 0) {
                temp = 1.0f - random.NextFloat() * 2.0f;
                value = keyframestop.Color.G;
                particle->DeltaColorG = (value + keyframestop.ColorVariance.G * temp - particle->ColorG) * invDelta;
            } else {
                particle->DeltaColorG = 0f;
            }
            if ((flags & ParticlesFlags.ColorB) != 0) {
                temp = 1.0f - random.NextFloat() * 2.0f;
                value = keyframestop.Color.B;
                particle->DeltaColorB = (value + keyframestop.ColorVariance.B * temp - particle->ColorB) * invDelta;
            } else {
                particle->DeltaColorB = 0f;
            }
            if ((flags & ParticlesFlags.SizeX) != 0) {
                temp = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (keyframestop.Size.X + keyframestop.SizeVariance.X * temp - particle->SizeX) * invDelta;
            } else {
                particle->DeltaSizeX = 0f;
            }
            if ((flags & ParticlesFlags.Rotate) != 0) {
                temp = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (keyframestop.Rotate + keyframestop.RotateVariance * temp - particle->Rotate) * invDelta;
            } else {
                particle->DeltaRotate = 0f;
            }
            return true;
        }
    }
}
