/*
 * Friction joint settings: two local anchors, maximum force and maximum torque, plus an int
 * CollideConnected flag.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsFrictionJointDefData
    {
        public int CollideConnected;
        public Vector2D LocalAnchorA;
        public Vector2D LocalAnchorB;
        public float MaxForce;
        public float MaxTorque;
    }
}
