/*
 * Holds the state of one particle as a value struct: emit, current and render positions, lifetime
 * and elapsed time, direction and accelerations, and for color, size and rotation a current value
 * beside a matching delta field, plus frame and key-frame fields.
 */
namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// Being a struct, a Particle is copied on assignment, so changes to a copy must be written
    /// back to where it is stored.
    /// </summary>
    public struct Particle
    {
        /// <summary> The Pack of every particle layout, so their fields line up as the renderers read them. </summary>
        public const int PackingRule = 4;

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

        public float SizeY;
        public float RenderSizeY;
        public float DeltaSizeY;

        public float Rotate;
        public float DeltaRotate;

        public float Frame;
        public float FrameSpeed;

        public int KeyFrameIndex;
    }
}
