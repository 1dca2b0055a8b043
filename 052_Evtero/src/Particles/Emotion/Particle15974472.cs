/*
 * Stores one particle's state as public fields: three positions, lifetime and elapsed time, a
 * direction with radial and tangential acceleration, each colour channel as a value, a delta and a
 * mask value, X and Y size each with render value and delta, frame with frame speed, and a
 * keyframe index.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// As a value type, a particle read out of an array or list is a copy; changes must be made in
    /// place or written back to stick.
    /// </summary>
    public struct Particle15974472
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
        public float Frame;
        public float FrameSpeed;
        public int KeyFrameIndex;
    }
}
