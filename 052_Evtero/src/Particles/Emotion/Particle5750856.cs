/*
 * Lays out one particle's fields grouped by kind: four vectors first, then elapsed time before
 * lifetime, current colour, size, rotation and frame, the keyframe index, and finally both
 * accelerations and every delta.
 */
using System.Runtime.InteropServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Sequential layout with Pack = 1 keeps fields in declared order with no padding, so moving or
    /// adding a field shifts the byte offset of every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Particle5750856
    {
        public Vector2D EmitPosition;
        public Vector2D Position;
        public Vector2D RenderPosition;
        public Vector2D Direction;
        public float ElapsedTime;
        public float LifeTime;
        public float ColorR;
        public float ColorG;
        public float ColorB;
        public float ColorA;
        public float SizeX;
        public float RenderSizeX;
        public float Rotate;
        public float Frame;
        public int KeyFrameIndex;
        public float RadialAccel;
        public float TangentialAccel;
        public float DeltaColorR;
        public float DeltaColorG;
        public float DeltaColorB;
        public float DeltaColorA;
        public float DeltaSizeX;
        public float DeltaRotate;
        public float FrameSpeed;
    }
}
