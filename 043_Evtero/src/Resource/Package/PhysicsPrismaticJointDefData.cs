/*
 * Prismatic joint settings: anchors, the sliding axis, a reference angle and translation limits
 * with an enable flag, plus a motor with its own enable flag, maximum force and speed; all flags
 * are 4-byte ints.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsPrismaticJointDefData
    {
        public int CollideConnected;
        public Vector2D LocalAnchorA;
        public Vector2D LocalAnchorB;
        public Vector2D LocalAxisA;
        public float ReferenceAngle;
        public int EnableLimit;
        public float LowerTranslation;
        public float UpperTranslation;
        public int EnableMotor;
        public float MaxMotorForce;
        public float MotorSpeed;
    }
}
