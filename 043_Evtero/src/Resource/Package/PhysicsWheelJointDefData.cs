/*
 * Wheel joint settings: anchors and a local axis, a motor switched by EnableMotor with its torque
 * limit and speed, and spring frequency and damping ratio.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsWheelJointDefData
    {
        public int CollideConnected;
        public Vector2D LocalAnchorA;
        public Vector2D LocalAnchorB;
        public Vector2D LocalAxisA;
        public int EnableMotor;
        public float MaxMotorTorque;
        public float MotorSpeed;
        public float FrequencyHz;
        public float DampingRatio;
    }
}
