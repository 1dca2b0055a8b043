/*
 * Advances one particle layer by one frame: it ages and moves the live particles, moves them from
 * keyframe to keyframe, removes the dead ones and emits new ones. Particles are raw Particle
 * structs packed in the layer's byte buffer, which Update pins while it runs. InitParticle sets a
 * newborn's starting state. NextKeyFrame sets per-second rates toward the next keyframe,
 * ProcessLifeTime ages a particle and tells whether its current span is over, and StepParticle
 * applies the rates and forces. A birth layer keeps an emitter context per live particle, matched
 * by index, and a death layer gets a new context where a particle dies. The ParticlesFlags given
 * at construction decide which optional attributes and forces are computed.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Layer updater whose behaviour is chosen per instance by a flag set rather than by
    /// subclassing; every step tests _flags before it computes an optional attribute or force.
    /// </summary>
    public class UniversalLayerUpdater : LayerUpdater
    {
        /// <summary>
        /// Fixed at construction. A cleared bit leaves the attribute at the default InitParticle
        /// writes: white color, unit size, zero rotation, frame, direction and acceleration.
        /// </summary>
        private readonly ParticlesFlags _flags;

        public UniversalLayerUpdater(ParticlesFlags flags)
        {
            _flags = flags;
        }

        /// <summary>
        /// Stride of one particle slot in layer.ParticlesData; Update reinterprets that byte array
        /// as a Particle array with this element size.
        /// </summary>
        public unsafe override int ParticleSize
        {
            get
            {
                return sizeof(Particle);
            }
        }

        /// <summary>
        /// Writes a complete starting state into the slot at particle: lifetime, emit and relative
        /// positions, direction and speed, acceleration, color, size, rotation and frame, each with
        /// its own random variance. delta is the fraction of the frame to step back along the
        /// emitter's path, so particles emitted within one frame are spread along it.
        /// </summary>
        protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle* particle, float delta)
        {
            // Holds the two uniform draws used for the position jitter; the color-mask lookup
            // reuses them, so the mask pixel follows the jittered spawn position.
            Vector2D vec0 = default;

            ref Emitter emitter = ref layer.Emitter;

            // The slot may still hold a removed particle's data after swap-removal, so every field
            // the flagged branches below may skip is reset first.
            particle->Direction = Vector2D.Zero;
            particle->RadialAccel = 0;
            particle->TangentialAccel = 0;
            particle->ColorR = 1;
            particle->ColorG = 1;
            particle->ColorB = 1;
            particle->ColorA = 1;
            particle->ColorMaskR = 1;
            particle->ColorMaskG = 1;
            particle->ColorMaskB = 1;
            particle->ColorMaskA = 1;
            particle->Rotate = 0;
            particle->SizeX = 1;
            particle->SizeY = 1;
            particle->Frame = 0;
            particle->KeyFrameIndex = 0;
            particle->ElapsedTime = 0;

            // 1 - 2r turns a draw r in [0,1] into a factor in [-1,1]. For example, r = 0.25 gives
            // 0.5, and with LifeTime 2 and LifeTimeVariance 1 the lifetime becomes 2.5.
            float var = 1 - random.NextFloat() * 2;
            particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * var;

            // EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
            // PrevPosition (0,0) and delta 0.25 the particle starts at (7.5,0); delta 0 puts it at
            // the current position.
            Vector2D prevDelta = new Vector2D();
            Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevDelta);
            Vector2D.Multiply(in prevDelta, delta, out prevDelta);
            Vector2D.Add(in emitterContext.Position, in prevDelta, out particle->EmitPosition);

            // The emitter function gives the shape-dependent offset of this particle from the emit
            // point, before jitter and transform.
            layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D posDelta);

            vec0.X = random.NextFloat();

            // Jitter is uniform in [-PositionVariance, +PositionVariance] per axis; the emitter's
            // own position is then added relative to origin.
            posDelta.X += (vec0.X * 2 - 1) * emitter.PositionVariance.X;
            posDelta.X += emitter.EmitterPosition.X - origin.X;

            vec0.Y = random.NextFloat();

            posDelta.Y += (vec0.Y * 2 - 1) * emitter.PositionVariance.Y;
            posDelta.Y += emitter.EmitterPosition.Y - origin.Y;

            // Only the linear part of transform (A B / C D) is applied. Position stays relative to
            // EmitPosition, and the render position is their sum.
            particle->Position.X = transform.A * posDelta.X + transform.B * posDelta.Y;
            particle->Position.Y = transform.C * posDelta.X + transform.D * posDelta.Y;

            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            ColorF colorMask;
            if ((_flags & ParticlesFlags.Direction) != 0)
            {
                // With Angle set, the direction is a unit vector at Angle ± AngleVariance degrees,
                // rotated by the same transform as the position.
                if ((_flags & ParticlesFlags.Angle) != 0)
                {
                    var = 1 - random.NextFloat() * 2;
                    MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * var), out float cos, out float sin);
                    particle->Direction.X = transform.A * cos + transform.B * sin;
                    particle->Direction.Y = transform.C * cos + transform.D * sin;
                }
                else
                {
                    // Without Angle, the particle heads away from DirectionOrigin's negation along
                    // its untransformed offset. A zero offset is left as zero instead of being
                    // normalized, so such a particle starts with no direction.
                    posDelta.X += emitter.DirectionOrigin.X;
                    posDelta.Y += emitter.DirectionOrigin.Y;
                    if (posDelta.X != 0 || posDelta.Y != 0)
                    {
                        Vector2D.Normalize(in posDelta, out posDelta);
                    }
                    particle->Direction.X = transform.A * posDelta.X + transform.B * posDelta.Y;
                    particle->Direction.Y = transform.C * posDelta.X + transform.D * posDelta.Y;
                }
                // Without Speed the direction keeps the length it got above (unit before
                // transform), which then acts as the speed.
                if ((_flags & ParticlesFlags.Speed) != 0)
                {
                    var = 1 - random.NextFloat() * 2;
                    float speed = emitter.Speed + emitter.SpeedVariance * var;
                    particle->Direction.X *= speed;
                    particle->Direction.Y *= speed;
                }
                if ((_flags & ParticlesFlags.Acceleration) != 0)
                {
                    var = 1 - random.NextFloat() * 2;
                    particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * var;
                    var = 1 - random.NextFloat() * 2;
                    particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * var;
                }
                // Adds a share of the parent emitter's velocity; SpeedInheritance 0 ignores the
                // parent.
                if ((_flags & ParticlesFlags.SpeedInheritance) != 0)
                {
                    particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
                    particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
                }
            }
            // White mask so the color channels below are unchanged when ColorMask is off.
            colorMask = ColorF.White;
            if ((_flags & ParticlesFlags.ColorMask) != 0)
            {
                // Maps each draw in [0,1] to a pixel index 0..size-1; with Width 5 and vec0.X 0.6
                // the column is (int)2.4 = 2.
                int colorMaskImageIndexX = (int)(vec0.X * (emitter.ColorMaskImageSize.Width - 1));
                int colorMaskImageIndexY = (int)(vec0.Y * (emitter.ColorMaskImageSize.Height - 1));

                // The mask image is read as row-major 32-bit pixels with a row stride of Width
                // pixels.
                uint* colorMaskImageAddr = (uint*)(IntPtr)emitter.ColorMaskImage;
                colorMaskImageAddr += colorMaskImageIndexX + colorMaskImageIndexY * emitter.ColorMaskImageSize.Width;

                Color srcColorMask;

                srcColorMask.Argb = *colorMaskImageAddr;

                // Scales each byte channel into [0,1].
                colorMask.R = srcColorMask.R * (1 / 255f);
                colorMask.G = srcColorMask.G * (1 / 255f);
                colorMask.B = srcColorMask.B * (1 / 255f);
                colorMask.A = srcColorMask.A * (1 / 255f);
            }
            // Each channel starts from keyframe 0 times the mask, is blended with the parent's
            // color by ColorInheritance, then gets the variance added. Color 0.8 with mask 0.5
            // gives 0.4; with inheritance 0.25 and parent 1 it becomes 0.4*0.75 + 0.25 = 0.55. The
            // mask is stored so that NextKeyFrame applies it to later keyframe colors too.
            if ((_flags & ParticlesFlags.ColorR) != 0)
            {
                var = 1 - random.NextFloat() * 2;
                particle->ColorR = layer.KeyFrames[0].Color.R;
                particle->ColorMaskR = colorMask.R;
                particle->ColorR *= colorMask.R;
                if ((_flags & ParticlesFlags.ColorInheritance) != 0)
                {
                    particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
                }
                particle->ColorR += layer.KeyFrames[0].ColorVariance.R * var;
            }
            if ((_flags & ParticlesFlags.ColorG) != 0)
            {
                var = 1 - random.NextFloat() * 2;
                particle->ColorG = layer.KeyFrames[0].Color.G;
                particle->ColorMaskG = colorMask.G;
                particle->ColorG *= colorMask.G;
                if ((_flags & ParticlesFlags.ColorInheritance) != 0)
                {
                    particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
                }
                particle->ColorG += layer.KeyFrames[0].ColorVariance.G * var;
            }
            if ((_flags & ParticlesFlags.ColorB) != 0)
            {
                var = 1 - random.NextFloat() * 2;
                particle->ColorB = layer.KeyFrames[0].Color.B;
                particle->ColorMaskB = colorMask.B;
                particle->ColorB *= colorMask.B;
                if ((_flags & ParticlesFlags.ColorInheritance) != 0)
                {
                    particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
                }
                particle->ColorB += layer.KeyFrames[0].ColorVariance.B * var;
            }
            if ((_flags & ParticlesFlags.ColorA) != 0)
            {
                var = 1 - random.NextFloat() * 2;
                particle->ColorA = layer.KeyFrames[0].Color.A;
                particle->ColorMaskA = colorMask.A;
                particle->ColorA *= colorMask.A;
                if ((_flags & ParticlesFlags.ColorInheritance) != 0)
                {
                    particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
                }
                particle->ColorA += layer.KeyFrames[0].ColorVariance.A * var;
            }
            // Size follows the color pattern without a mask: keyframe 0 size, optional blend with
            // the parent's size, then variance.
            if ((_flags & ParticlesFlags.SizeX) != 0)
            {
                var = 1 - random.NextFloat() * 2;
                particle->SizeX = layer.KeyFrames[0].Size.X;
                if ((_flags & ParticlesFlags.SizeInheritance) != 0)
                {
                    particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
                }
                particle->SizeX += layer.KeyFrames[0].SizeVariance.X * var;
            }
            if ((_flags & ParticlesFlags.SizeY) != 0)
            {
                var = 1 - random.NextFloat() * 2;
                particle->SizeY = layer.KeyFrames[0].Size.Y;
                if ((_flags & ParticlesFlags.SizeInheritance) != 0)
                {
                    particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
                }
                particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * var;
            }
            particle->RenderSizeX = particle->SizeX;
            // When SizeX is the only set bit of ParticlesFlags.Size, the particle is kept square
            // and its Y render size copies X.
            particle->RenderSizeY = (_flags & ParticlesFlags.Size) == ParticlesFlags.SizeX ? particle->SizeX : particle->SizeY;
            if ((_flags & ParticlesFlags.Rotate) != 0)
            {
                var = 1 - random.NextFloat() * 2;
                particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * var;
            }
            // Frame gets its start value and its own playback speed; without the flag FrameSpeed
            // is not written here.
            if ((_flags & ParticlesFlags.Frame) != 0)
            {
                var = 1 - random.NextFloat() * 2;
                particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * var;
                var = 1 - random.NextFloat() * 2;
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * var;
            }
        }

        /// <summary>
        /// Moves the particle to its next keyframe and sets per-second rates so each attribute
        /// flagged by the keyframe being left reaches the new keyframe's value, with fresh
        /// variance, at the moment ElapsedTime reaches that keyframe's start. Returns false when
        /// the particle should die.
        /// </summary>
        protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle* particle)
        {
            // On the last keyframe, the particle dies unless Loopback restarts it from keyframe 0
            // with its age reset. A particle with no lifetime dies even with Loopback.
            if (particle->KeyFrameIndex >= keyframes.Length - 1)
            {
                // A single-keyframe list also ends the particle here, since restarting at index 0
                // would leave no keyframe to advance to.
                if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
                {
                    return false;
                }
                particle->KeyFrameIndex = 0;
                particle->ElapsedTime = 0;
            }
            ref KeyFrame2 prevKeyFrame = ref keyframes[particle->KeyFrameIndex];
            // The keyframe being left, not the one being entered, decides which attributes change
            // during the coming span.
            ParticlesFlags updateFlags = prevKeyFrame.UpdateFlags;
            particle->KeyFrameIndex++;
            ref KeyFrame2 currKeyFrame = ref keyframes[particle->KeyFrameIndex];

            // Reciprocal of the time left until the new keyframe starts. With LifeTime 2,
            // StartTimePercent 0.5 and ElapsedTime 0.2 it is 1/0.8 = 1.25, so a color moving from
            // 0.2 to 1.2 changes by 1.25 per second and arrives after 0.8 s.
            float recipKeyTime = 1 / (currKeyFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
            if ((updateFlags & ParticlesFlags.ColorR) != 0)
            {
                float random1 = 1 - random.NextFloat() * 2;
                // The target color is multiplied by the mask stored at birth, so a masked particle
                // stays masked across keyframes.
                float currColorR = currKeyFrame.Color.R * particle->ColorMaskR;
                particle->DeltaColorR = (currColorR + currKeyFrame.ColorVariance.R * random1 - particle->ColorR) * recipKeyTime;
            }
            else
            {
                // A zero rate holds the channel at its current value for this span.
                particle->DeltaColorR = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorG) != 0)
            {
                float random1 = 1 - random.NextFloat() * 2;
                float currColorG = currKeyFrame.Color.G * particle->ColorMaskG;
                particle->DeltaColorG = (currColorG + currKeyFrame.ColorVariance.G * random1 - particle->ColorG) * recipKeyTime;
            }
            else
            {
                particle->DeltaColorG = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorB) != 0)
            {
                float random1 = 1 - random.NextFloat() * 2;
                float currColorB = currKeyFrame.Color.B * particle->ColorMaskB;
                particle->DeltaColorB = (currColorB + currKeyFrame.ColorVariance.B * random1 - particle->ColorB) * recipKeyTime;
            }
            else
            {
                particle->DeltaColorB = 0;
            }
            if ((updateFlags & ParticlesFlags.ColorA) != 0)
            {
                float random1 = 1 - random.NextFloat() * 2;
                float currColorA = currKeyFrame.Color.A * particle->ColorMaskA;
                particle->DeltaColorA = (currColorA + currKeyFrame.ColorVariance.A * random1 - particle->ColorA) * recipKeyTime;
            }
            else
            {
                particle->DeltaColorA = 0;
            }
            if ((updateFlags & ParticlesFlags.SizeX) != 0)
            {
                float random1 = 1 - random.NextFloat() * 2;
                particle->DeltaSizeX = (currKeyFrame.Size.X + currKeyFrame.SizeVariance.X * random1 - particle->SizeX) * recipKeyTime;
            }
            else
            {
                particle->DeltaSizeX = 0;
            }
            if ((updateFlags & ParticlesFlags.SizeY) != 0)
            {
                float random1 = 1 - random.NextFloat() * 2;
                particle->DeltaSizeY = (currKeyFrame.Size.Y + currKeyFrame.SizeVariance.Y * random1 - particle->SizeY) * recipKeyTime;
            }
            else
            {
                particle->DeltaSizeY = 0;
            }
            if ((updateFlags & ParticlesFlags.Rotate) != 0)
            {
                float random1 = 1 - random.NextFloat() * 2;
                particle->DeltaRotate = (currKeyFrame.Rotate + currKeyFrame.RotateVariance * random1 - particle->Rotate) * recipKeyTime;
            }
            else
            {
                particle->DeltaRotate = 0;
            }
            // Drawn in both branches, so the number of random draws per call does not depend on
            // the Frame flag.
            float frameRandom = 1 - random.NextFloat() * 2;
            if ((updateFlags & ParticlesFlags.Frame) != 0)
            {
                // With Frame set, FrameSpeed becomes the rate that reaches the keyframe's frame;
                // otherwise it is re-rolled from the emitter's speed and variance.
                particle->FrameSpeed = (currKeyFrame.Frame + currKeyFrame.FrameVariance * frameRandom - particle->Frame) * recipKeyTime;
            }
            else
            {
                particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * frameRandom;
            }
            return true;
        }

        /// <summary>
        /// Adds the frame time to the particle's age. Returns true while the age is still before
        /// the start of the keyframe it is heading to (StartTimePercent × LifeTime); for example,
        /// LifeTime 4 and start 0.25 end the span at 1 s.
        /// </summary>
        protected unsafe bool ProcessLifeTime(Particle* particle, KeyFrame2[] keyFrames, float timeInSeconds)
        {
            particle->ElapsedTime += timeInSeconds;
            return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
        }

        /// <summary>
        /// Scales gravity and wind per axis by the layer scale into the per-frame context, once per
        /// Update before any particle is stepped.
        /// </summary>
        protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
        {
            Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
            Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
        }

        /// <summary>
        /// Applies the keyframe rates, then semi-implicit Euler integration: forces change the
        /// velocity first and the new velocity moves Position. Blend, shape and turbulence offsets
        /// change only RenderPosition and RenderSize, which are rebuilt from Position and Size on
        /// every step, so these offsets do not pile up from frame to frame.
        /// </summary>
        protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle* particle, float timeInSeconds)
        {
            particle->ColorR += particle->DeltaColorR * timeInSeconds;
            particle->ColorG += particle->DeltaColorG * timeInSeconds;
            particle->ColorB += particle->DeltaColorB * timeInSeconds;
            particle->ColorA += particle->DeltaColorA * timeInSeconds;
            particle->SizeX += particle->DeltaSizeX * timeInSeconds;
            // The render size is reset from the base size each step so the previous frame's
            // turbulence offset is dropped.
            particle->RenderSizeX = particle->SizeX;
            particle->SizeY += particle->DeltaSizeY * timeInSeconds;
            particle->RenderSizeY = particle->SizeY;
            particle->Rotate += particle->DeltaRotate * timeInSeconds;
            particle->Frame += timeInSeconds * particle->FrameSpeed;
            Vector2D acceleration = Vector2D.Zero;
            Vector2D uvRadial = new Vector2D();
            if ((_flags & ParticlesFlags.Acceleration) != 0)
            {
                // Radial means away from the emit point, since Position is relative to it. At the
                // emit point itself no radial or tangential acceleration applies, because the
                // direction is undefined there.
                if (particle->Position.X != 0 || particle->Position.Y != 0)
                {
                    Vector2D.Normalize(in particle->Position, out uvRadial);
                    // (y, -x) turns the radial unit vector by -90°; radial (1,0) gives tangential
                    // (0,-1).
                    Vector2D uvTangential = new Vector2D(uvRadial.Y, -uvRadial.X);
                    uvRadial.X *= particle->RadialAccel;
                    uvRadial.Y *= particle->RadialAccel;
                    uvTangential.X *= particle->TangentialAccel;
                    uvTangential.Y *= particle->TangentialAccel;
                    acceleration.X = uvRadial.X + uvTangential.X;
                    acceleration.Y = uvRadial.Y + uvTangential.Y;
                }
            }
            if ((_flags & ParticlesFlags.Gravity) != 0)
            {
                acceleration.X += context->Gravity.X;
                acceleration.Y += context->Gravity.Y;
            }

            Vector2D acceleration2;
            if ((_flags & ParticlesFlags.Magnetic) != 0)
            {
                // Pull toward MagneticPoint, proportional to the distance from the particle's
                // absolute position. Unlike gravity and wind it is not scaled by the layer scale.
                acceleration2.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
                acceleration2.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
                Vector2D.Add(in acceleration, in acceleration2, out acceleration);
            }


            Vector2D resistance;
            if ((_flags & ParticlesFlags.AirResistance) != 0)
            {
                // Drag proportional to the current velocity and opposed to it.
                resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
                resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
                Vector2D.Add(in acceleration, in resistance, out acceleration);
            }
            particle->Direction.X += acceleration.X * timeInSeconds;
            particle->Direction.Y += acceleration.Y * timeInSeconds;
            particle->Position.X += particle->Direction.X * timeInSeconds;
            particle->Position.Y += particle->Direction.Y * timeInSeconds;
            // Wind shifts the position at a constant rate without entering the velocity, so it
            // causes drift rather than acceleration.
            if ((_flags & ParticlesFlags.Wind) != 0)
            {
                particle->Position.X += context->Wind.X * timeInSeconds;
                particle->Position.Y += context->Wind.Y * timeInSeconds;
            }
            particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
            particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

            float percent;
            if ((_flags & ParticlesFlags.BlendPosition) != 0)
            {
                // The weight given to Mix grows linearly with age: at half the lifetime with
                // BlendAlphaMultiplier 1 it is 0.5.
                percent = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
                Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, percent, out particle->RenderPosition);
            }
            Vector2D pos;
            if ((_flags & ParticlesFlags.MoveByShape) != 0)
            {
                // Adds the curve point for the particle's age fraction, so the particle follows
                // the curve on top of its own motion.
                percent = particle->ElapsedTime / particle->LifeTime;
                Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, percent, out pos);
                Vector2D.Add(in particle->RenderPosition, in pos, out particle->RenderPosition);
            }
            // Samples a single-channel byte map at the render position. The map is shifted by
            // TurbulenceEvolution times the layer's elapsed time, so the field drifts over time.
            if ((_flags & ParticlesFlags.Turbulence) != 0)
            {
                int evoRenderPositionX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
                int evoRenderPositionY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

                // Negative coordinates are mirrored around zero, so the map can be indexed with
                // non-negative values.
                evoRenderPositionX = evoRenderPositionX < 0 ? -evoRenderPositionX : evoRenderPositionX;
                evoRenderPositionY = evoRenderPositionY < 0 ? -evoRenderPositionY : evoRenderPositionY;

                // Splits each coordinate into a tile number and an offset within the tile of the
                // map's size.
                int executionIndexX = evoRenderPositionX / physicsEnvironment.TurbulenceMapImageSize.Width;
                int executionIndexY = evoRenderPositionY / physicsEnvironment.TurbulenceMapImageSize.Height;

                int editionIndexX = evoRenderPositionX - executionIndexX * physicsEnvironment.TurbulenceMapImageSize.Width;
                int editionIndexY = evoRenderPositionY - executionIndexY * physicsEnvironment.TurbulenceMapImageSize.Height;

                // Odd tiles are mirrored (offset e becomes size-1-e), which keeps the field
                // continuous at tile edges. With Width 4, x = 9 is tile 2, offset 1, and stays 1;
                // x = 5 is tile 1, offset 1, and becomes 1 + (3-2) = 2.
                editionIndexX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (editionIndexX << 1)) * (executionIndexX & 0x0001);
                editionIndexY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (editionIndexY << 1)) * (executionIndexY & 0x0001);

                // The turbulence strength ramps up linearly over TurbulenceFadeInTime seconds of
                // the particle's age and then stays at full strength.
                percent = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
                if (percent > 1)
                {
                    percent = 1;
                }

                var addr = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
                Vector2D turbulence;
                // X is read at row y and Y at the mirrored row H-1-y of the same column, so one
                // map supplies two different components.
                turbulence.X = (addr + editionIndexX)[editionIndexY * physicsEnvironment.TurbulenceMapImageSize.Width];
                turbulence.Y = (addr + editionIndexX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - editionIndexY) * physicsEnvironment.TurbulenceMapImageSize.Width];
                // Maps bytes 0..255 to [-1,1]: 0 gives -1, 255 gives 1.
                Vector2D.Multiply(in turbulence, 1 / 127.5f, out turbulence);
                Vector2D.Subtract(in turbulence, 1, out turbulence);
                // acceleration is reused here as a position offset; it changes only
                // RenderPosition.
                Vector2D.Multiply(in turbulence, physicsEnvironment.TurbulenceAffectPosition * percent, out acceleration);
                Vector2D.Add(in particle->RenderPosition, in acceleration, out particle->RenderPosition);
                // Turbulence also grows or shrinks the render size, which is clamped at zero.
                var size = physicsEnvironment.TurbulenceAffectSize * percent;
                particle->RenderSizeX += turbulence.X * size;
                if (particle->RenderSizeX < 0)
                {
                    particle->RenderSizeX = 0;
                }
                particle->RenderSizeY += turbulence.Y * size;
                if (particle->RenderSizeY < 0)
                {
                    particle->RenderSizeY = 0;
                }
            }

            // Repeated after turbulence so that a square particle stays square on screen.
            if ((_flags & ParticlesFlags.Size) == ParticlesFlags.SizeX)
            {
                particle->RenderSizeY = particle->RenderSizeX;
            }
        }

        /// <summary>
        /// frameTime is in milliseconds. First pass: age, step, advance or remove each live
        /// particle and sync its birth-layer context. Then burst emission, then rate-based
        /// emission, each stopped by the particle limit.
        /// </summary>
        public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
        {
            float timeInSeconds = frameTime * 0.001f;
            // Turns leftover emission time into a fraction of the frame for InitParticle's
            // back-interpolation.
            float recipTimeInSeconds = 1 / timeInSeconds;

            layer.ElapsedTime += timeInSeconds;
            // Pins the particle buffer so the raw pointers stay valid while Update runs.
            fixed (byte* fixedAddr = layer.ParticlesData)
            {
                Particle* particleAddr = (Particle*)fixedAddr;

                Layer birthLayer = layer.BirthLayer;
                Layer deathLayer = layer.DeathLayer;

                // One physics context on the stack, valid only for this call.
                PhysicsEnvironmentContext* axContext = stackalloc PhysicsEnvironmentContext[1];
                axContext->ElapsedTime = layer.ElapsedTime;
                TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, axContext);

                // ParticlesCount can shrink inside this loop, so it is re-read on every pass.
                for (int i = 0; i < layer.ParticlesCount; ++i)
                {
                    if (ProcessLifeTime(particleAddr + i, layer.KeyFrames, timeInSeconds))
                    {
                        StepParticle(in layer.PhysicsEnvironment, axContext, particleAddr + i, timeInSeconds);
                    }
                    else
                    {
                        // The current span is over; a false result means the particle dies.
                        if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particleAddr + i))
                        {
                            if (birthLayer != null)
                            {
                                // Birth-layer context i belongs to particle i, so it is removed
                                // together with the particle.
                                birthLayer.RemoveEmitter(i);
                            }
                            if (deathLayer != null)
                            {
                                // The death layer gets a new emitter at the particle's final
                                // render state. PrevPosition equals Position, so its particles
                                // start with no trail to interpolate along.
                                ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
                                emitterContext.Position = particleAddr[i].RenderPosition;
                                emitterContext.PrevPosition = emitterContext.Position;
                                emitterContext.Direction = particleAddr[i].Direction;
                                emitterContext.Color.R = particleAddr[i].ColorR;
                                emitterContext.Color.G = particleAddr[i].ColorG;
                                emitterContext.Color.B = particleAddr[i].ColorB;
                                emitterContext.Color.A = particleAddr[i].ColorA;
                                emitterContext.Size.X = particleAddr[i].RenderSizeX;
                                emitterContext.Size.Y = particleAddr[i].RenderSizeY;
                                emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
                                emitterContext.EmitCount = 0;
                                emitterContext.LifeTime = particleAddr[i].LifeTime;
                                // A passed roll starts the context at age 0. A failed one sets
                                // float.MinValue, which frame times cannot bring back above zero;
                                // this roll is checked by rate-based emission only, not by burst
                                // emission.
                                emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                            }
                            // Swap-remove: the last particle moves into slot i, and the --i below
                            // processes it, since it has not been handled this frame. With 5
                            // particles and slot 1 dying, particle 4 moves to slot 1 and the count
                            // becomes 4.
                            layer.ParticlesCount--;
                            particleAddr[i] = particleAddr[layer.ParticlesCount];
                        }
                        else
                        {
                            // Offsets the timeInSeconds that ProcessLifeTime adds again when slot
                            // i is retried, so the age is unchanged when checked against the new
                            // span. If that span has also passed, the loop advances again.
                            particleAddr[i].ElapsedTime -= timeInSeconds;
                        }
                        --i;
                        continue;
                    }
                    if (birthLayer != null)
                    {
                        // A live particle's birth context follows it. PrevPosition takes the old
                        // position so child particles can be spread along this frame's path.
                        ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
                        emitterContext.PrevPosition = emitterContext.Position;
                        emitterContext.Position = particleAddr[i].RenderPosition;
                        emitterContext.Direction = particleAddr[i].Direction;
                        emitterContext.Color.R = particleAddr[i].ColorR;
                        emitterContext.Color.G = particleAddr[i].ColorG;
                        emitterContext.Color.B = particleAddr[i].ColorB;
                        emitterContext.Color.A = particleAddr[i].ColorA;
                        emitterContext.Size.X = particleAddr[i].RenderSizeX;
                        emitterContext.Size.Y = particleAddr[i].RenderSizeY;
                    }
                }
                // Lets the emitter function set itself up once before any particle is emitted this
                // frame.
                layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
                EmitterContext[] xEmitterContexts = layer.EmitterContexts;
                // Clamped to Capacity so that writes at particleAddr + ParticlesCount stay inside
                // the buffer.
                uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
                if (particleLimit > layer.Capacity)
                {
                    particleLimit = layer.Capacity;
                }
                // Burst emission: each context emits its pending EmitParticleCount at its current
                // position (delta 0). Whatever the limit stops is kept for later frames.
                if ((_flags & ParticlesFlags.EmitParticleCount) != 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref xEmitterContexts[i];
                        while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
                        {
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particleAddr + layer.ParticlesCount, 0);
                            // InitParticle left KeyFrameIndex at 0, so this sets the rates toward
                            // keyframe 1.
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particleAddr + layer.ParticlesCount);
                            if (birthLayer != null)
                            {
                                // The birth context is added as the particle is added, keeping the
                                // index pairing the update loop relies on.
                                ref EmitterContext emitterContext2 = ref birthLayer.AddEmitter();
                                emitterContext2.Position = particleAddr[layer.ParticlesCount].RenderPosition;
                                emitterContext2.PrevPosition = emitterContext2.Position;
                                emitterContext2.Direction = particleAddr[layer.ParticlesCount].Direction;
                                emitterContext2.Color.R = particleAddr[layer.ParticlesCount].ColorR;
                                emitterContext2.Color.G = particleAddr[layer.ParticlesCount].ColorG;
                                emitterContext2.Color.B = particleAddr[layer.ParticlesCount].ColorB;
                                emitterContext2.Color.A = particleAddr[layer.ParticlesCount].ColorA;
                                emitterContext2.Size.X = particleAddr[layer.ParticlesCount].RenderSizeX;
                                emitterContext2.Size.Y = particleAddr[layer.ParticlesCount].RenderSizeY;
                                emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                emitterContext2.EmitCount = 0;
                                emitterContext2.LifeTime = particleAddr[layer.ParticlesCount].LifeTime;
                                emitterContext2.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                            }
                            layer.ParticlesCount++;
                            emitterContext.EmitParticleCount--;
                        }
                    }
                }


                ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
                // EmissionRate is compared with accumulated seconds, so it acts as the time
                // between two emitted particles.
                float emissionRate = emitterEnvironment.EmissionRate;
                if (emissionRate > 0)
                {
                    for (int i = 0; i < layer.EmittersCount; ++i)
                    {
                        ref EmitterContext emitterContext = ref xEmitterContexts[i];
                        float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
                        // A context that failed its probability roll never emits over time.
                        if (elapsedTime < 0)
                        {
                            continue;
                        }
                        // A Duration of -1 lets the context emit without a time limit.
                        if (emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
                        {
                            continue;
                        }
                        // Emission can be limited to a window given as fractions of the context's
                        // lifetime; the check is skipped for the full window 0..1.
                        if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
                        {
                            float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
                            float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
                            if (emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime)
                            {
                                continue;
                            }
                        }
                        // EmitCount carries leftover seconds from earlier frames. With rate 0.03,
                        // carry 0.01 and frame 0.016, the total 0.026 emits nothing; the next
                        // frame reaches 0.042, which emits one particle and leaves 0.012.
                        float deltaTime = emitterContext.EmitCount + timeInSeconds;
                        while (deltaTime >= emissionRate && layer.ParticlesCount < particleLimit)
                        {
                            deltaTime -= emissionRate;
                            // The remainder after subtracting is how long ago in this frame the
                            // particle was due. Divided by the frame time it is the fraction back
                            // toward PrevPosition; 0.004 s of a 0.016 s frame gives 0.25.
                            InitParticle(random, layer, ref emitterContext, in origin, in transform, particleAddr + layer.ParticlesCount, deltaTime * recipTimeInSeconds);
                            NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particleAddr + layer.ParticlesCount);
                            // The newborn is aged by the part of the frame it has already lived. If
                            // that time passes a keyframe, the particle moves on to its next
                            // keyframe as a live particle does, and it is not counted only when
                            // NextKeyFrame ends it.
                            bool kept = ProcessLifeTime(particleAddr + layer.ParticlesCount, layer.KeyFrames, deltaTime);
                            while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particleAddr + layer.ParticlesCount))
                                kept = ProcessLifeTime(particleAddr + layer.ParticlesCount, layer.KeyFrames, 0);
                            if (kept)
                            {
                                if (birthLayer != null)
                                {
                                    // PrevPosition is taken before the first partial step and
                                    // Position after it, so the child emitter sees the newborn's
                                    // first movement.
                                    birthLayer.AddEmitter().PrevPosition = particleAddr[layer.ParticlesCount].RenderPosition;
                                }
                                StepParticle(in layer.PhysicsEnvironment, axContext, particleAddr + layer.ParticlesCount, deltaTime);
                                if (birthLayer != null)
                                {
                                    ref EmitterContext emitterContext2 = ref birthLayer.EmitterContexts[birthLayer.EmittersCount - 1];
                                    emitterContext2.Position = particleAddr[layer.ParticlesCount].RenderPosition;
                                    emitterContext2.Direction = particleAddr[layer.ParticlesCount].Direction;
                                    emitterContext2.Color.R = particleAddr[layer.ParticlesCount].ColorR;
                                    emitterContext2.Color.G = particleAddr[layer.ParticlesCount].ColorG;
                                    emitterContext2.Color.B = particleAddr[layer.ParticlesCount].ColorB;
                                    emitterContext2.Color.A = particleAddr[layer.ParticlesCount].ColorA;
                                    emitterContext2.Size.X = particleAddr[layer.ParticlesCount].RenderSizeX;
                                    emitterContext2.Size.Y = particleAddr[layer.ParticlesCount].RenderSizeY;
                                    emitterContext2.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
                                    // Starts the child's accumulator negative. If the birth layer
                                    // then adds this same frame time, its total equals the time
                                    // the newborn has actually lived.
                                    emitterContext2.EmitCount = deltaTime - timeInSeconds;
                                    emitterContext2.LifeTime = particleAddr[layer.ParticlesCount].LifeTime;
                                    emitterContext2.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;
                                }

                                // Only a kept newborn is counted; a newborn that has already ended
                                // leaves its slot for the next InitParticle to overwrite.
                                layer.ParticlesCount++;
                            }
                        }
                        // When the limit stopped emission, the backlog is cut to less than one
                        // interval; with rate 0.01, 0.035 becomes 0.005.
                        if (deltaTime >= emissionRate)
                        {
                            deltaTime %= emissionRate;
                        }
                        // Carry the remainder into the next frame's accumulator.
                        emitterContext.EmitCount = deltaTime;
                    }

                }
            }
        }
    }
}
