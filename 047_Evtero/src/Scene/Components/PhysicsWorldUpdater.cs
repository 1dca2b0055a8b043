/*
 * Base class whose contact, destruction and per-frame Update callbacks all do nothing by default;
 * subclasses override only the ones they need. PhysicsWorldComponent registers one instance as
 * both listeners and calls Update after each world step.
 */
namespace Evtero.Scene.Components
{
    using Evtero.Physics;
    using Evtero.Physics.Dynamics;
    using Evtero.Physics.Collision;
    using Evtero.Physics.Dynamics.Joints;
    using Evtero.Physics.Dynamics.Contacts;

    public class PhysicsWorldUpdater : IContactListener, IDestructionListener
    {
        public virtual void Update(GameTime time) { }

        public virtual void BeginContact(Contact contact) { }

        public virtual void EndContact(Contact contact) { }

        public virtual void PreSolve(Contact contact, ref Manifold oldManifold) { }

        public virtual void PostSolve(Contact contact, ref ContactImpulse impulse) { }

        public virtual void SayGoodbye(Joint joint) { }

        public virtual void SayGoodbye(Fixture fixture) { }
    }
}
