/*
 * Per-particle state with positions, timing, a green channel and its delta, X size with render and
 * delta values, and a keyframe index.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1081344
    {
        public Vector2D EmitPosition;

        public Vector2D Position;

        public Vector2D RenderPosition;

        public float LifeTime;

        public float ElapsedTime;

        public float ColorG;
        public float DeltaColorG;

        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;

        public int KeyFrameIndex;
    }
}
