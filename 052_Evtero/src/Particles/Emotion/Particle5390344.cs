/*
 * Holds one particle's state as public fields: three positions, lifetime and elapsed time, a
 * direction, red and alpha values each beside a delta, X size with render value and delta, frame
 * with frame speed, and a keyframe index.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public struct Particle5390344
    {
        public Vector2D EmitPosition;
        public Vector2D Position;
        public Vector2D RenderPosition;
        public float LifeTime;
        public float ElapsedTime;
        public Vector2D Direction;
        public float ColorR;
        public float DeltaColorR;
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
