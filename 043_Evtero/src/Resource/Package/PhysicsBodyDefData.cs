/*
 * Body definition record holding the type, starting position, angle, velocities, damping and
 * gravity scale; flag-like settings such as Bullet, AllowSleep and FixedRotation are stored as
 * 4-byte ints.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsBodyDefData
    {
        public int BodyType;
        public Vector2D Position;
        public float Angle;
        public int Bullet;
        public int AllowSleep;
        public float AngularDamping;
        public float AngularVelocity;
        public int FixedRotation;
        public float GravityScale;
        public float LinearDamping;
        public Vector2D LinearVelocity;
    }
}
