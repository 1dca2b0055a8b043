/*
 * Per-particle state: emit, current and render positions, lifetime and elapsed time, X size with
 * render and delta values, and a keyframe index.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1048576
    {
        public Vector2D EmitPosition;

        public Vector2D Position;

        public Vector2D RenderPosition;

        public float LifeTime;

        public float ElapsedTime;

        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;

        public int KeyFrameIndex;
    }
}
