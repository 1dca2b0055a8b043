/*
 * Per-particle state with positions, timing, Direction, red, green and alpha channels each paired
 * with a delta, X size with render and delta values, and a keyframe index.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1228808
    {
        public Vector2D EmitPosition;

        public Vector2D Position;

        public Vector2D RenderPosition;

        public float LifeTime;

        public float ElapsedTime;

        public Vector2D Direction;

        public float ColorR;
        public float DeltaColorR;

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
