/*
 * Turns broad-phase overlaps into contacts and keeps them for their lifetime. FindNewContacts lets
 * the broad phase report pairs to AddPair. AddPair rejects same-body, duplicate and filtered
 * pairs, and links each new contact into the world list and into both bodies' edge lists. Collide
 * walks that list each step, destroying contacts whose filter now fails or whose proxies stopped
 * overlapping, and updating the rest. Destroy removes all three links and reports EndContact for
 * contacts that were touching.
 */
using Evtero.Physics.Collision;
using Evtero.Physics.Common;
using Evtero.Physics.Dynamics.Contacts;

namespace Evtero.Physics.Dynamics
{
	/// <summary>
	/// Keeps the world's contacts: creates one for each new broad-phase pair that may collide,
	/// updates their manifolds each step and destroys those whose boxes stopped overlapping.
	/// </summary>
	internal class ContactManager
	{
		internal readonly BroadPhase m_broadPhase;
		internal Contact m_contactList;
		internal int m_contactCount;
		internal ContactFilter m_contactFilter = new ContactFilter();
		internal IContactListener m_contactListener;
		private readonly Allocator m_allocator;
		/// <summary>
		/// Made once in the constructor, so each FindNewContacts call reuses one delegate instead
		/// of creating a new one.
		/// </summary>
		private readonly System.Action<object, object> _addPair;

		public ContactManager(Allocator allocator)
		{
			m_allocator = allocator;
			m_broadPhase = new BroadPhase(allocator);
			_addPair = AddPair;
		}

		public void FindNewContacts()
		{
			m_broadPhase.UpdatePairs(_addPair);
		}

		private void AddPair(object proxyUserDataA, object proxyUserDataB)
		{
			var proxyA = (FixtureProxy)proxyUserDataA;
			var proxyB = (FixtureProxy)proxyUserDataB;

			Fixture fixtureA = proxyA.Fixture;
			Fixture fixtureB = proxyB.Fixture;
			int indexA = proxyA.ChildIndex;
			int indexB = proxyB.ChildIndex;
			Body bodyA = fixtureA.GetBody();
			Body bodyB = fixtureB.GetBody();

			// Fixtures of the same body never get a contact with each other.
			if (bodyA == bodyB)
			{
				return;
			}

			// Is there a contact for this pair already?
			for (ContactEdge edge = bodyB.GetContactList(); edge != null; edge = edge.Next)
			{
				// A pair may be stored either way round, so a match in either order of fixtures
				// and child indices counts as an existing contact.
				if (edge.Other == bodyA)
				{
					Fixture fA = edge.Contact.m_fixtureA;
					Fixture fB = edge.Contact.m_fixtureB;
					int iA = edge.Contact.m_indexA;
					int iB = edge.Contact.m_indexB;
					if ((fA == fixtureA && fB == fixtureB && iA == indexA && iB == indexB)
						|| (fA == fixtureB && fB == fixtureA && iA == indexB && iB == indexA))
					{
						return;
					}
				}
			}

			// Body-type and joint rules are checked before the user filter; a refusal from either
			// leaves no contact.
			if (!bodyB.ShouldCollide(bodyA))
			{
				return;
			}
			if (m_contactFilter != null && !m_contactFilter.ShouldCollide(fixtureA, fixtureB))
			{
				return;
			}

			Contact c = Contact.Create(m_allocator, fixtureA, indexA, fixtureB, indexB);
			// When Create gives null, no contact is kept for this pair.
			if (c == null)
			{
				return;
			}

			// Create may have swapped the fixtures.
			fixtureA = c.m_fixtureA;
			fixtureB = c.m_fixtureB;
			bodyA = fixtureA.GetBody();
			bodyB = fixtureB.GetBody();

			// Head insertion into the world's doubly linked list. Below, m_nodeA goes on bodyA's
			// list pointing at bodyB, and m_nodeB the reverse, so each body finds its contacts and
			// the other body.
			c.m_prev = null;
			c.m_next = m_contactList;
			if (m_contactList != null)
			{
				m_contactList.m_prev = c;
			}
			m_contactList = c;

			c.m_nodeA.Contact = c;
			c.m_nodeA.Other = bodyB;
			c.m_nodeA.Prev = null;
			c.m_nodeA.Next = bodyA.m_contactList;
			if (bodyA.m_contactList != null)
			{
				bodyA.m_contactList.Prev = c.m_nodeA;
			}
			bodyA.m_contactList = c.m_nodeA;

			c.m_nodeB.Contact = c;
			c.m_nodeB.Other = bodyA;
			c.m_nodeB.Prev = null;
			c.m_nodeB.Next = bodyB.m_contactList;
			if (bodyB.m_contactList != null)
			{
				bodyB.m_contactList.Prev = c.m_nodeB;
			}
			bodyB.m_contactList = c.m_nodeB;

			++m_contactCount;
		}

		public void Destroy(Contact c)
		{
			Fixture fixtureA = c.m_fixtureA;
			Fixture fixtureB = c.m_fixtureB;
			Body bodyA = fixtureA.GetBody();
			Body bodyB = fixtureB.GetBody();

			// EndContact is sent before any unlinking, and only for contacts that are touching.
			if (m_contactListener != null && c.IsTouching())
			{
				m_contactListener.EndContact(c);
			}

			// Neighbours are joined around c, and the list head moves on when c was first; each
			// body's edge list is handled the same way.
			if (c.m_prev != null) c.m_prev.m_next = c.m_next;
			if (c.m_next != null) c.m_next.m_prev = c.m_prev;
			if (c == m_contactList) m_contactList = c.m_next;

			if (c.m_nodeA.Prev != null) c.m_nodeA.Prev.Next = c.m_nodeA.Next;
			if (c.m_nodeA.Next != null) c.m_nodeA.Next.Prev = c.m_nodeA.Prev;
			if (c.m_nodeA == bodyA.m_contactList) bodyA.m_contactList = c.m_nodeA.Next;

			if (c.m_nodeB.Prev != null) c.m_nodeB.Prev.Next = c.m_nodeB.Next;
			if (c.m_nodeB.Next != null) c.m_nodeB.Next.Prev = c.m_nodeB.Prev;
			if (c.m_nodeB == bodyB.m_contactList) bodyB.m_contactList = c.m_nodeB.Next;

			// The contact is handed back to the allocator only after all three links are gone.
			Contact.Destroy(m_allocator, c);
			--m_contactCount;
		}

		/// <summary>
		/// The narrow phase: refilters flagged contacts, drops those whose boxes parted and updates
		/// the rest where a body is awake.
		/// </summary>
		public void Collide()
		{
			Contact c = m_contactList;
			while (c != null)
			{
				Fixture fixtureA = c.m_fixtureA;
				Fixture fixtureB = c.m_fixtureB;
				int indexA = c.m_indexA;
				int indexB = c.m_indexB;
				Body bodyA = fixtureA.GetBody();
				Body bodyB = fixtureB.GetBody();

				// The Filter flag marks contacts whose filtering must be redone. On failure, the
				// next contact is saved before Destroy unlinks this one.
				if ((c.m_flags & Contact.ContactFlags.Filter) != 0)
				{
					if (!bodyB.ShouldCollide(bodyA) || (m_contactFilter != null && !m_contactFilter.ShouldCollide(fixtureA, fixtureB)))
					{
						Contact cNuke = c;
						c = cNuke.m_next;
						Destroy(cNuke);
						continue;
					}
					c.m_flags &= ~Contact.ContactFlags.Filter;
				}

				bool activeA = bodyA.IsAwake() && bodyA.m_type != BodyType.Static;
				bool activeB = bodyB.IsAwake() && bodyB.m_type != BodyType.Static;
				// When neither body is awake and non-static, the contact is left as it is and not
				// updated.
				if (!activeA && !activeB)
				{
					c = c.m_next;
					continue;
				}

				int proxyIdA = fixtureA.m_proxies[indexA].ProxyId;
				int proxyIdB = fixtureB.m_proxies[indexB].ProxyId;
				// Once the broad phase reports that the proxies no longer overlap, the contact is
				// destroyed. Through Destroy, touching ones still get EndContact.
				if (!m_broadPhase.TestOverlap(proxyIdA, proxyIdB))
				{
					Contact cNuke = c;
					c = cNuke.m_next;
					Destroy(cNuke);
					continue;
				}

				// Only contacts that survived the checks update, with the listener passed through.
				c.Update(m_allocator, m_contactListener);
				c = c.m_next;
			}
		}
	}
}
