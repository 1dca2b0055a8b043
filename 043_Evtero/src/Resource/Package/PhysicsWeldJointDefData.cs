/*
 * Weld joint settings: two local anchors, a reference angle, spring frequency and damping ratio,
 * and CollideConnected.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsWeldJointDefData
    {
        public int CollideConnected;
        public Vector2D LocalAnchorA;
        public Vector2D LocalAnchorB;
        public float ReferenceAngle;
        public float FrequencyHz;
        public float DampingRatio;
    }
}
