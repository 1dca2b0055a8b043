/*
 * Holds one particle's state in public mutable fields: three positions, lifetime and elapsed time,
 * a direction with radial and tangential acceleration, all four colour channels each beside a
 * delta, X size with render value and delta, frame with frame speed, and a keyframe index.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Fields run in the same order as the other particle structs here: positions, timing, motion,
    /// colour pairs, size, frame, then keyframe index.
    /// </summary>
    public struct Particle5488712
    {
        public Vector2D EmitPosition;
        public Vector2D Position;
        public Vector2D RenderPosition;
        public float LifeTime;
        public float ElapsedTime;
        public Vector2D Direction;
        public float RadialAccel;
        public float TangentialAccel;
        public float ColorR;
        public float DeltaColorR;
        public float ColorG;
        public float DeltaColorG;
        public float ColorB;
        public float DeltaColorB;
        public float ColorA;
        public float DeltaColorA;
        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;
        public float Frame;
        public float FrameSpeed;
        public int KeyFrameIndex;

    }
}
