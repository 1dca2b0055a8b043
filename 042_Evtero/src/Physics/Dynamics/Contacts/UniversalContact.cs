/*
 * One contact type serves every shape pairing: each _Create factory takes a pooled object from the
 * allocator, initializes it with the fixtures and child indices, and stores the matching evaluate
 * delegate. Evaluate forwards to that delegate, which casts fixture A's and fixture B's shapes to
 * the expected types and calls the matching Physics collide routine to fill the manifold.
 * Any_Destroy runs Cleanup and returns the object to the same pool, so a contact must come from a
 * factory before Evaluate and must not be used after destruction.
 */
using Evtero.Physics.Collision;
using Evtero.Physics.Common;
using Evtero.Physics.Collision.Shapes;

namespace Evtero.Physics.Dynamics.Contacts
{
	internal class UniversalContact : Contact
	{
		/// <summary>
		/// The seven delegates are built once per type, so each factory assigns a shared instance
		/// instead of creating a delegate per contact.
		/// </summary>
		static readonly ContactEvaluateFcn SChainAndCircleContactEvaluate = ChainAndCircleContact_Evaluate;
		static readonly ContactEvaluateFcn SChainAndPolygonContactEvaluate = ChainAndPolygonContact_Evaluate;
		static readonly ContactEvaluateFcn SCircleContactEvaluate = CircleContact_Evaluate;
		static readonly ContactEvaluateFcn SEdgeAndCircleContactEvaluate = EdgeAndCircleContact_Evaluate;
		static readonly ContactEvaluateFcn SEdgeAndPolygonContactEvaluate = EdgeAndPolygonContact_Evaluate;
		static readonly ContactEvaluateFcn SPolygonAndCircleContactEvaluate = PolygonAndCircleContact_Evaluate;
		static readonly ContactEvaluateFcn SPolygonContactEvaluate = PolygonContact_Evaluate;
		/// <summary>
		/// Set by every factory after Initialize and invoked by Evaluate without a null check.
		/// </summary>
		private ContactEvaluateFcn _evaluateFnc;

		/// <summary>
		/// Passes this contact so the static routine can read its fixtures and child index; the
		/// manifold is filled in place through the ref.
		/// </summary>
		public override void Evaluate(Allocator allocator, ref Manifold manifold, ref Transform2D xfA, ref Transform2D xfB)
		{
			_evaluateFnc(allocator, this, ref manifold, ref xfA, ref xfB);
		}

		/// <summary>
		/// Cleanup runs before the object goes back to the pool; the cast throws
		/// InvalidCastException if the contact is not a UniversalContact.
		/// </summary>
		internal static void Any_Destroy(Allocator allocator, Contact contact)
		{
			contact.Cleanup();
			allocator.UniversalContactObjects.ReleaseObject((UniversalContact)contact);
		}

		#region ChainAndCircleContact

		internal static Contact ChainAndCircleContact_Create(Allocator allocator, Fixture fixtureA, int indexA,
			Fixture fixtureB, int indexB)
		{
			// The pool may hand back a used instance, which is why Initialize and the delegate are
			// set on every creation.
			UniversalContact result = allocator.UniversalContactObjects.GetObject();
			result.Initialize(allocator, fixtureA, indexA, fixtureB, indexB);
			result._evaluateFnc = SChainAndCircleContactEvaluate;
			return result;
		}

		private static void ChainAndCircleContact_Evaluate(Allocator allocator, Contact contact, ref Manifold manifold, ref Transform2D xfA, ref Transform2D xfB)
		{
			// Fixture A must hold the chain and fixture B a circle, or the casts throw; indexA
			// picks which chain segment collides.
			ChainShape chain = (ChainShape)contact.m_fixtureA.GetShape();

			// A fresh EdgeShape is filled with that child segment on each evaluation and then
			// collided like a plain edge.
			EdgeShape edge = new EdgeShape();
			chain.GetChildEdge(edge, contact.m_indexA);
			Physics.CollideEdgeAndCircle(ref manifold, edge, ref xfA, (CircleShape)contact.m_fixtureB.GetShape(), ref xfB);
		}

		#endregion

		#region ChainAndPolygonContact

		/// <summary>
		/// Like the chain-circle factory, it keeps the given indices, since indexA selects a chain
		/// child; the single-child factories below pass 0.
		/// </summary>
		internal static Contact ChainAndPolygonContact_Create(Allocator allocator, Fixture fixtureA, int indexA,
			Fixture fixtureB, int indexB)
		{
			UniversalContact result = allocator.UniversalContactObjects.GetObject();
			result.Initialize(allocator, fixtureA, indexA, fixtureB, indexB);
			result._evaluateFnc = SChainAndPolygonContactEvaluate;
			return result;
		}

		private static void ChainAndPolygonContact_Evaluate(Allocator allocator, Contact contact, ref Manifold manifold,
			ref Transform2D xfA, ref Transform2D xfB)
		{
			ChainShape chain = (ChainShape)contact.m_fixtureA.GetShape();

			EdgeShape edge = new EdgeShape();
			chain.GetChildEdge(edge, contact.m_indexA);
			// The polygon routines take the allocator, while the circle routines here are called
			// without it.
			Physics.CollideEdgeAndPolygon(allocator, ref manifold, edge, ref xfA, (PolygonShape)contact.m_fixtureB.GetShape(), ref xfB);
		}

		#endregion

		internal static Contact CircleContact_Create(Allocator allocator, Fixture fixtureA, int indexA, Fixture fixtureB, int indexB)
		{
			UniversalContact result = allocator.UniversalContactObjects.GetObject();
			// indexA and indexB are ignored; both child indices are stored as 0.
			result.Initialize(allocator, fixtureA, 0, fixtureB, 0);
			result._evaluateFnc = SCircleContactEvaluate;
			return result;
		}

		private static void CircleContact_Evaluate(Allocator allocator, Contact contact, ref Manifold manifold, ref Transform2D xfA, ref Transform2D xfB)
		{
			Physics.CollideCircles(ref manifold,
				(CircleShape)contact.m_fixtureA.GetShape(), ref xfA,
				(CircleShape)contact.m_fixtureB.GetShape(), ref xfB);
		}

		#region EdgeAndCircleContact

		internal static Contact EdgeAndCircleContact_Create(Allocator allocator, Fixture fixtureA, int indexA, Fixture fixtureB, int indexB)
		{
			UniversalContact result = allocator.UniversalContactObjects.GetObject();
			result.Initialize(allocator, fixtureA, 0, fixtureB, 0);
			result._evaluateFnc = SEdgeAndCircleContactEvaluate;
			return result;
		}

		private static void EdgeAndCircleContact_Evaluate(Allocator allocator, Contact contact, ref Manifold manifold, ref Transform2D xfA, ref Transform2D xfB)
		{
			// Fixture A must be an edge and B a circle; a reversed pair makes the casts throw.
			Physics.CollideEdgeAndCircle(ref manifold,
				(EdgeShape)contact.m_fixtureA.GetShape(), ref xfA,
				(CircleShape)contact.m_fixtureB.GetShape(), ref xfB);
		}

		#endregion

		#region EdgeAndPolygonContact

		internal static Contact EdgeAndPolygonContact_Create(Allocator allocator, Fixture fixtureA, int indexA, Fixture fixtureB, int indexB)
		{
			UniversalContact result = allocator.UniversalContactObjects.GetObject();
			result.Initialize(allocator, fixtureA, 0, fixtureB, 0);
			result._evaluateFnc = SEdgeAndPolygonContactEvaluate;
			return result;
		}

		private static void EdgeAndPolygonContact_Evaluate(Allocator allocator, Contact contact, ref Manifold manifold, ref Transform2D xfA, ref Transform2D xfB)
		{
			// Same edge-first order as above, with a polygon on fixture B.
			Physics.CollideEdgeAndPolygon(allocator, ref manifold,
				(EdgeShape)contact.m_fixtureA.GetShape(), ref xfA,
				(PolygonShape)contact.m_fixtureB.GetShape(), ref xfB);
		}

		#endregion

		#region PolygonAndCircleContact

		internal static Contact PolygonAndCircleContact_Create(Allocator allocator, Fixture fixtureA, int indexA,
			Fixture fixtureB, int indexB)
		{
			UniversalContact result = allocator.UniversalContactObjects.GetObject();
			result.Initialize(allocator, fixtureA, 0, fixtureB, 0);
			result._evaluateFnc = SPolygonAndCircleContactEvaluate;
			return result;
		}

		private static void PolygonAndCircleContact_Evaluate(Allocator allocator, Contact contact, ref Manifold manifold, ref Transform2D xfA, ref Transform2D xfB)
		{
			// Polygon on fixture A, circle on fixture B; the casts fail for the reverse order.
			Physics.CollidePolygonAndCircle(ref manifold,
				(PolygonShape)contact.m_fixtureA.GetShape(), ref xfA,
				(CircleShape)contact.m_fixtureB.GetShape(), ref xfB);
		}

		#endregion

		#region PolygonContact

		internal static Contact PolygonContact_Create(Allocator allocator, Fixture fixtureA, int indexA, Fixture fixtureB, int indexB)
		{
			UniversalContact result = allocator.UniversalContactObjects.GetObject();
			result.Initialize(allocator, fixtureA, 0, fixtureB, 0);
			result._evaluateFnc = SPolygonContactEvaluate;
			return result;
		}

		private static void PolygonContact_Evaluate(Allocator allocator, Contact contact, ref Manifold manifold, ref Transform2D xfA, ref Transform2D xfB)
		{
			Physics.CollidePolygons(allocator, ref manifold,
				(PolygonShape)contact.m_fixtureA.GetShape(), ref xfA,
				(PolygonShape)contact.m_fixtureB.GetShape(), ref xfB);
		}

		#endregion
	}
}
