/*
 * Holds one particle's state in public mutable fields: emit, current and render positions,
 * lifetime and elapsed time, a direction, red, green, blue and alpha values each beside a delta, X
 * and Y size each with a render value and delta, and a keyframe index, with no rotation or frame
 * fields.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
    public struct Particle3391496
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
        public float ColorB;
        public float DeltaColorB;
        public float ColorA;
        public float DeltaColorA;
        public float SizeX;
        public float RenderSizeX;
        public float DeltaSizeX;
        public float SizeY;
        public float RenderSizeY;
        public float DeltaSizeY;
        public int KeyFrameIndex;
    }
}
