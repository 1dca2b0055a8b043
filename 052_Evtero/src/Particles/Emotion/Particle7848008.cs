/*
 * Plain mutable per-particle state with no methods. It holds emit, current and render positions,
 * lifetime counters, direction and acceleration, and color, size, rotation and frame values that
 * each have a matching delta field, plus a key-frame index.
 */
using Evtero.Graphics;

namespace Evtero.Particles.Emotion;

public struct Particle7848008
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
    public float SizeY;
    public float RenderSizeY;
    public float DeltaSizeY;
    public float Rotate;
    public float DeltaRotate;
    public float Frame;
    public float FrameSpeed;
    public int KeyFrameIndex;
}
