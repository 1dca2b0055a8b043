/*
 * Per-particle state with positions, timing, Direction, radial and tangential acceleration, all
 * four color channels, X size with render and delta values, a rotation with its delta, a frame
 * value with its speed, and a keyframe index; a default instance is all zero, so KeyFrameIndex
 * begins at 0.
 */
namespace Evtero.Particles.Emotion
{
    public struct Particle14139464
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
        /// <summary>
        /// Each color channel carries a value, a delta and a mask, in the same order for red,
        /// green, blue and alpha.
        /// </summary>
        public float ColorMaskR;

        public float ColorG;
        public float DeltaColorG;
        public float ColorMaskG;

        public float ColorB;
        public float DeltaColorB;
        public float ColorMaskB;

        public float ColorA;
        public float DeltaColorA;
        public float ColorMaskA;

        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;

        public float Rotate;
        public float DeltaRotate;

        public float Frame;
        public float FrameSpeed;

        public int KeyFrameIndex;
    }
}
