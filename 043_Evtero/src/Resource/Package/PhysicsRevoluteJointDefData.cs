/*
 * Revolute joint settings: anchors, a reference angle, an angle range switched by EnableLimit, and
 * a motor switched by EnableMotor with its speed and torque limit.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsRevoluteJointDefData
    {
        public int CollideConnected;
        public Vector2D LocalAnchorA;
        public Vector2D LocalAnchorB;
        public float ReferenceAngle;
        public int EnableLimit;
        public float LowerAngle;
        public float UpperAngle;
        public int EnableMotor;
        public float MotorSpeed;
        public float MaxMotorTorque;
    }
}
