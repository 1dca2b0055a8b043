/*
 * Holds one particle's simulation state as an unmanaged struct stored back to back in a layer's
 * byte buffer. Position is an offset from EmitPosition, and the Delta fields are per-second rates
 * toward the next keyframe.
 */
namespace Evtero.Particles.Emotion;

public unsafe struct Particle5488712 {
    public Vector2D Position;
    public Vector2D EmitPosition;
    public Vector2D RenderPosition;
    public Vector2D Direction;
    public float ColorR;
    public float ColorG;
    public float ColorB;
    public float ColorA;
    public float SizeX;
    public float RenderSizeX;
    public float Frame;
    public float LifeTime;
    public int KeyFrameIndex;
    public float ElapsedTime;
    public float RadialAccel;
    public float TangentialAccel;
    public float DeltaColorR;
    public float DeltaColorG;
    public float DeltaColorB;
    public float DeltaColorA;
    public float DeltaSizeX;
    public float FrameSpeed;
}
