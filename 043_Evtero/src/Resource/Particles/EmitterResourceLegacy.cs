/*
 * Holds an older emitter description as one flat, fixed-layout record, with emitter-wide settings
 * and per-particle start and end values side by side. The two static helpers split that record
 * between two newer shapes. ToEmitterResource copies the emitter-wide settings into an
 * EmitterResource. GetKeyFrames turns the start and end values into a two-element KeyFrame array.
 * The helpers are independent and neither changes the source, so a caller needs both to carry over
 * the full description.
 */
using Evtero.Particles.Emotion;
using System.Runtime.InteropServices;

namespace Evtero.Resource.Particles
{
    /// <summary>
    /// Sequential layout with Pack = 4 fixes field order and alignment, so reordering, adding or
    /// removing fields changes the struct's size and offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EmitterResourceLegacy
    {
        public float Duration;
        public int InitialParticleCount;
        public int ParticleLimit;
        public Vector2D EmitterPosition;
        public Vector2D PositionVariance;
        public Vector2D DirectionOrigin;
        public Vector2D MagneticPoint;
        public float MagneticForce;
        public float Viscosity;
        public Vector2D Gravity;
        public float LeftEdge;
        public float LeftEdgeBounce;
        public float RightEdge;
        public float RightEdgeBounce;
        public float TopEdge;
        public float TopEdgeBounce;
        public float BottomEdge;
        public float BottomEdgeBounce;
        public float Angle;
        public float AngleVariance;
        /// <summary>
        /// ToEmitterResource does not copy LifeTime or its variance. Only the first key frame built
        /// by GetKeyFrames carries them.
        /// </summary>
        public float LifeTime;
        public float LifeTimeVariance;
        public float EmissionRate;
        /// <summary>
        /// The rotate, size, color and frame values from here down are also absent from
        /// ToEmitterResource and reach only the key frames. FrameSpeed and its variance are the
        /// exception, because ToEmitterResource does copy them.
        /// </summary>
        public float StartRotate;
        public float StartRotateVariance;
        public float EndRotate;
        public float EndRotateVariance;
        public float Speed;
        public float SpeedVariance;
        public float TangentialAccel;
        public float TangentialAccelVariance;
        public float RadialAccel;
        public float RadialAccelVariance;
        public Vector2D StartSize;
        public Vector2D StartSizeVariance;
        public Vector2D EndSize;
        public Vector2D EndSizeVariance;
        public ColorF StartColor;
        public ColorF StartColorVariance;
        public ColorF EndColor;
        public ColorF EndColorVariance;
        public float StartFrame;
        public float StartFrameVariance;
        public float FrameSpeed;
        public float FrameSpeedVariance;

        /// <summary>
        /// Copies matching fields one by one. Because ret is an out struct, each of its fields has
        /// to be assigned before the method returns.
        /// </summary>
        public static void ToEmitterResource(ref EmitterResourceLegacy src, out EmitterResource ret)
        {
            ret.ParticleLimit = src.ParticleLimit;
            ret.InitialParticleCount = src.InitialParticleCount;
            ret.Duration = src.Duration;
            ret.EmissionRate = src.EmissionRate;
            ret.EmitterPosition = src.EmitterPosition;
            ret.PositionVariance = src.PositionVariance;
            ret.DirectionOrigin = src.DirectionOrigin;
            ret.MagneticPoint = src.MagneticPoint;
            ret.MagneticForce = src.MagneticForce;
            ret.Viscosity = src.Viscosity;
            ret.Gravity = src.Gravity;
            ret.LeftEdge = src.LeftEdge;
            ret.LeftEdgeBounce = src.LeftEdgeBounce;
            ret.RightEdge = src.RightEdge;
            ret.RightEdgeBounce = src.RightEdgeBounce;
            ret.TopEdge = src.TopEdge;
            ret.TopEdgeBounce = src.TopEdgeBounce;
            ret.BottomEdge = src.BottomEdge;
            ret.BottomEdgeBounce = src.BottomEdgeBounce;
            ret.Angle = src.Angle;
            ret.AngleVariance = src.AngleVariance;
            ret.Speed = src.Speed;
            ret.SpeedVariance = src.SpeedVariance;
            ret.TangentialAccel = src.TangentialAccel;
            ret.TangentialAccelVariance = src.TangentialAccelVariance;
            ret.RadialAccel = src.RadialAccel;
            ret.RadialAccelVariance = src.RadialAccelVariance;
            ret.FrameSpeed = src.FrameSpeed;
            ret.FrameSpeedVariance = src.FrameSpeedVariance;
            // Loopback has no legacy counterpart, so every converted emitter gets false.
            ret.Loopback = false;
        }

        /// <summary>
        /// Returns a new array on each call, and src is read but never written. Index 0 holds the
        /// Start* values plus lifetime, and index 1 holds the End* values.
        /// </summary>
        public static KeyFrame[] GetKeyFrames(ref EmitterResourceLegacy src)
        {
            return new[]
            {
                new KeyFrame
                {
                    // Only the first frame sets UpdateFlags and LifeTime, so the second frame
                    // keeps their default values. Both frames take Frame and FrameVariance from
                    // the Start* fields, because the legacy record has no end-frame field.
                    UpdateFlags = ParticlesFlags.PosRadian | ParticlesFlags.Rotate | ParticlesFlags.Color | ParticlesFlags.Life | ParticlesFlags.Size | ParticlesFlags.Frame,
                    LifeTime = src.LifeTime,
                    LifeTimeVariance = src.LifeTimeVariance,
                    Color = src.StartColor,
                    ColorVariance = src.StartColorVariance,
                    Size = src.StartSize,
                    SizeVariance = src.StartSizeVariance,
                    Rotate = src.StartRotate,
                    RotateVariance = src.StartRotateVariance,
                    Frame = src.StartFrame,
                    FrameVariance = src.StartFrameVariance
                },
                new KeyFrame
                {
                    Color = src.EndColor,
                    ColorVariance = src.EndColorVariance,
                    Size = src.EndSize,
                    SizeVariance = src.EndSizeVariance,
                    Rotate = src.EndRotate,
                    RotateVariance = src.EndRotateVariance,
                    Frame = src.StartFrame,
                    FrameVariance = src.StartFrameVariance
                }
            };
        }
    }
}
