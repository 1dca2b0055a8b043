/*
 * Advances a keyframed 2D particle layer by one frame and spawns new particles from its emitter
 * contexts. Update walks the packed particle buffer first. Live particles are moved by
 * StepParticle, particles past a keyframe get new per-second rates from NextKeyFrame, and finished
 * ones are swapped out and turned into emitter contexts on the death layer. It then emits pending
 * burst counts and rate-based particles. Each is built by InitParticle and given its first
 * keyframe rates, and rate-based ones are also advanced by the part of the frame left after their
 * birth. The particle count, the ParticlesData buffer and the emitter contexts are read and
 * changed in place throughout.
 */
namespace Evtero.Particles.Emotion {
    using Evtero.Utils;
    
    public class LayerUpdater1045677550 : LayerUpdater {
        /// <summary>
        /// Byte size of one particle record, which is the stride Update uses when it reads
        /// ParticlesData as an array of these records.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5488712);
        /// <summary>
        /// Fills a fresh particle from the emitter settings, keyframe 0 and the emitting context.
        /// delta picks the birth point between the context's current position (0) and its previous
        /// position (1). Update passes 0 for bursts, and for rate emission it passes the leftover
        /// time divided by the frame time.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta) {
            float rn;
            Vector2D vec1;
            Vector2D vec;
            ref var emitter = ref layer.Emitter;
            // Each rn is 1 - 2r, so a draw r of 0 gives +1, 0.5 gives 0 and 1 gives -1; base +
            // variance * rn spreads a value around its base.
            rn = 1.0f - random.NextFloat() * 2.0f;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rn;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0.0f;
            Vector2D vec2 = default;
            // EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0.75, the
            // particle starts three quarters of the way back along the emitter's move this frame.
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vec2);
            Vector2D.Multiply(in vec2, delta, out vec2);
            Vector2D.Add(in emitterContext.Position, in vec2, out particle->EmitPosition);
            // The shape offset from the emitter function gets a jitter within PositionVariance and
            // the emitter's offset from origin. It is then mapped through transform into Position,
            // which is kept relative to EmitPosition.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out vec);
            vec1.X = random.NextFloat();
            vec.X += (vec1.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
            vec.X += emitter.EmitterPosition.X - origin.X;
            vec1.Y = random.NextFloat();
            vec.Y += (vec1.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
            vec.Y += emitter.EmitterPosition.Y - origin.Y;
            // transform acts as the 2x2 matrix [A B; C D] applied to vec as a column vector.
            particle->Position.X = transform.A * vec.X + transform.B * vec.Y;
            particle->Position.Y = transform.C * vec.X + transform.D * vec.Y;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // The direction reuses the local offset shifted by DirectionOrigin, so particles head
            // away from that point. A zero vector is not normalized and stays zero, and such a
            // particle gets only inherited velocity.
            vec.X += emitter.DirectionOrigin.X;
            vec.Y += emitter.DirectionOrigin.Y;
            if (vec.X != 0.0f || vec.Y != 0.0f) {
                Vector2D.Normalize(in vec, out vec);
            }
            particle->Direction.X = transform.A * vec.X + transform.B * vec.Y;
            particle->Direction.Y = transform.C * vec.X + transform.D * vec.Y;
            rn = 1.0f - random.NextFloat() * 2.0f;
            // Speed turns the unit direction into a velocity, which StepParticle integrates per
            // second.
            float speed = emitter.Speed + emitter.SpeedVariance * rn;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;
            rn = 1.0f - random.NextFloat() * 2.0f;
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rn;
            rn = 1.0f - random.NextFloat() * 2.0f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rn;
            // SpeedInheritance adds a share of the context's Direction; for contexts this class
            // adds to a death layer, that is the dead particle's velocity.
            particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
            particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
            rn = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            // The start color blends keyframe 0 with the context color by ColorInheritance, then
            // adds variance. With R 1, context R 0 and inheritance 0.25, R is 0.75 before
            // variance.
            particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rn;
            rn = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rn;
            rn = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rn;
            rn = 1.0f - random.NextFloat() * 2.0f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rn;
            rn = 1.0f - random.NextFloat() * 2.0f;
            // Size uses the same blend. RenderSizeX mirrors SizeX and is the value a death-layer
            // context takes over.
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rn;
            particle->RenderSizeX = particle->SizeX;
            rn = 1.0f - random.NextFloat() * 2.0f;
            // NextKeyFrame may replace this FrameSpeed right after InitParticle returns.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rn;
            rn = 1.0f - random.NextFloat() * 2.0f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rn;
        }
        /// <summary>
        /// frameTime is in milliseconds and becomes t in seconds. ooT turns leftover seconds into
        /// the delta fraction that InitParticle expects.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime) {
            float t;
            float ooT;
            t = frameTime * 0.001f;
            ooT = 1.0f / t;
            layer.ElapsedTime += t;
            // ParticlesData is pinned for the whole pass; slots 0 to ParticlesCount - 1 hold the
            // live particles.
            fixed (byte* data = layer.ParticlesData) {
                Particle5488712* pCur = (Particle5488712*)data;
                var deathLayer = layer.DeathLayer;
                // A single per-frame context holds the layer's elapsed time and the gravity and
                // wind already multiplied by scale, and every StepParticle call in this frame
                // shares it.
                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
                for (var pn = 0; pn < layer.ParticlesCount; pn++) {
                    // ProcessLifeTime adds t to the particle's age and returns false once that age
                    // reaches the start of its target keyframe.
                    if (ProcessLifeTime(&pCur[pn], layer.KeyFrames, t)) {
                        StepParticle(in layer.PhysicsEnvironment, context, &pCur[pn], t);
                    }
                    else {
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pCur[pn])) {
                            // A false result ends the particle. Its final render position,
                            // velocity, color, size and lifetime become a new context on the death
                            // layer.
                            ref var ctx = ref deathLayer.AddEmitter();
                            ctx.Position = pCur[pn].RenderPosition;
                            // PrevPosition equals Position, so the death emitter's delta
                            // interpolation has no distance to move along.
                            ctx.PrevPosition = ctx.Position;
                            ctx.Direction = pCur[pn].Direction;
                            ctx.Color.R = pCur[pn].ColorR;
                            ctx.Color.G = pCur[pn].ColorG;
                            ctx.Color.B = pCur[pn].ColorB;
                            ctx.Color.A = pCur[pn].ColorA;
                            ctx.Size.X = pCur[pn].RenderSizeX;
                            // The death context starts with InitialParticleCount particles to
                            // burst and a zero leftover-time accumulator.
                            ctx.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            ctx.EmitCount = 0;
                            ctx.LifeTime = pCur[pn].LifeTime;
                            // float.MinValue marks an emitter that failed the probability roll.
                            // Its elapsed time then stays below zero, and the rate loop skips it
                            // even when Duration is -1 and the start and end percents are 0 and 1,
                            // where the window is not checked.
                            ctx.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
                            // Swap-remove: the last particle moves into this slot and order is not
                            // kept. That particle has not been processed yet this frame.
                            layer.ParticlesCount--;
                            pCur[pn] = pCur[layer.ParticlesCount];
                        }
                        else
                        {
                            // The keyframe has moved on. t is taken back so that re-running
                            // ProcessLifeTime on this slot adds it only once. After a loop reset
                            // the age is 0, becomes -t here, and returns to 0.
                            pCur[pn].ElapsedTime -= t;
                        }
                        // The same index runs again; it now holds either the swapped-in particle
                        // or this particle with its new keyframe.
                        pn--;
                    }
                }
                // The emitter function is prepared once, before any InitParticle call below uses
                // Emit.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                var emitterContexts = layer.EmitterContexts;
                // The limit is capped at Capacity so that writes to pCur[ParticlesCount] stay
                // inside the buffer.
                var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity) {
                    particleLimit = layer.Capacity;
                }
                // Each context's pending burst is spawned at its current position with delta 0.
                // Whatever the limit blocks stays in EmitParticleCount for a later frame, and
                // burst particles are not stepped this frame.
                for (int i = 0; i < layer.EmittersCount; i++) {
                    ref EmitterContext emitterContext = ref emitterContexts[i];
                    while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) {
                        InitParticle(random, layer, ref emitterContext, in origin, in transform, &pCur[layer.ParticlesCount], 0.0f);
                        // NextKeyFrame sets the rates toward keyframe 1. Its result is not
                        // checked, so the particle is counted either way.
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pCur[layer.ParticlesCount]);
                        layer.ParticlesCount++;
                        emitterContext.EmitParticleCount--;
                    }
                }
                ref var emitterEnvironment = ref layer.EmitterEnvironment;
                float emissionRate = emitterEnvironment.EmissionRate;
                // EmissionRate is the time in seconds between particles, and rate emission runs
                // only when it is positive.
                if (emissionRate > 0.0f) {
                    for (int i = 0; i < layer.EmittersCount; i++) {
                        ref EmitterContext emitterContext = ref emitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += t;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;
                        // A Duration of -1 puts no time limit on emission; any other value stops
                        // it once the context's elapsed time passes Duration.
                        if (emitterEnvironment.Duration == -1.0f || elapsedTime <= emitterEnvironment.Duration) {
                            // The window is a fraction of the context's LifeTime. Start 0.2, end
                            // 0.8 and LifeTime 2 allow emission only while ElapsedTime is between
                            // 0.4 and 1.6, and a skipped context keeps its EmitCount unchanged.
                            if (emitterEnvironment.StartEmitTimePercent != 0.0f || emitterEnvironment.EndEmitTimePercent != 1.0f) {
                                float starttime, endtime;
                                starttime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                endtime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                if (emitterContext.ElapsedTime < starttime || emitterContext.ElapsedTime > endtime) {
                                    continue;
                                }
                            }
                            // EmitCount carries leftover seconds from earlier frames. With rate
                            // 0.01, t 0.016 and EmitCount 0.007 the total is 0.023. Two particles
                            // are emitted, with 0.013 and 0.003 seconds left, and 0.003 is stored.
                            float elapsedEmitTime = emitterContext.EmitCount + t;
                            while (elapsedEmitTime >= emissionRate && layer.ParticlesCount < particleLimit) {
                                elapsedEmitTime -= emissionRate;
                                // Leftover time over t places each particle back along the
                                // emitter's path; for example, 0.013 / 0.016 gives a delta of
                                // 0.8125.
                                InitParticle(random, layer, ref emitterContext, in origin, in transform, &pCur[layer.ParticlesCount], elapsedEmitTime * ooT);
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pCur[layer.ParticlesCount]);
                                // The new particle is advanced by the time left in the frame. If
                                // that time passes a keyframe, the particle moves on to its next
                                // keyframe as a live particle does, and it is not counted only when
                                // NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&pCur[layer.ParticlesCount], layer.KeyFrames, elapsedEmitTime);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &pCur[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&pCur[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept) {
                                    // Physics runs for the same leftover time, so particles born
                                    // earlier in the frame have already moved further.
                                    StepParticle(in layer.PhysicsEnvironment, context, &pCur[layer.ParticlesCount], elapsedEmitTime);
                                    layer.ParticlesCount++;
                                }
                            }
                            // This happens only when the limit stopped the loop. The modulo drops
                            // the missed intervals so they do not burst out later; for example,
                            // 0.035 % 0.01 leaves 0.005.
                            if (elapsedEmitTime >= emissionRate) {
                                elapsedEmitTime %= emissionRate;
                            }
                            emitterContext.EmitCount = elapsedEmitTime;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// KeyFrameIndex points at the keyframe being moved toward. With that keyframe's
        /// StartTimePercent at 0.5 and LifeTime 2, the segment ends at age 1.0.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }
        /// <summary>
        /// Gravity and wind are multiplied by scale once per frame, so StepParticle does not
        /// rescale them for each particle.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context) {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }
        /// <summary>
        /// Color, size and frame change linearly at their rates. Velocity gains the summed
        /// acceleration first, and Position then moves by the updated velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds) {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D rdir = Vector2D.Zero;
            // Radial and tangential acceleration need a direction from the emit point, so they are
            // skipped when Position is zero and cannot be normalized. rtan is rnorm turned a
            // quarter turn, as (y, -x).
            if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f) {
                Vector2D rnorm = default, rtan;
                Vector2D.Normalize(in particle->Position, out rnorm);
                rtan = new Vector2D(rnorm.Y, -rnorm.X);
                rnorm.X *= particle->RadialAccel;
                rnorm.Y *= particle->RadialAccel;
                rtan.X *= particle->TangentialAccel;
                rtan.Y *= particle->TangentialAccel;
                rdir.X = rnorm.X + rtan.X;
                rdir.Y = rnorm.Y + rtan.Y;
            }
            // Gravity is added as an acceleration whether or not the radial part ran.
            rdir.X += context->Gravity.X;
            rdir.Y += context->Gravity.Y;
            Vector2D magneticDirection;
            // The magnetic pull grows with the distance to MagneticPoint, measured from the
            // absolute position EmitPosition + Position.
            magneticDirection.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magneticDirection.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in rdir, in magneticDirection, out rdir);
            Vector2D airDirection;
            // Air resistance opposes the current velocity in proportion to its size.
            airDirection.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            airDirection.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in rdir, in airDirection, out rdir);
            particle->Direction.X += rdir.X * timeInSeconds;
            particle->Direction.Y += rdir.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind moves Position directly as a per-second displacement and never builds up in
            // Direction.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            // Only RenderPosition is blended toward BlendPosition, so the physics state in
            // Position is left alone. The factor is age over LifeTime times BlendAlphaMultiplier;
            // 0.5 s of a 2 s life with multiplier 1 gives 0.25.
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier, out particle->RenderPosition);
        }
        /// <summary>
        /// Moves a particle on to its next keyframe. It sets per-second rates so that each flagged
        /// property reaches the next keyframe's value, plus fresh variance, by the time that
        /// keyframe starts.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle) {
            float invLifeTime, rn;
            // At the last keyframe, a looping emitter resets to keyframe 0 and zero age. A
            // non-looping one returns false, which means the particle dies. A particle with no
            // lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1) {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0) {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // The outgoing keyframe's UpdateFlags choose which properties change over this
            // segment. Unflagged ones get a zero rate and hold their value.
            ref KeyFrame2 curKeyframe = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags updateFlags = curKeyframe.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 nextKeyframe = ref keyframes[particle->KeyFrameIndex];
            // invLifeTime is one over the seconds left until the next keyframe. StartTimePercent
            // 0.5, LifeTime 2 and age 0.2 give 1 / 0.8 = 1.25, so ColorA going from 1 to 0 gets a
            // rate of -1.25 per second.
            invLifeTime = 1.0f / (nextKeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0) {
                float val;
                // A random number is drawn only when its flag is set, so the flags change how many
                // numbers each call takes from the generator.
                rn = 1.0f - random.NextFloat() * 2.0f;
                val = nextKeyframe.Color.R;
                particle->DeltaColorR = (val + nextKeyframe.ColorVariance.R * rn - particle->ColorR) * invLifeTime;
            }
            else {
                particle->DeltaColorR = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0) {
                float val;
                rn = 1.0f - random.NextFloat() * 2.0f;
                val = nextKeyframe.Color.G;
                particle->DeltaColorG = (val + nextKeyframe.ColorVariance.G * rn - particle->ColorG) * invLifeTime;
            }
            else {
                particle->DeltaColorG = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0) {
                float val;
                rn = 1.0f - random.NextFloat() * 2.0f;
                val = nextKeyframe.Color.B;
                particle->DeltaColorB = (val + nextKeyframe.ColorVariance.B * rn - particle->ColorB) * invLifeTime;
            }
            else {
                particle->DeltaColorB = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0) {
                float val;
                rn = 1.0f - random.NextFloat() * 2.0f;
                val = nextKeyframe.Color.A;
                particle->DeltaColorA = (val + nextKeyframe.ColorVariance.A * rn - particle->ColorA) * invLifeTime;
            }
            else {
                particle->DeltaColorA = 0.0f;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0) {
                rn = 1.0f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (nextKeyframe.Size.X + nextKeyframe.SizeVariance.X * rn - particle->SizeX) * invLifeTime;
            }
            else {
                particle->DeltaSizeX = 0.0f;
            }
            // This draw comes before the Frame check and serves both branches. A flagged Frame
            // moves at the rate that reaches the next frame value; otherwise FrameSpeed is rolled
            // again from the emitter.
            rn = 1.0f - random.NextFloat() * 2.0f;
            if ((updateFlags & ParticlesFlags.Frame) != 0) {
                particle->FrameSpeed = (nextKeyframe.Frame + nextKeyframe.FrameVariance * rn - particle->Frame) * invLifeTime;
            }
            else {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rn;
            }
            return true;
        }
    }
}
