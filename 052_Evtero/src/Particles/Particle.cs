/*
 * Holds the state of one particle as a plain sequential struct. Position is an offset from the
 * fixed EmitPosition, Direction is the velocity, and each Delta or Speed field is a per-second
 * change applied during stepping.
 */
using System.Runtime.InteropServices;

namespace Evtero.Particles
{
    [StructLayout(LayoutKind.Sequential, Pack = 0)]
    public struct Particle
    {
        public Vector2D EmitPosition;
        public Vector2D Position;
        public Vector2D Direction;
        public float Rotate;
        public float DeltaRotate;
        public ColorF Color;
        public ColorF DeltaColor;
        public float RadialAccel;
        public float TangentialAccel;
        public float Size;
        public float DeltaSize;
        public float LifeTime;
        public float Frame;
        public float FrameSpeed;
    }
}
