/*
 * Keeps one particle's state as public fields: three positions, lifetime and elapsed time, alpha
 * with its delta, X size with render value and delta, rotation with delta, frame with frame speed,
 * and a keyframe index, with no direction.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public struct Particle5636096
    {
        public Vector2D EmitPosition;
        public Vector2D Position;
        public Vector2D RenderPosition;
        public float LifeTime;
        public float ElapsedTime;
        public float ColorA;
        public float DeltaColorA;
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
