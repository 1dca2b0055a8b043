/*
 * Holds the bodies and joints produced when a physics world is built.
 */
namespace Evtero.Scene.V3.Builders.V3
{
    using Evtero.Physics.Dynamics;
    using Evtero.Physics.Dynamics.Joints;

    public struct PhysicsWorldBuilderResult
    {
        public Body[] Bodies;
        public Joint[] Joints;
    }
}
