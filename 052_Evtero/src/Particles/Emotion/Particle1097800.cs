/*
 * Per-particle state with positions, timing, Direction, radial and tangential acceleration, red
 * and green channels each paired with a delta, X size values and a keyframe index; a default
 * instance is all zero.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1097800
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

        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;

        public int KeyFrameIndex;
    }
}
