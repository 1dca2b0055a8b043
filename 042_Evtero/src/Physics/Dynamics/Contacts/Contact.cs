using Evtero.Physics.Collision;
using Evtero.Physics.Collision.Shapes;
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Contacts
{
	/// <summary> Fills the manifold of one contact for the two bodies' transforms. </summary>
	internal delegate void ContactEvaluateFcn(Allocator allocator, Contact contact, ref Manifold manifold, ref Transform2D xfA, ref Transform2D xfB);

	internal delegate Contact ContactCreateFcn(Allocator allocator, Fixture fixtureA, int indexA, Fixture fixtureB, int indexB);

	/// <summary>
	/// A pair of fixture children whose boxes overlap. It exists as long as the boxes do; it is
	/// touching while the manifold has points. Contacts come from the allocator's pool.
	/// </summary>
	public abstract class Contact
	{
		[System.Flags]
		internal enum ContactFlags
		{
			/// <summary> Used when crawling the contact graph to build islands. </summary>
			Island = 0x0001,
			Touching = 0x0002,
			Enabled = 0x0004,
			/// <summary> The filter changed: look at the pair again. </summary>
			Filter = 0x0008
		}

		private static readonly ContactCreateFcn[,] s_createFcns = CreateTable();

		internal ContactFlags m_flags;
		internal Contact m_prev;
		internal Contact m_next;
		internal ContactEdge m_nodeA;
		internal ContactEdge m_nodeB;
		internal Fixture m_fixtureA;
		internal Fixture m_fixtureB;
		internal int m_indexA;
		internal int m_indexB;
		internal Manifold m_manifold;
		internal float m_friction;
		internal float m_restitution;
		internal float m_tangentSpeed;

		private static ContactCreateFcn[,] CreateTable()
		{
			var table = new ContactCreateFcn[(int)ShapeType.TypeCount, (int)ShapeType.TypeCount];
			table[(int)ShapeType.Circle, (int)ShapeType.Circle] = UniversalContact.CircleContact_Create;
			table[(int)ShapeType.Polygon, (int)ShapeType.Circle] = UniversalContact.PolygonAndCircleContact_Create;
			table[(int)ShapeType.Polygon, (int)ShapeType.Polygon] = UniversalContact.PolygonContact_Create;
			table[(int)ShapeType.Edge, (int)ShapeType.Circle] = UniversalContact.EdgeAndCircleContact_Create;
			table[(int)ShapeType.Edge, (int)ShapeType.Polygon] = UniversalContact.EdgeAndPolygonContact_Create;
			table[(int)ShapeType.Chain, (int)ShapeType.Circle] = UniversalContact.ChainAndCircleContact_Create;
			table[(int)ShapeType.Chain, (int)ShapeType.Polygon] = UniversalContact.ChainAndPolygonContact_Create;
			return table;
		}

		/// <summary>
		/// A contact for the two children, with the fixtures swapped where only the other order has
		/// a routine; null when the shapes never collide (edge or chain against edge or chain).
		/// </summary>
		internal static Contact Create(Allocator allocator, Fixture fixtureA, int indexA, Fixture fixtureB, int indexB)
		{
			int typeA = (int)fixtureA.GetShapeType();
			int typeB = (int)fixtureB.GetShapeType();
			ContactCreateFcn create = s_createFcns[typeA, typeB];
			if (create != null)
			{
				return create(allocator, fixtureA, indexA, fixtureB, indexB);
			}
			create = s_createFcns[typeB, typeA];
			if (create != null)
			{
				return create(allocator, fixtureB, indexB, fixtureA, indexA);
			}
			return null;
		}

		internal static void Destroy(Allocator allocator, Contact contact)
		{
			if (contact.m_manifold.PointCount > 0 && !contact.m_fixtureA.IsSensor() && !contact.m_fixtureB.IsSensor())
			{
				contact.m_fixtureA.GetBody().SetAwake(true);
				contact.m_fixtureB.GetBody().SetAwake(true);
			}
			UniversalContact.Any_Destroy(allocator, contact);
		}

		internal void Initialize(Allocator allocator, Fixture fixtureA, int indexA, Fixture fixtureB, int indexB)
		{
			m_flags = ContactFlags.Enabled;
			m_fixtureA = fixtureA;
			m_fixtureB = fixtureB;
			m_indexA = indexA;
			m_indexB = indexB;
			m_manifold = default(Manifold);
			m_prev = null;
			m_next = null;
			m_nodeA = allocator.ContactEdgeObjects.GetObject();
			m_nodeB = allocator.ContactEdgeObjects.GetObject();
			m_nodeA.Contact = null; m_nodeA.Prev = null; m_nodeA.Next = null; m_nodeA.Other = null;
			m_nodeB.Contact = null; m_nodeB.Prev = null; m_nodeB.Next = null; m_nodeB.Other = null;
			m_friction = Settings.MixFriction(fixtureA.m_friction, fixtureB.m_friction);
			m_restitution = Settings.MixRestitution(fixtureA.m_restitution, fixtureB.m_restitution);
			m_tangentSpeed = 0.0f;
			_allocator = allocator;
		}

		private Allocator _allocator;

		/// <summary> Lets go of everything the contact holds, before it goes back to its pool. </summary>
		internal void Cleanup()
		{
			if (_allocator != null)
			{
				_allocator.ContactEdgeObjects.ReleaseObject(m_nodeA);
				_allocator.ContactEdgeObjects.ReleaseObject(m_nodeB);
				_allocator = null;
			}
			m_nodeA = null;
			m_nodeB = null;
			m_fixtureA = null;
			m_fixtureB = null;
			m_prev = null;
			m_next = null;
		}

		public abstract void Evaluate(Allocator allocator, ref Manifold manifold, ref Transform2D xfA, ref Transform2D xfB);

		public Manifold GetManifold() { return m_manifold; }

		public bool IsTouching() { return (m_flags & ContactFlags.Touching) != 0; }

		/// <summary> A listener may disable a contact in PreSolve for the current step. </summary>
		public void SetEnabled(bool flag)
		{
			if (flag) m_flags |= ContactFlags.Enabled; else m_flags &= ~ContactFlags.Enabled;
		}

		public bool IsEnabled() { return (m_flags & ContactFlags.Enabled) != 0; }

		public Contact GetNext() { return m_next; }

		public Fixture GetFixtureA() { return m_fixtureA; }

		public Fixture GetFixtureB() { return m_fixtureB; }

		public int GetChildIndexA() { return m_indexA; }

		public int GetChildIndexB() { return m_indexB; }

		public float GetFriction() { return m_friction; }

		public void SetFriction(float friction) { m_friction = friction; }

		public float GetRestitution() { return m_restitution; }

		public void SetRestitution(float restitution) { m_restitution = restitution; }

		internal void FlagForFiltering() { m_flags |= ContactFlags.Filter; }

		/// <summary>
		/// Recomputes the manifold, carries the impulses of matching points over for warm
		/// starting, and tells the listener when touching begins, ends or is about to be solved.
		/// </summary>
		internal void Update(Allocator allocator, IContactListener listener)
		{
			Manifold oldManifold = m_manifold;
			m_flags |= ContactFlags.Enabled;

			bool touching;
			bool wasTouching = (m_flags & ContactFlags.Touching) != 0;
			bool sensor = m_fixtureA.IsSensor() || m_fixtureB.IsSensor();

			Body bodyA = m_fixtureA.GetBody();
			Body bodyB = m_fixtureB.GetBody();
			Transform2D xfA = bodyA.m_xf;
			Transform2D xfB = bodyB.m_xf;

			if (sensor)
			{
				touching = Physics.TestOverlap(allocator, m_fixtureA.GetShape(), m_indexA, m_fixtureB.GetShape(), m_indexB, ref xfA, ref xfB);
				// Sensors make no manifold.
				m_manifold.PointCount = 0;
			}
			else
			{
				Evaluate(allocator, ref m_manifold, ref xfA, ref xfB);
				touching = m_manifold.PointCount > 0;

				for (int i = 0; i < m_manifold.PointCount; ++i)
				{
					ManifoldPoint mp2 = m_manifold.Points[i];
					mp2.NormalImpulse = 0.0f;
					mp2.TangentImpulse = 0.0f;
					uint id2 = mp2.Id.Key;
					for (int j = 0; j < oldManifold.PointCount; ++j)
					{
						ManifoldPoint mp1 = oldManifold.Points[j];
						if (mp1.Id.Key == id2)
						{
							mp2.NormalImpulse = mp1.NormalImpulse;
							mp2.TangentImpulse = mp1.TangentImpulse;
							break;
						}
					}
					m_manifold.Points[i] = mp2;
				}

				if (touching != wasTouching)
				{
					bodyA.SetAwake(true);
					bodyB.SetAwake(true);
				}
			}

			if (touching) m_flags |= ContactFlags.Touching; else m_flags &= ~ContactFlags.Touching;

			if (listener != null)
			{
				if (!wasTouching && touching)
				{
					listener.BeginContact(this);
				}
				if (wasTouching && !touching)
				{
					listener.EndContact(this);
				}
				if (!sensor && touching)
				{
					listener.PreSolve(this, ref oldManifold);
				}
			}
		}

		internal void GetWorldManifold(out WorldManifold worldManifold)
		{
			worldManifold = default(WorldManifold);
			Body bodyA = m_fixtureA.GetBody();
			Body bodyB = m_fixtureB.GetBody();
			worldManifold.Initialize(ref m_manifold, ref bodyA.m_xf, m_fixtureA.GetShape().Radius, ref bodyB.m_xf, m_fixtureB.GetShape().Radius);
		}
	}
}
