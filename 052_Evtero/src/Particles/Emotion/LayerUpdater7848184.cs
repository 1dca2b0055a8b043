/*
 * Runs one layer of a keyframed particle effect whose particles also move: besides lifetime, color
 * and rotation, each holds a velocity, radial and tangential accelerations, a two-axis size and an
 * animation frame with its own speed. Update ages and steps the live particles, moves them to
 * their next keyframe or removes them when a keyframe ends, then lets each emitter context spawn
 * particles at a fixed interval up to the particle limit. TransformPhysicsParameters scales
 * gravity once per call into a stack-allocated context that StepParticle reads for every particle.
 * Keyframe changes set per-second deltas for color, size and rotation, while position is
 * integrated from velocity and acceleration at each step.
 */
using System;
using System.Runtime.CompilerServices;

using Evtero.Particles;
using Evtero.Particles.Emotion;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public class LayerUpdater7848184 : LayerUpdater
    {
        /// <summary>
        /// The byte size of one Particle7848008 record, which is the layout Update reads
        /// ParticlesData as.
        /// </summary>
        public override unsafe int ParticleSize { get => sizeof(Particle7848008); }

        /// <summary>
        /// Fills the record at particle with a new particle. delta is the spawn's leftover time as
        /// a fraction of the frame, and it places EmitPosition that far from the emitter's current
        /// position back toward its previous one.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7848008* particle, float delta)
        {
            Vector2D positionRandom = default, particlePos;

            ref Emitter emitter = ref layer.Emitter;

            // Each random draw r becomes 1 - 2r, a signed factor on that value's variance: r =
            // 0.75 gives -0.5.
            float variance = 1f - random.NextFloat() * 2f;

            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;

            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            Vector2D emitDelta = Vector2D.Zero;
            // With Position (0, 8), PrevPosition (0, 0) and delta 0.5, EmitPosition becomes (0,
            // 4).
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitDelta);
            Vector2D.Multiply(in emitDelta, delta, out emitDelta);
            Vector2D.Add(in emitterContext.Position, in emitDelta, out particle->EmitPosition);

            layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out particlePos);

            positionRandom.X = random.NextFloat();
            // Adds jitter of up to PositionVariance either way plus the emitter's offset from
            // origin, before the transform.
            particlePos.X += (positionRandom.X * 2f - 1f) * emitter.PositionVariance.X;
            particlePos.X += emitter.EmitterPosition.X - origin.X;

            positionRandom.Y = random.NextFloat();
            particlePos.Y += (positionRandom.Y * 2f - 1f) * emitter.PositionVariance.Y;
            particlePos.Y += emitter.EmitterPosition.Y - origin.Y;

            // Applies only the 2x2 linear part of transform; the world offset comes back in
            // through EmitPosition when RenderPosition is summed.
            particle->Position.X = transform.A * particlePos.X + transform.B * particlePos.Y;
            particle->Position.Y = transform.C * particlePos.X + transform.D * particlePos.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            float bearing;

            //direction
            variance = 1f - random.NextFloat() * 2f;
            // Bearing is in degrees: Angle 90 with AngleVariance 10 and factor -0.5 gives 85.
            bearing = emitter.Angle + emitter.AngleVariance * variance;

            float x, y;

            // CosSin of the bearing in radians gives the direction components x and y.
            MathHelper.CosSin(MathHelper.ToRadians(bearing), out x, out y);

            // The direction goes through the same matrix as the position, so a rotated or mirrored
            // transform turns the launch direction with it.
            particle->Direction.X = transform.A * x + transform.B * y;
            particle->Direction.Y = transform.C * x + transform.D * y;

            variance = 1f - random.NextFloat() * 2f;
            // Multiplying after the transform means any scale in the matrix also scales the launch
            // speed: Speed 50 under an identity matrix gives a velocity of length 50.
            float mag = emitter.Speed + emitter.SpeedVariance * variance;

            particle->Direction.X *= mag;
            particle->Direction.Y *= mag;

            variance = 1f - random.NextFloat() * 2f;
            // Radial and tangential accelerations are rolled once here and stay fixed;
            // StepParticle turns them into vectors each step.
            particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

            // color

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorR = layer.KeyFrames[0].Color.R;
            particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorG = layer.KeyFrames[0].Color.G;
            particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorB = layer.KeyFrames[0].Color.B;
            particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->ColorA = layer.KeyFrames[0].Color.A;
            particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

            // size
            variance = 1f - random.NextFloat() * 2f;
            // SizeX and SizeY draw separate variances, so the two axes vary apart.
            particle->SizeX = layer.KeyFrames[0].Size.X + layer.KeyFrames[0].SizeVariance.X * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->SizeY = layer.KeyFrames[0].Size.Y + layer.KeyFrames[0].SizeVariance.Y * variance;

            // rotate
            variance = 1f - random.NextFloat() * 2f;
            particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * variance;

            // frame
            variance = 1f - random.NextFloat() * 2f;
            // Start frame and FrameSpeed are rolled here; NextKeyFrame may replace FrameSpeed.
            particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

            variance = 1f - random.NextFloat() * 2f;
            particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
        }

        /// <summary>
        /// Advances the layer by frameTime milliseconds: live particles are stepped first, then new
        /// ones are spawned and stepped only by their own leftover age.
        /// </summary>
        public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            // 20 ms gives time 0.02 s and rtime 50.
            float time = frameTime * 0.001f;
            float rtime = 1f / time;
            
            layer.ElapsedTime += time;

            fixed (byte* dataPtr = layer.ParticlesData)
            {
                Particle7848008* particle = (Particle7848008*)dataPtr;

                PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
                context->ElapsedTime = layer.ElapsedTime;

                // Gravity is scaled once here and shared by every StepParticle call below.
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);

                for (int i = 0; i < layer.ParticlesCount; i++)
                {
                    if (ProcessLifeTime(&particle[i], layer.KeyFrames, time))
                        StepParticle(in layer.PhysicsEnvironment, context, &particle[i], time);
                    else
                    {
                        // False means the particle ended its last keyframe without a loop, so it
                        // is removed.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[i]))
                        {
                            // The last live record fills slot i and the count shrinks, so particle
                            // order is not kept.
                            layer.ParticlesCount--;
                            particle[i] = particle[layer.ParticlesCount];
                        }
                        else
                        {
                            // Takes back the time just added, so the retry through i-- adds it
                            // only once against the new keyframe.
                            particle[i].ElapsedTime -= time;
                        }
                        // Slot i is looked at again, so the swapped-in particle is also aged this
                        // frame.
                        i--;
                    }
                }

                // Prepare runs once per call, before any Emit in InitParticle.
                layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

                EmitterContext[] emitterContexts = layer.EmitterContexts;
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

                // The particle limit is clamped to Capacity.
                if (particleLimit > layer.Capacity)
                    particleLimit = layer.Capacity;

                ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
                // Each spawn uses up rate seconds of banked time, so 0.05 gives 20 particles per
                // second.
                float rate = environment.EmissionRate;

                if (rate > 0)
                {
                    for (int j = 0; j < layer.EmittersCount; j++)
                    {
                        ref EmitterContext emitter = ref emitterContexts[j];

                        // A negative age is the marker for a context that does not emit; the age
                        // still grows by time each call.
                        float elapsedTime = emitter.ElapsedTime = emitter.ElapsedTime + time;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0) continue;

                        if (environment.Duration == -1f || elapsedTime <= environment.Duration)
                        {
                            // The window is a share of the context's LifeTime, and defaults of 0
                            // and 1 skip this check; outside the window EmitCount is left
                            // untouched.
                            if (environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1)
                            {
                                float startEmitDT = environment.StartEmitTimePercent * emitter.LifeTime;
                                float endEmitDT = environment.EndEmitTimePercent * emitter.LifeTime;

                                if (emitter.ElapsedTime < startEmitDT || emitter.ElapsedTime > endEmitDT)
                                    continue;
                            }

                            // Banked 0.04 plus time 0.02 gives 0.06; with rate 0.05 one particle
                            // spawns aged 0.01 and 0.01 is kept.
                            var emitCnt = emitter.EmitCount + time;

                            while (emitCnt >= rate && layer.ParticlesCount < particleLimit)
                            {
                                emitCnt -= rate;

                                // The spawn's age over the frame length, 0.01 * 50 = 0.5 in that
                                // example, sets how far back along the emitter's path it starts.
                                InitParticle(random, layer, ref emitter, in origin, in transform, &particle[layer.ParticlesCount], emitCnt * rtime);

                                // Sets the deltas toward keyframe 1 from the start values; the
                                // return value is ignored because a lone keyframe simply stays
                                // current.
                                NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

                                // A particle whose age already passes a keyframe end moves on
                                // to its next keyframe as a live particle does, and it is not
                                // counted only when NextKeyFrame ends it.
                                bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, emitCnt);
                                while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
                                    kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
                                if (kept)
                                {
                                    // Steps the new particle only by its own age, so its velocity
                                    // and gravity act for that part of the frame.
                                    StepParticle(in layer.PhysicsEnvironment, context, &particle[layer.ParticlesCount], emitCnt);

                                    layer.ParticlesCount++;
                                }
                            }

                            // Reached with emitCnt at or above rate only when the limit stopped
                            // the loop; the modulo keeps less than one interval so no backlog is
                            // spawned at once later.
                            if (emitCnt >= rate)
                                emitCnt %= rate;

                            emitter.EmitCount = emitCnt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyFrameIndex is the target keyframe; the age is compared with that keyframe's
        /// StartTimePercent times LifeTime.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle7848008* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;

            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Multiplies the layer's gravity by scale and stores the result in the shared context.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D scaleValue = scale;
            Vector2D gravity = environment.Gravity;

            Vector2D.Multiply(in scaleValue, in gravity, out context->Gravity);
        }

        /// <summary>
        /// Color, size and rotation move by their per-second deltas, and Frame moves by FrameSpeed;
        /// RenderSizeX and RenderSizeY copy the stepped sizes.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext *context, Particle7848008* particle, float timeInSeconds)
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

            // if p != zero
            Vector2D accel = Vector2D.Zero;
            Vector2D radial = default;
            // Radial and tangential pushes need a direction from the emit point, so a particle
            // exactly at its emit point gets only gravity and avoids normalizing a zero vector.
            if (particle->Position.X != 0 || particle->Position.Y != 0)
            {
                Vector2D.Normalize(in particle->Position, out radial);

                // Perpendicular to radial: Position (3, 4) gives radial (0.6, 0.8) and tangential
                // (0.8, -0.6), and RadialAccel 10 then gives (6, 8).
                Vector2D tangential = new Vector2D(radial.Y, -radial.X);

                radial.X *= particle->RadialAccel;
                radial.Y *= particle->RadialAccel;

                tangential.X *= particle->TangentialAccel;
                tangential.Y *= particle->TangentialAccel;

                accel.X = radial.X + tangential.X;
                accel.Y = radial.Y + tangential.Y;
            }

            accel.X += context->Gravity.X;
            accel.Y += context->Gravity.Y;

            // Velocity is updated before position, so this step's acceleration already moves the
            // particle in this same step.
            particle->Direction.X += accel.X * timeInSeconds;
            particle->Direction.Y += accel.Y * timeInSeconds;

            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;

            // RenderPosition is the emit point plus the integrated offset.
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second deltas that reach that
        /// keyframe's values at its start time. It returns false at the last keyframe unless
        /// Loopback resets the particle to keyframe 0 with its age cleared, which needs two or more
        /// keyframes and a lifetime.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7848008* particle)
        {
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                    return false;

                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            // The flags come from the keyframe being left, so a flag on keyframe k makes that
            // value move between k and k + 1.
            ref KeyFrame2 ref_keyframe = ref keyframes[particle->KeyFrameIndex];

            ParticlesFlags propFlags = ref_keyframe.UpdateFlags;

            particle->KeyFrameIndex++;

            ref KeyFrame2 keyframe = ref keyframes[particle->KeyFrameIndex];

            float variance;
            // With StartTimePercent 0.75, LifeTime 4 and age 1, the target is 3 s, leaving 2 s, so
            // rdt is 0.5.
            float rdt = 1f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

            // Each flagged value gets (target plus variance minus current) times rdt; an unset
            // flag sets its delta to 0 and skips its random draw.
            if ((propFlags & ParticlesFlags.ColorR) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float xDeltaColorRed = keyframe.Color.R;
                particle->DeltaColorR = (xDeltaColorRed + keyframe.ColorVariance.R * variance
                    - particle->ColorR) * rdt;
            }
            else
                particle->DeltaColorR = 0;

            if ((propFlags & ParticlesFlags.ColorG) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float xDeltaColorGreen = keyframe.Color.G;
                particle->DeltaColorG = (xDeltaColorGreen + keyframe.ColorVariance.G * variance
                    - particle->ColorG) * rdt;
            }
            else
                particle->DeltaColorG = 0;

            if ((propFlags & ParticlesFlags.ColorB) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float xDeltaColorBlue = keyframe.Color.B;
                particle->DeltaColorB = (xDeltaColorBlue + keyframe.ColorVariance.B * variance
                    - particle->ColorB) * rdt;
            }
            else
                particle->DeltaColorB = 0;

            if ((propFlags & ParticlesFlags.ColorA) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                float xDeltaColorAlpha = keyframe.Color.A;
                // calculate
                particle->DeltaColorA = (xDeltaColorAlpha + keyframe.ColorVariance.A * variance
                    - particle->ColorA) * rdt;
            }
            else
                particle->DeltaColorA = 0;

            // size
            if ((propFlags & ParticlesFlags.SizeX) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                // calculate
                particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * variance
                    - particle->SizeX) * rdt;
            }
            else
                particle->DeltaSizeX = 0;

            if ((propFlags & ParticlesFlags.SizeY) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                // calculate
                particle->DeltaSizeY = (keyframe.Size.Y + keyframe.SizeVariance.Y * variance
                    - particle->SizeY) * rdt;
            }
            else
                particle->DeltaSizeY = 0;

            // rotate
            if ((propFlags & ParticlesFlags.Rotate) != 0)
            {
                variance = 1f - random.NextFloat() * 2f;
                particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * variance
                    - particle->Rotate) * rdt;
            }
            else
                particle->DeltaRotate = 0;

            // This draw happens whatever the flags are, and both frame branches below use it.
            variance = 1f - random.NextFloat() * 2f;

            // frame
            if ((propFlags & ParticlesFlags.Frame) != 0)
            {
                // Frame 0 moving to frame 8 with 2 s left gives FrameSpeed 4 frames per second.
                particle->FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * variance
                    - particle->Frame) * rdt;
            }
            else
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;

            return true;
        }
    }
}
