/*
 * Motor joint settings: target linear and angular offsets, force and torque limits, a correction
 * factor and an int CollideConnected flag.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsMotorJointDefData
    {
        public int CollideConnected;
        public Vector2D LinearOffset;
        public float AngularOffset;
        public float MaxForce;
        public float MaxTorque;
        public float CorrectionFactor;
    }
}
