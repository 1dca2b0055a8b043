/*
 * Holds one particle's state in a raw buffer that the updater reads through pointers, so the
 * sequential layout keeps the field order fixed.
 */
using System.Runtime.InteropServices;

namespace Evtero.Particles.Emotion
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct Particle13877320
    {
        public float ElapsedTime;

        public Vector2D EmitPosition;
        public Vector2D Position;
        public Vector2D RenderPosition;
        public Vector2D Direction;
        public float RadialAccel;
        public float TangentialAccel;

        public float LifeTime;
        public int KeyFrameIndex;

        /// <summary>
        /// Mask is the sampled mask channel; Delta is the per-second change toward the next
        /// keyframe.
        /// </summary>
        public float ColorR, ColorMaskR, DeltaColorR;
        public float ColorG, ColorMaskG, DeltaColorG;
        public float ColorB, ColorMaskB, DeltaColorB;
        public float ColorA, ColorMaskA, DeltaColorA;

        public float SizeX, DeltaSizeX, RenderSizeX;

        public float Frame, FrameSpeed;

    } // Particle13877320
}
