/*
 * Keeps one particle's state as public fields: three positions, lifetime and elapsed time, a
 * direction with radial and tangential acceleration, red, green and alpha values each beside a
 * delta, rotation with delta, and a keyframe index, with no size field.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public struct Particle442440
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
        public float ColorA;
        public float DeltaColorA;
        public float Rotate;
        public float DeltaRotate;
        public int KeyFrameIndex;

    }
}
