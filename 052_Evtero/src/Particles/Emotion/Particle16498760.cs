using System.Runtime.InteropServices;

namespace Evtero.Particles.Emotion
{
    /// <summary>
    /// The layout LayerRenderer16498760 reads: particles turned by their direction (no rotation of
    /// their own), with a colour mask, two sizes and a frame, in the order of the other layouts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = Particle.PackingRule)]
    public struct Particle16498760 : IParticle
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
