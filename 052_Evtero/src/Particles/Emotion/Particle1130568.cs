/*
 * Per-particle state with positions, timing, Direction, radial and tangential acceleration, red
 * and blue channels with deltas, X size values and a keyframe index; assigning it copies every
 * field.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle1130568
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

        public float ColorB;
        public float DeltaColorB;

        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;

        public int KeyFrameIndex;
    }
}
