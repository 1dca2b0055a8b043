/*
 * Per-particle state with positions, timing, Direction, radial and tangential acceleration, green
 * and alpha channels each paired with a delta, X size values and a keyframe index; edits to a copy
 * leave the original unchanged.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1212488
    {
        public Vector2D EmitPosition;

        public Vector2D Position;

        public Vector2D RenderPosition;

        public float LifeTime;

        public float ElapsedTime;

        public Vector2D Direction;

        public float RadialAccel;
        public float TangentialAccel;

        public float ColorG;
        public float DeltaColorG;

        public float ColorA;
        public float DeltaColorA;

        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;

        public int KeyFrameIndex;
    }
}
