/*
 * Per-particle state with positions, timing, Direction, radial and tangential acceleration, all
 * four color channels each paired with a delta, X size with render and delta values, and a
 * keyframe index; edits to a copy leave the stored particle unchanged.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1294408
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
