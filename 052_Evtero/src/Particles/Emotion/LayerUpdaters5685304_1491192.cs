/*
 * Advances keyframed 2D particle layers once per frame. LayerUpdater5685304 moves particles in
 * straight lines and animates a texture frame. LayerUpdater1491192 adds radial, tangential and
 * gravity acceleration instead. Each Update pins the layer's raw particle bytes as an array of its
 * particle struct, ages and steps live particles, removes dead ones by swapping in the last one,
 * and then emits new particles for each emitter context at a fixed interval. Both use one keyframe
 * scheme: NextKeyFrame sets per-second deltas toward the next keyframe's randomized values,
 * ProcessLifeTime reports when that keyframe's start is reached, and StepParticle applies the
 * deltas, so a newborn needs InitParticle, then NextKeyFrame, then ProcessLifeTime.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater5685304 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle5685256, the same stride Update uses when it reads
        /// ParticlesData as an array of that struct.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle5685256);

        /// <summary>
        /// Sets the lifetime, age, positions, velocity and keyframe-0 appearance of a new particle.
        /// The keyframe deltas are set by the caller through NextKeyFrame right after. delta is the
        /// share of this frame still left after the emission moment, from 0 at the frame's end
        /// toward 1 at its start.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5685256* particle, float delta)
        {
            Vector2D vertex;
            ref Emitter emitter = ref layer.Emitter;
            float temp;

            // Init emitter
            temp = 1 - random.NextFloat() * 2;
            // Each temp is 1 - 2v for a draw v, so v of 0 gives +1, 0.5 gives 0 and 1 gives -1,
            // and the variance spreads both ways. For example, LifeTime 2, LifeTimeVariance 0.5
            // and v 0.25 give temp 0.5 and a lifetime of 2.25.
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            // Init keyframes
            particle->KeyFrameIndex = 0;
            // Age 0 at index 0; the NextKeyFrame call that follows moves the index to 1 and times
            // the first span from this age.
            particle->ElapsedTime = 0;

            // Init position
            Vector2D currentEmitPosition = new Vector2D(
                emitterContext.PrevPosition.X - emitterContext.Position.X,
                emitterContext.PrevPosition.Y - emitterContext.Position.Y);
            currentEmitPosition.X *= delta;
            currentEmitPosition.Y *= delta;
            // The emit point slides back toward PrevPosition by delta. With PrevPosition (10,0),
            // Position (20,0) and delta 0.8, the offset (-10,0) becomes (-8,0) and the emit point
            // is (12,0), near where the emitter stood earlier in the frame.
            particle->EmitPosition.X = emitterContext.Position.X + currentEmitPosition.X;
            particle->EmitPosition.Y = emitterContext.Position.Y + currentEmitPosition.Y;

            #region Render position
            // The emitter function supplies the local starting vertex; Update calls Prepare on it
            // before its emission loop reaches this call.
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out vertex);
            float v;
            // x
            v = random.NextFloat();
            // v*2-1 runs from -1 to 1 as v grows, so a draw of 0.75 adds half of
            // PositionVariance.X.
            vertex.X += (v * 2 - 1) * emitter.PositionVariance.X;

            // center of rotation
            vertex.X += emitter.EmitterPosition.X - origin.X;


            // y
            v = random.NextFloat();
            vertex.Y += (v * 2 - 1) * emitter.PositionVariance.Y;

            // center of rotation
            vertex.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, with A,B as the first row and C,D as
            // the second. The offset is therefore rotated or scaled about origin but not
            // translated; placement comes from EmitPosition.
            particle->Position.X = transform.A * vertex.X + transform.B * vertex.Y;
            particle->Position.Y = transform.C * vertex.X + transform.D * vertex.Y;

            // Position stays an offset from EmitPosition for the particle's whole life, and
            // RenderPosition is their sum.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            #endregion

            // Init Angle
            temp = 1 - random.NextFloat() * 2;
            // Angle and AngleVariance are in degrees. The unit direction goes through the same
            // matrix as the position, so motion follows the layer transform.
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out float x, out float y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            // Init Speed
            temp = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * temp;
            // Direction thus becomes a velocity in units per second, which StepParticle multiplies
            // by the step time.
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Init colors
            temp = 1 - random.NextFloat() * 2;
            // Starting appearance comes from keyframe 0 with a separate draw per channel, so
            // KeyFrames must hold at least one entry.
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;
            temp = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;
            temp = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp;

            // Init size
            temp = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;

            // Init rotation
            temp = 1 - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp;

            // Init texture
            temp = 1 - random.NextFloat() * 2;
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp;
            // Init texture frame speed
            temp = 1 - random.NextFloat() * 2;
            // Whenever NextKeyFrame moves on to a further keyframe it overwrites FrameSpeed, so
            // this value only lasts while there is no keyframe to move to.
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
        }

        /// <summary>
        /// frameTime is in milliseconds. Existing particles are aged and stepped first, and then
        /// new ones are emitted. Particles born in this call get their own partial step inside the
        /// emission loop, so they are not stepped by the full frame as well.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float seconds = frameTime * 0.001f;
            // Turns an emission's leftover time into the fraction InitParticle uses to place the
            // emit point.
            float inverseSeconds = 1.0f / seconds;
            layer.ElapsedTime += seconds;

            // The pointer into ParticlesData is valid only inside this fixed block, so all
            // particle access stays within it.
            fixed (byte* dataBytes = layer.ParticlesData)
            {
                Particle5685256* particles = (Particle5685256*)dataBytes;

                // Transform physics parameters
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                // One context on the stack carries the layer's elapsed time and anything
                // TransformPhysicsParameters derives, and every StepParticle in this call shares
                // it.
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                // For this particle type TransformPhysicsParameters leaves the context unchanged.
                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    // ProcessLifeTime adds the frame time first; true means the particle is still
                    // inside its current keyframe span and moves by the full step.
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, seconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], seconds);
                    }
                    else if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        particles[i].ElapsedTime -= seconds;
                        // The particle has just entered a new keyframe span, so i is stepped back
                        // to run ProcessLifeTime again on it; ElapsedTime is not advanced twice
                        // because the frame time is taken back above before the retry adds it
                        // again, and the loop keeps advancing keyframes until one span still
                        // has time left or the particle dies.
                        i--;
                    }
                    else
                    {
                        // Kick last particle
                        layer.ParticlesCount--;
                        // The last live particle is copied into the dead slot, and stepping i back
                        // processes that copy in this same pass. For example, with 5 particles and
                        // slot 2 dead, slot 2 receives slot 4 and the count becomes 4. Particle
                        // order is not kept.
                        particles[i] = particles[layer.ParticlesCount];
                        i--;
                    }
                }

                // Runs once per call, before any InitParticle below calls Emit.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // The limit is capped at layer.Capacity, so the emission loop only writes slots
                // below Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                {
                    float rate = emitterEnvironment.EmissionRate;
                    // EmissionRate works as the interval in seconds between two emissions, not as
                    // a count; zero or a negative value turns emission off.
                    if (rate > 0)
                    {
                        for (int i = 0; i < layer.EmittersCount; i++)
                        {
                            ref EmitterContext emitterContext = ref emitterContexts[i];

                            // Each context keeps its own age, and EmitCount is the time it has
                            // gathered toward its next emission.
                            float elapsedTime = emitterContext.ElapsedTime += seconds;
                            // A context that failed its probability roll never emits over time.
                            if (elapsedTime < 0) continue;
                            // Duration -1 means emission never ends. Otherwise the context stops
                            // once its age passes Duration, and its EmitCount is then left
                            // unchanged.
                            if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                            {
                                // Process emit control
                                if (emitterEnvironment.StartEmitTimePercent != 0 ||
                                    emitterEnvironment.EndEmitTimePercent != 1)
                                {
                                    // Time control
                                    float forbiddenStart = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                    // The window is a share of the context's LifeTime. With
                                    // LifeTime 4, StartEmitTimePercent 0.25 and EndEmitTimePercent
                                    // 0.5, only ages from 1 to 2 seconds emit, and frames skipped
                                    // here add nothing to EmitCount.
                                    float forbiddenEnd = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                    if (emitterContext.ElapsedTime < forbiddenStart || emitterContext.ElapsedTime > forbiddenEnd)
                                        continue;
                                }

                                float time = emitterContext.EmitCount + seconds;
                                // For example, rate 0.02, a carried EmitCount of 0.01 and a 0.05 s
                                // frame give time 0.06. Three particles come out with leftover
                                // times 0.04, 0.02 and 0, which are fractions 0.8, 0.4 and 0, so
                                // the first one emitted is the oldest.
                                while (time >= rate && layer.ParticlesCount < particleLimit)
                                {
                                    time -= rate;
                                    // The slot at ParticlesCount is written here but only counted
                                    // once the particle survives the checks below.
                                    InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], time * inverseSeconds);

                                    // Aims the newborn at keyframe 1 from its initial values. When
                                    // it returns false it changes nothing, and index 0 is then
                                    // tested by ProcessLifeTime.
                                    NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                    // The new particle is aged by its leftover time. If that passes
                                    // a keyframe, it moves on to its next keyframe as a live
                                    // particle does, and it is not counted only when NextKeyFrame
                                    // ends it.
                                    bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, time);
                                    while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                        kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                    if (kept)
                                    {
                                        // The surviving newborn moves only by its leftover time,
                                        // not by the whole frame.
                                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], time);
                                        layer.ParticlesCount++;
                                    }

                                }
                                // Time still at or above rate here means the particle limit
                                // stopped the loop. The backlog is cut below one interval, so 0.07
                                // with rate 0.02 becomes 0.01, and no burst follows once room
                                // frees up.
                                if (time >= rate)
                                    time %= rate;

                                emitterContext.EmitCount = time;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex names the keyframe being approached, so the span ends at that keyframe's
        /// StartTimePercent of the lifetime; LifeTime 2 and StartTimePercent 0.5 end it at 1
        /// second. Passing 0 only re-tests the boundary.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle5685256* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// No physics parameters are derived for this particle type, so the context holds only the
        /// ElapsedTime that Update sets.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
        }

        /// <summary>
        /// Applies the per-second deltas from NextKeyFrame linearly over timeInSeconds, advances
        /// the texture frame at FrameSpeed, and moves the particle by its velocity.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5685256* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // RenderSizeX is refreshed as a copy of SizeX after each step.
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;

            particle->Frame += timeInSeconds * particle->FrameSpeed;

            // Other
            Vector2D accel = Vector2D.Zero;

            {
                // accel stays zero in this updater, so the velocity is constant and the particle
                // travels in a straight line from its starting offset.
                particle->Direction.X += accel.X * timeInSeconds;
                particle->Direction.Y += accel.Y * timeInSeconds;
            }

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // Rebuilt from the fixed emit point plus the moved offset, as in InitParticle.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves KeyFrameIndex on by one. For each attribute the current keyframe flags, it sets a
        /// per-second delta that brings the attribute from its present value to the next keyframe's
        /// value plus variance just as that keyframe starts; unflagged attributes get a zero delta
        /// and hold. Returns false, changing nothing, when there is no keyframe to move to.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5685256* particle)
        {
            // At the last keyframe the particle dies unless Loopback is set and it has a lifetime;
            // looping restarts the age at 0, so it replays from keyframe 0 toward keyframe 1 using
            // its current values as the start.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // Flags come from the keyframe being left, not from the one being approached.
            ParticlesFlags flags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float duration, temp, temp2, temp3, temp4;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // duration is the reciprocal of the time left in the new span. LifeTime 2, a next
            // StartTimePercent of 0.5 and age 0.2 give 1/(1.0-0.2) = 1.25, so a red channel going
            // from 0 to 1 gets DeltaColorR 1.25 per second.
            duration = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                temp2 = nextKeyFrame.Color.R;
                particle->DeltaColorR = (temp2 + nextKeyFrame.ColorVariance.R * temp - particle->ColorR) * duration;
            }
            else
                particle->DeltaColorR = 0;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                temp3 = nextKeyFrame.Color.G;
                particle->DeltaColorG = (temp3 + nextKeyFrame.ColorVariance.G * temp - particle->ColorG) * duration;
            }
            else
                particle->DeltaColorG = 0;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                temp4 = nextKeyFrame.Color.A;
                particle->DeltaColorA = (temp4 + nextKeyFrame.ColorVariance.A * temp - particle->ColorA) * duration;
            }
            else
                particle->DeltaColorA = 0;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * temp - particle->SizeX) * duration;
            }
            else
                particle->DeltaSizeX = 0;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * temp - particle->Rotate) * duration;
            }
            else
                particle->DeltaRotate = 0;

            // This draw is taken whether or not the Frame flag is set, and both branches below use
            // it.
            temp = 1 - random.NextFloat() * 2;

            if ((flags & ParticlesFlags.Frame) != 0)
            {
                // With the Frame flag, FrameSpeed is set to reach the next keyframe's frame by its
                // start; without it, a fresh speed is drawn from the emitter.
                particle->FrameSpeed = (nextKeyFrame.Frame + nextKeyFrame.FrameVariance * temp - particle->Frame) * duration;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;

            return true;
        }
    }

    /// <summary>
    /// Runs the same aging, removal and emission cycle for Particle1491016. It has no texture frame
    /// animation and adds radial, tangential and gravity acceleration in StepParticle.
    /// </summary>
    public class LayerUpdater1491192 : LayerUpdater
    {
        /// <summary>
        /// Byte size of one Particle1491016, the stride Update uses over ParticlesData.
        /// </summary>
        public override unsafe int ParticleSize => sizeof(Particle1491016);

        /// <summary>
        /// Same setup as the other updater's InitParticle, plus per-particle radial and tangential
        /// acceleration; no texture frame fields are set.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1491016* particle, float delta)
        {
            Vector2D vertex;
            ref Emitter emitter = ref layer.Emitter;
            float temp;

            // Init emitter
            temp = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
            // Init keyframes
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // Init position
            Vector2D currentEmitPosition = new Vector2D(
                emitterContext.PrevPosition.X - emitterContext.Position.X,
                emitterContext.PrevPosition.Y - emitterContext.Position.Y);
            currentEmitPosition.X *= delta;
            currentEmitPosition.Y *= delta;
            // delta again places the emit point between PrevPosition and Position by the leftover
            // share of the frame.
            particle->EmitPosition.X = emitterContext.Position.X + currentEmitPosition.X;
            particle->EmitPosition.Y = emitterContext.Position.Y + currentEmitPosition.Y;

            #region Render position
            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out vertex);
            float v;
            // x
            v = random.NextFloat();
            vertex.X += (v * 2 - 1) * emitter.PositionVariance.X;

            // center of rotation
            vertex.X += emitter.EmitterPosition.X - origin.X;


            // y
            v = random.NextFloat();
            vertex.Y += (v * 2 - 1) * emitter.PositionVariance.Y;

            // center of rotation
            vertex.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the 2x2 part of the transform is applied, so Position is an offset about origin
            // and is later used as the direction for radial acceleration.
            particle->Position.X = transform.A * vertex.X + transform.B * vertex.Y;
            particle->Position.Y = transform.C * vertex.X + transform.D * vertex.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
            #endregion

            // Init Angle
            temp = 1 - random.NextFloat() * 2;
            MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * temp), out float x, out float y);
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            // Init Speed
            temp = 1 - random.NextFloat() * 2;
            float speed = emitter.Speed + emitter.SpeedVariance * temp;
            particle->Direction.X *= speed;
            particle->Direction.Y *= speed;

            // Radial
            temp = 1 - random.NextFloat() * 2;
            // RadialAccel and TangentialAccel are drawn once here and stay fixed for the
            // particle's life; StepParticle applies them along and across the particle's offset
            // from its emit point.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;

            // Tangential
            temp = 1 - random.NextFloat() * 2;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;

            // Init colors
            temp = 1 - random.NextFloat() * 2;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;
            temp = 1 - random.NextFloat() * 2;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;
            temp = 1 - random.NextFloat() * 2;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp;

            // Init size
            temp = 1 - random.NextFloat() * 2;
            particle->SizeX = layer.KeyFrames[0].Size.X;
            particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;

            // Init rotation
            temp = 1 - random.NextFloat() * 2;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * temp;

        }

        /// <summary>
        /// Follows the same steps as LayerUpdater5685304.Update. Here TransformPhysicsParameters
        /// fills the gravity that StepParticle reads, so it runs before any particle is stepped.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float seconds = frameTime * 0.001f;
            float inverseSeconds = 1.0f / seconds;
            layer.ElapsedTime += seconds;

            fixed (byte* dataBytes = layer.ParticlesData)
            {
                Particle1491016* particles = (Particle1491016*)dataBytes;

                // Transform physics parameters
                PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
                physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;

                TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsEnvironmentContext);

                // Update particles
                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particles[i], layer.KeyFrames, seconds))
                    {
                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[i], seconds);
                    }
                    else if (NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
                    {
                        // As in the other updater, the frame time is taken back before i steps
                        // back, so the retry tests the new keyframe span without aging the
                        // particle twice.
                        particles[i].ElapsedTime -= seconds;
                        i--;
                    }
                    else
                    {
                        // Kick last particle
                        layer.ParticlesCount--;
                        // Swap removal: the last live particle fills slot i and is processed next.
                        particles[i] = particles[layer.ParticlesCount];
                        i--;
                    }
                }

                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                // Capped at layer.Capacity so new particles are only written below Capacity.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }

                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                {
                    float rate = emitterEnvironment.EmissionRate;
                    if (rate > 0)
                    {
                        for (int i = 0; i < layer.EmittersCount; i++)
                        {
                            ref EmitterContext emitterContext = ref emitterContexts[i];

                            float elapsedTime = emitterContext.ElapsedTime += seconds;
                            // A context that failed its probability roll never emits over time.
                            if (elapsedTime < 0) continue;
                            if (emitterEnvironment.Duration == -1 || elapsedTime <= emitterEnvironment.Duration)
                            {
                                // Process emit control
                                if (emitterEnvironment.StartEmitTimePercent != 0 ||
                                    emitterEnvironment.EndEmitTimePercent != 1)
                                {
                                    // Time control
                                    float forbiddenStart = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                                    float forbiddenEnd = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                                    if (emitterContext.ElapsedTime < forbiddenStart || emitterContext.ElapsedTime > forbiddenEnd)
                                        continue;
                                }

                                // EmitCount carries leftover time from earlier frames into this
                                // count of intervals.
                                float time = emitterContext.EmitCount + seconds;
                                while (time >= rate && layer.ParticlesCount < particleLimit)
                                {
                                    time -= rate;
                                    InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], time * inverseSeconds);

                                    NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
                                    // Leftover time ages the newborn once; moves to later
                                    // keyframes after that add no time.
                                    bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, time);
                                    while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
                                        kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
                                    if (kept)
                                    {
                                        StepParticle(layer.PhysicsEnvironment, physicsEnvironmentContext, &particles[layer.ParticlesCount], time);
                                        layer.ParticlesCount++;
                                    }

                                }
                                // Only reached with time at or above rate when the particle limit
                                // stopped emission; the backlog is cut below one interval.
                                if (time >= rate)
                                    time %= rate;

                                emitterContext.EmitCount = time;
                            }
                        }
                    }
                }
            }
        }

        protected unsafe bool ProcessLifeTime(Particle1491016* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            // True while the age is before the start of the keyframe being approached.
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }


        /// <summary>
        /// Combines the layer scale with PhysicsEnvironment.Gravity through Vector2D.Multiply into
        /// context-&gt;Gravity. StepParticle adds that value every step, so this must run before
        /// the particle loop.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D scaleValue = scale;
            Vector2D gravity = environment.Gravity;
            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
        }

        /// <summary>
        /// Applies the deltas like the other updater, without a frame advance. The acceleration is
        /// rebuilt every step from the particle's current offset, so the radial and tangential
        /// pushes turn as the particle moves.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1491016* particle, float timeInSeconds)
        {

            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;

            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            particle->RenderSizeX = particle->SizeX;

            particle->Rotate += particle->DeltaRotate * timeInSeconds;


            // Other
            Vector2D accel = Vector2D.Zero;

            // A zero offset, such as a particle sitting right at its emit point, has no direction
            // to normalize, so only gravity acts on it.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D radial = default;
                Vector2D tangential;

                Vector2D.Normalize(in particle->Position, out radial);
                // The tangent is radial turned by -90 degrees; radial (1,0) gives (0,-1).
                tangential = new Vector2D(radial.Y, -radial.X);
                // Positive RadialAccel pushes away from the emit point and negative pulls toward
                // it.
                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;
                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            // Gravity is added the same way at every position.
            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            {
                // Velocity is updated before position, so the position step already uses the new
                // velocity.
                particle->Direction.X += accel.X * timeInSeconds;
                particle->Direction.Y += accel.Y * timeInSeconds;
            }

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Uses the same keyframe rule as LayerUpdater5685304, but only color, size and rotation
        /// get deltas. With no frame handling, it takes one fewer random draw per call for the same
        /// flags.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1491016* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // Without Loopback, with fewer than two keyframes, or with a lifetime at or below
                // zero, a particle at the last keyframe ends here.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 currentKeyFrame = ref keyframes[particle->KeyFrameIndex];
            ParticlesFlags flags = currentKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            float duration, temp, temp2, temp3, temp4;
            ref KeyFrame2 nextKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // LifeTime 3, a next StartTimePercent of 1 and age 1.5 give 1/1.5, so a size going
            // from 4 to 1 gets DeltaSizeX -2 per second.
            duration = 1 / (nextKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((flags & ParticlesFlags.ColorR) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                temp2 = nextKeyFrame.Color.R;
                particle->DeltaColorR = (temp2 + nextKeyFrame.ColorVariance.R * temp - particle->ColorR) * duration;
            }
            else
                particle->DeltaColorR = 0;

            if ((flags & ParticlesFlags.ColorG) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                temp3 = nextKeyFrame.Color.G;
                particle->DeltaColorG = (temp3 + nextKeyFrame.ColorVariance.G * temp - particle->ColorG) * duration;
            }
            else
                particle->DeltaColorG = 0;

            if ((flags & ParticlesFlags.ColorA) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                temp4 = nextKeyFrame.Color.A;
                particle->DeltaColorA = (temp4 + nextKeyFrame.ColorVariance.A * temp - particle->ColorA) * duration;
            }
            else
                particle->DeltaColorA = 0;

            if ((flags & ParticlesFlags.SizeX) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * temp - particle->SizeX) * duration;
            }
            else
                particle->DeltaSizeX = 0;

            if ((flags & ParticlesFlags.Rotate) != 0)
            {
                temp = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * temp - particle->Rotate) * duration;
            }
            else
                particle->DeltaRotate = 0;

            return true;
        }
    }
}
