/*
 * Distance joint settings: two local anchors, the rest length, spring frequency and damping ratio,
 * plus an int CollideConnected flag.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsDistanceJointDefData
    {
        public int CollideConnected;
        public Vector2D LocalAnchorA;
        public Vector2D LocalAnchorB;
        public float Length;
        public float FrequencyHz;
        public float DampingRatio;
    }
}
