/*
 * Per-particle state with positions, timing, Direction, radial and tangential acceleration, X size
 * with render and delta values, a rotation with its delta, and a keyframe index.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1310792
    {
        public Vector2D EmitPosition;

        public Vector2D Position;

        public Vector2D RenderPosition;

        public float LifeTime;

        public float ElapsedTime;

        public Vector2D Direction;

        public float RadialAccel;
        public float TangentialAccel;

        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;

        public float Rotate;
        public float DeltaRotate;

        public int KeyFrameIndex;
    }
}
