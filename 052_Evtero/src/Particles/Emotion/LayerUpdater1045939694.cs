/*
 * Simulates one layer of 2D particles per frame: it ages and moves live particles, retires expired
 * ones into emitter contexts on a death layer, and spawns new particles from the layer's emitter
 * contexts. Update is the entry point. For each live particle it calls ProcessLifeTime, then
 * either StepParticle or NextKeyFrame, and it builds new records with InitParticle followed by
 * NextKeyFrame. Particles are packed unmanaged records in the layer's byte buffer, reached by
 * pointer, and layer.ParticlesCount holds the live count. Keyframes drive color, size, rotation
 * and frame: NextKeyFrame sets per-second deltas, and StepParticle applies them until the particle
 * reaches its next keyframe's start time.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evtero;
using Evtero.Particles;
using Evtero.Particles.Emotion;
using Evtero.Physics;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater1045939694 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one particle record; Update reads layer.ParticlesData as a packed array of
        /// records of this size.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5750856);

        /// <summary>
        /// Fills one new particle record from the layer's emitter, keyframe 0 and the emitting
        /// context. delta picks the spawn point between the context's current position (0) and its
        /// previous position (1). Position is stored relative to EmitPosition after the 2x2
        /// transform, and RenderPosition is their sum. Callers follow it with NextKeyFrame, which
        /// sets the per-second deltas toward keyframe 1.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5750856* particle, float delta)
        {
            // The body runs exactly once; the loop only forms a block.
            for (bool done = false; !done; done = true)
            {
                Vector2D pos;
                Vector2D dir;

                ref Emitter emitter = ref layer.Emitter;

                // m is 1 minus twice a random draw, so a draw of 0.25 gives 0.5 and the lifetime
                // becomes LifeTime plus half its variance; every varied property below uses the
                // same pattern.
                float m = 1f - random.NextFloat() * 2f;

                particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * m;
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0f;

                Vector2D posOffset = new Vector2D();

                // EmitPosition = Position + (PrevPosition - Position) * delta; with Position
                // (10,0), PrevPosition (0,0) and delta 0.25 the particle starts at (7.5,0), so
                // particles emitted earlier in a frame sit nearer where the context was.
                Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out posOffset);
                Vector2D.Multiply(in posOffset, delta, out posOffset);

                Vector2D.Add(in emitterContext.Position, in posOffset, out particle->EmitPosition);

                // The emitter shape writes a local offset into pos; per-axis variance and the
                // emitter position relative to origin are added to it next.
                layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out pos);

                // Offset range
                pos.X += (random.NextFloat() * 2f - 1f) * emitter.PositionVariance.X;
                // Emitter position
                pos.X += emitter.EmitterPosition.X - origin.X;

                pos.Y += (random.NextFloat() * 2f - 1f) * emitter.PositionVariance.Y;
                pos.Y += emitter.EmitterPosition.Y - origin.Y;

                // Applies the 2x2 transform to the local offset; Position stays relative to
                // EmitPosition, which StepParticle relies on for its radial and tangential forces.
                particle->Position.X = pos.X * transform.A + pos.Y * transform.B;
                particle->Position.Y = pos.X * transform.C + pos.Y * transform.D;

                particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
                particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

                // The launch direction points from -DirectionOrigin through the spawn offset; it
                // is normalized only when non-zero, so a particle spawned exactly there gets zero
                // launch speed and keeps only its inherited velocity.
                dir = pos;
                dir.X += emitter.DirectionOrigin.X;
                dir.Y += emitter.DirectionOrigin.Y;
                if (dir.X != 0 || dir.Y != 0)
                {
                    Vector2D.Normalize(in dir, out dir);
                }

                // The direction passes through the same transform after normalizing, so a scaling
                // transform also scales the launch speed.
                particle->Direction.X = dir.X * transform.A + dir.Y * transform.B;
                particle->Direction.Y = dir.X * transform.C + dir.Y * transform.D;

                m = 1f - random.NextFloat() * 2f;
                var speed = emitter.Speed + emitter.SpeedVariance * m;
                particle->Direction.X *= speed;
                particle->Direction.Y *= speed;

                m = 1f - random.NextFloat() * 2f;
                particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * m;

                m = 1f - random.NextFloat() * 2f;
                particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * m;

                // Adds the context's direction weighted by SpeedInheritance; for contexts that
                // Update creates on a death layer, this is the dying particle's velocity.
                particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
                particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

                m = 1f - random.NextFloat() * 2f;
                particle->ColorR = layer.KeyFrames[0].Color.R;
                // ColorInheritance blends keyframe 0 toward the context's color: keyframe R 1.0,
                // context R 0.2 and inheritance 0.5 give 0.6 before the variance is added. Green,
                // blue, alpha and size follow the same steps.
                particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                particle->ColorR += layer.KeyFrames[0].ColorVariance.R * m;

                m = 1f - random.NextFloat() * 2f;
                particle->ColorG = layer.KeyFrames[0].Color.G;
                particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                particle->ColorG += layer.KeyFrames[0].ColorVariance.G * m;

                m = 1f - random.NextFloat() * 2f;
                particle->ColorB = layer.KeyFrames[0].Color.B;
                particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                particle->ColorB += layer.KeyFrames[0].ColorVariance.B * m;

                m = 1f - random.NextFloat() * 2f;
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * m;

                m = 1f - random.NextFloat() * 2f;
                particle->SizeX = layer.KeyFrames[0].Size.X;
                particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * m;
                // RenderSizeX mirrors SizeX so the particle has a size before its first
                // StepParticle.
                particle->RenderSizeX = particle->SizeX;

                m = 1f - random.NextFloat() * 2f;
                particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * m;

                m = 1f - random.NextFloat() * 2f;
                particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * m;

                m = 1f - random.NextFloat() * 2f;
                // NextKeyFrame replaces this FrameSpeed whenever it advances the particle to a
                // next keyframe.
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * m;
            }
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds in three passes: live particles, then burst
        /// emission from each context's EmitParticleCount, then rate-based emission. Both emission
        /// passes stop once ParticlesCount reaches the smaller of ParticleLimit and Capacity.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float frameTimeInSeconds = frameTime * 0.001f;
            // Turns leftover emission time into the 0 to 1 interpolation factor that InitParticle
            // takes.
            float invFrameTimeInSeconds = 1.0f / frameTimeInSeconds;

            layer.ElapsedTime += frameTimeInSeconds;

            fixed (byte* particlesDataPtr = layer.ParticlesData)
            {
                Particle5750856* particles = (Particle5750856*)particlesDataPtr;
                Layer deathLayer = layer.DeathLayer;
                // One stack context, shared by every StepParticle in this call, holding the
                // elapsed time and the scaled gravity and wind.
                PhysicsEnvironmentContext* pec = stackalloc PhysicsEnvironmentContext[1];

                pec->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, pec);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time to the particle's age; true means it is
                    // still before its target keyframe, so it is only stepped.
                    if (ProcessLifeTime(particles + i, layer.KeyFrames, frameTimeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, pec, particles + i, frameTimeInSeconds);
                    }
                    else
                    {
                        // NextKeyFrame returns false only past the last keyframe without loopback;
                        // such a particle dies and seeds an emitter context on the death layer
                        // with its render position, velocity, color, size and lifetime.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
                        {
                            ref EmitterContext emitter = ref deathLayer.AddEmitter();

                            emitter.Position = particles[i].RenderPosition;
                            // With PrevPosition equal to Position, every particle this context
                            // spawns starts at the same point whatever delta is.
                            emitter.PrevPosition = emitter.Position;
                            emitter.Direction = particles[i].Direction;
                            emitter.Color.R = particles[i].ColorR;
                            emitter.Color.G = particles[i].ColorG;
                            emitter.Color.B = particles[i].ColorB;
                            emitter.Color.A = particles[i].ColorA;

                            emitter.Size.X = particles[i].RenderSizeX;

                            // The death layer's initial burst is queued whatever the probability
                            // roll below gives.
                            emitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                            emitter.EmitCount = 0f;
                            emitter.LifeTime = particles[i].LifeTime;
                            // A failed roll sets ElapsedTime to float.MinValue, so added frame
                            // times never bring it back to zero and the rate pass skips the
                            // context.
                            emitter.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

                            // Swap-remove: the last record overwrites this slot, so particle order
                            // is not kept.
                            layer.ParticlesCount--;
                            particles[i] = particles[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the frame time so that re-running ProcessLifeTime on this
                            // slot via i-- adds it only once and checks it against the new
                            // keyframe; a long frame can cross several keyframes this way.
                            particles[i].ElapsedTime -= frameTimeInSeconds;
                        }
                        // Revisits slot i, which now holds either the moved last particle or the
                        // same particle with a new keyframe.
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

                EmitterContext[] emitters = layer.EmitterContexts;
                // The cast makes a negative limit a huge unsigned value, so -1 becomes 4294967295
                // and is then clamped to Capacity.
                uint ps = unchecked((uint)layer.EmitterEnvironment.ParticleLimit);
                if (ps > layer.Capacity)
                {
                    ps = layer.Capacity;
                }

                for (int i = 0; i < layer.EmittersCount; i++)
                {
                    ref EmitterContext emitter = ref emitters[i];

                    // Burst particles start at the context's current position and are not stepped
                    // this frame; any count left when the cap is reached stays queued for later
                    // frames.
                    while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < ps)
                    {
                        InitParticle(random, layer, ref emitter, in origin, in transform, particles + layer.ParticlesCount, 0f);
                        NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);
                        layer.ParticlesCount++;
                        emitter.EmitParticleCount--;
                    }
                }

                ref EmitterEnvironment ee = ref layer.EmitterEnvironment;
                // er is used as the seconds between emissions, so a larger value emits fewer
                // particles.
                float er = ee.EmissionRate;

                if (er > 0f)
                {
                    for (int i = 0; i < layer.EmittersCount; i++)
                    {
                        ref EmitterContext emitter = ref emitters[i];

                        emitter.ElapsedTime += frameTimeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (emitter.ElapsedTime < 0)
                        {
                            continue;
                        }

                        // A Duration of -1 lets the context emit for its whole life. Contexts
                        // skipped here and above keep their EmitCount unchanged.
                        if (ee.Duration != -1f && emitter.ElapsedTime > ee.Duration)
                        {
                            continue;
                        }

                        // The window is checked only when it differs from the full 0 to 1 range;
                        // with LifeTime 2, start 0.25 and end 0.5 the context emits only between
                        // 0.5 s and 1 s of its age.
                        if (ee.StartEmitTimePercent != 0f || ee.EndEmitTimePercent != 1f)
                        {
                            var start = ee.StartEmitTimePercent * emitter.LifeTime;
                            var end = ee.EndEmitTimePercent * emitter.LifeTime;
                            if (emitter.ElapsedTime < start || emitter.ElapsedTime > end)
                            {
                                continue;
                            }
                        }

                        // EmitCount carries unspent time from the previous frame: with er 0.01,
                        // 0.005 carried and a 0.016 s frame, 0.021 s is available, so two
                        // particles are emitted with 0.011 s and 0.001 s left to advance them, and
                        // 0.001 is stored.
                        var elapsedTimeInSeconds = emitter.EmitCount + frameTimeInSeconds;
                        while (elapsedTimeInSeconds >= er && layer.ParticlesCount < ps)
                        {
                            elapsedTimeInSeconds -= er;

                            // The remaining time as a fraction of the frame places the particle
                            // between the previous and current context positions, with older
                            // particles nearer the previous one.
                            InitParticle(random, layer, ref emitter, in origin, in transform, particles + layer.ParticlesCount, elapsedTimeInSeconds * invFrameTimeInSeconds);

                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

                            // Each new particle is advanced by the time left in this frame. If that
                            // time passes a keyframe, the particle moves on to its next keyframe as
                            // a live particle does, and it is not counted only when NextKeyFrame
                            // ends it.
                            bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, elapsedTimeInSeconds);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
                                kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
                            // Only a kept particle is counted; otherwise the next emission reuses
                            // its slot.
                            if (kept)
                            {
                                StepParticle(in layer.PhysicsEnvironment, pec, particles + layer.ParticlesCount, elapsedTimeInSeconds);
                                layer.ParticlesCount++;
                            }
                        }

                        // Reached only when the particle cap stopped the loop; dropping whole
                        // intervals keeps the backlog from bursting later, so 0.035 with er 0.01
                        // becomes 0.005.
                        if (elapsedTimeInSeconds >= er)
                        {
                            elapsedTimeInSeconds %= er;
                        }

                        emitter.EmitCount = elapsedTimeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Ages a particle and reports whether it is still before the start of its target keyframe,
        /// at StartTimePercent times LifeTime; with LifeTime 2 and a start of 0.5 the boundary is 1
        /// s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5750856* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind by the layer scale once per Update, so every particle step reads
        /// the same values.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
            Vector2D.Multiply(scale, environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Advances one particle by timeInSeconds: first a linear change of color, size, rotation
        /// and frame from the deltas NextKeyFrame set, then velocity from the forces, then position
        /// from the new velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5750856* particle, float timeInSeconds)
        {
            // Color update.
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            // Size & rotation update.
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Physical update.
            Vector2D accel = Vector2D.Zero;

            // Radial and tangential forces use the offset from the emit point, so they are skipped
            // at the emit point itself, where that offset has no direction.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out Vector2D dir);

                Vector2D radial = dir;
                // (y, -x) turns the radial direction a quarter turn, so (1,0) gives (0,-1).
                Vector2D tangential = new Vector2D(dir.Y, -dir.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            Vector2D magnetic = new Vector2D();
            // A spring-like pull toward MagneticPoint that grows with the distance from the
            // particle's unblended position.
            magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
            magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
            Vector2D.Add(in accel, in magnetic, out accel);

            Vector2D ar = new Vector2D();
            // Drag opposite to the velocity and in proportion to it.
            ar.X = -particle->Direction.X * physicsEnvironment.AirResistance;
            ar.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
            Vector2D.Add(in accel, in ar, out accel);

            // Velocity is updated before position, so the position step uses the new velocity.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Wind moves the position directly rather than adding to velocity, so it drifts the
            // particle at a steady rate and air resistance does not act on it.
            particle->Position.X += context->Wind.X * timeInSeconds;
            particle->Position.Y += context->Wind.Y * timeInSeconds;
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            // Blend
            float blendT = particle->ElapsedTime / particle->LifeTime;
            blendT *= physicsEnvironment.BlendAlphaMultiplier;
            Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendT, out particle->RenderPosition);
        }

        /// <summary>
        /// Moves a particle to its next keyframe and sets per-second deltas so each flagged
        /// property reaches the new keyframe's value, with variance, at that keyframe's start time.
        /// It returns false when the particle should end.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5750856* particle)
        {
            // At the last keyframe, Loopback restarts the particle's age and keyframe sequence
            // instead of ending it. A particle with no lifetime ends even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }

            ref KeyFrame2 prevkeyframe = ref keyframes[particle->KeyFrameIndex];
            // The flags come from the keyframe being left, so they decide which properties change
            // on the way to the next one; unflagged properties get a zero delta and hold their
            // value.
            ParticlesFlags flags = prevkeyframe.UpdateFlags;

            float deltaTimeInv;
            particle->KeyFrameIndex++;

            ref KeyFrame2 currkeyframe = ref keyframes[particle->KeyFrameIndex];

            // Inverse of the time left to the new keyframe: LifeTime 2, start 0.5 and age 0.2 give
            // 1/0.8 = 1.25, so a red of 0.2 with target 1.0 gets a delta of 1.0 per second and
            // reaches 1.0 at 1 s.
            deltaTimeInv = 1 / (currkeyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            float m;

            if ((flags & ParticlesFlags.ColorR) != ParticlesFlags.None)
            {
                m = 1f - random.NextFloat() * 2.0f;

                float target = currkeyframe.Color.R;
                particle->DeltaColorR = (target + currkeyframe.ColorVariance.R * m - particle->ColorR) * deltaTimeInv;
            }
            else
            {
                particle->DeltaColorR = 0f;
            }


            if ((flags & ParticlesFlags.ColorG) != ParticlesFlags.None)
            {
                m = 1f - random.NextFloat() * 2.0f;

                float target = currkeyframe.Color.G;
                particle->DeltaColorG = (target + currkeyframe.ColorVariance.G * m - particle->ColorG) * deltaTimeInv;
            }
            else
            {
                particle->DeltaColorG = 0f;
            }

            if ((flags & ParticlesFlags.ColorB) != ParticlesFlags.None)
            {
                m = 1f - random.NextFloat() * 2.0f;

                float target = currkeyframe.Color.B;
                particle->DeltaColorB = (target + currkeyframe.ColorVariance.B * m - particle->ColorB) * deltaTimeInv;
            }
            else
            {
                particle->DeltaColorB = 0f;
            }


            if ((flags & ParticlesFlags.ColorA) != ParticlesFlags.None)
            {
                m = 1f - random.NextFloat() * 2.0f;

                float target = currkeyframe.Color.A;
                particle->DeltaColorA = (target + currkeyframe.ColorVariance.A * m - particle->ColorA) * deltaTimeInv;
            }
            else
            {
                particle->DeltaColorA = 0f;
            }

            if ((flags & ParticlesFlags.SizeX) != ParticlesFlags.None)
            {
                m = 1f - random.NextFloat() * 2.0f;
                particle->DeltaSizeX = (currkeyframe.Size.X + currkeyframe.SizeVariance.X * m - particle->SizeX) * deltaTimeInv;
            }
            else
            {
                particle->DeltaSizeX = 0f;
            }

            if ((flags & ParticlesFlags.Rotate) != ParticlesFlags.None)
            {
                m = 1f - random.NextFloat() * 2.0f;
                particle->DeltaRotate = (currkeyframe.Rotate + currkeyframe.RotateVariance * m - particle->Rotate) * deltaTimeInv;
            }
            else
            {
                particle->DeltaRotate = 0f;
            }

            // Drawn for both branches below: a target frame if the frame flag is set, otherwise a
            // fresh emitter frame speed.
            m = 1f - random.NextFloat() * 2.0f;

            if ((flags & ParticlesFlags.Frame) != ParticlesFlags.None)
            {
                particle->FrameSpeed = (currkeyframe.Frame + currkeyframe.FrameVariance * m - particle->Frame) * deltaTimeInv;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * m;
            }

            return true;
        }
    }
}
