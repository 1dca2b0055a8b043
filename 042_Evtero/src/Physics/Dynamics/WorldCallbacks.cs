using Evtero.Physics.Collision;
using Evtero.Physics.Dynamics.Contacts;
using Evtero.Physics.Dynamics.Joints;

namespace Evtero.Physics.Dynamics
{
	/// <summary>
	/// Told about contacts: when two fixtures begin and stop touching, before each touching
	/// contact is solved (it may be disabled there for this step) and after, with its impulses.
	/// Called inside Step; the world must not be changed from here.
	/// </summary>
	public interface IContactListener
	{
		void BeginContact(Contact contact);

		void EndContact(Contact contact);

		void PreSolve(Contact contact, ref Manifold oldManifold);

		void PostSolve(Contact contact, ref ContactImpulse impulse);
	}

	/// <summary>
	/// Told when joints and fixtures go implicitly, because their body was destroyed, so that
	/// references to them can be dropped.
	/// </summary>
	public interface IDestructionListener
	{
		void SayGoodbye(Joint joint);

		void SayGoodbye(Fixture fixture);
	}

	/// <summary> Decides whether two fixtures may collide; the default reads their filters. </summary>
	public class ContactFilter
	{
		public virtual bool ShouldCollide(Fixture fixtureA, Fixture fixtureB)
		{
			Filter filterA = fixtureA.GetFilterData();
			Filter filterB = fixtureB.GetFilterData();
			if (filterA.GroupIndex == filterB.GroupIndex && filterA.GroupIndex != 0)
			{
				return filterA.GroupIndex > 0;
			}
			return (filterA.MaskBits & filterB.CategoryBits) != 0 && (filterA.CategoryBits & filterB.MaskBits) != 0;
		}
	}
}
