/*
 * Pulley joint settings: local and ground anchors for both sides, the pulley ratio and an int
 * CollideConnected flag.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsPulleyJointDefData
    {
        public int CollideConnected;
        public Vector2D LocalAnchorA;
        public Vector2D LocalAnchorB;
        public Vector2D GroundAnchorA;
        public Vector2D GroundAnchorB;
        public float Ratio;
    }
}
