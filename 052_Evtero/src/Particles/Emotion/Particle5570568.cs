/*
 * Stores one particle's state as public fields: three positions, lifetime and elapsed time, a
 * direction, blue value with its delta, X size with render value and delta, rotation with delta,
 * frame with frame speed, and a keyframe index.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public struct Particle5570568
    {
        public Vector2D EmitPosition;
        public Vector2D Position;
        public Vector2D RenderPosition;
        public float LifeTime;
        public float ElapsedTime;
        public Vector2D Direction;
        public float ColorB;
        public float DeltaColorB;
        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;
        public float Rotate;
        public float DeltaRotate;
        public float Frame;
        public float FrameSpeed;
        public int KeyFrameIndex;

    }
}
