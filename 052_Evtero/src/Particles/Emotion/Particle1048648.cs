/*
 * Per-particle state with positions, timing, a Direction vector, radial and tangential
 * acceleration, X size with render and delta values, and a keyframe index.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1048648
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

        public int KeyFrameIndex;
    }
}
