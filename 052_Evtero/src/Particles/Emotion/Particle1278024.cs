/*
 * Per-particle state with positions, timing, Direction, radial and tangential acceleration, green,
 * blue and alpha channels each paired with a delta, X size values and a keyframe index; default
 * instances start all zero, so KeyFrameIndex begins at 0.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1278024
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

        public float ColorB;
        public float DeltaColorB;

        public float ColorA;
        public float DeltaColorA;

        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;

        public int KeyFrameIndex;
    }
}
