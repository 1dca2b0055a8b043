/*
 * Owns the body and joint lists, shares its allocator with a ContactManager that keeps the
 * contacts, and advances everything through Step. Bodies and joints sit in doubly linked lists
 * with new items at the head, and each joint is also linked into both of its bodies' joint lists
 * through two edges. Step finds contacts for new fixtures, locks the world, collides, groups awake
 * bodies into islands by depth-first search over touching contacts and joints, and solves each
 * island. It then syncs broad-phase proxies and finds new pairs. Create and destroy calls throw
 * while the world is locked. Queries, ray casts and drawing borrow pooled helpers from the
 * allocator.
 */
using System;
using System.Collections.Generic;
using Evtero.Physics.Collision;
using Evtero.Physics.Collision.Shapes;
using Evtero.Physics.Common;
using Evtero.Physics.Dynamics.Contacts;
using Evtero.Physics.Dynamics.Joints;

namespace Evtero.Physics.Dynamics
{
	/// <summary>
	/// The physics world: owns the bodies, joints and contacts and steps them. Everything it
	/// takes temporary storage from lives in its allocator, which Dispose empties.
	/// </summary>
	public class World : IDisposable
	{
		/// <summary>
		/// Pools the island, body stack, query and ray-cast wrappers and vector arrays used below;
		/// the ContactManager is built on this same allocator.
		/// </summary>
		internal readonly Allocator m_allocator = new Allocator();
		internal readonly ContactManager m_contactManager;

		private Body m_bodyList;
		private Joint m_jointList;
		private int m_bodyCount;
		private int m_jointCount;

		private Vector2D m_gravity;
		private bool m_allowSleep = true;
		private bool m_warmStarting = true;
		private bool m_locked;
		/// <summary>
		/// When set, the next Step calls FindNewContacts before colliding and then clears the flag.
		/// </summary>
		internal bool m_newFixture;
		/// <summary>
		/// Inverse of the last positive time step, used to compute dtRatio. It starts at zero, so
		/// the first Step gets dtRatio 0 and any warm-start impulses are scaled to nothing.
		/// </summary>
		private float m_inv_dt0;

		private IDestructionListener m_destructionListener;
		private DrawListener m_debugDraw;

		public World(Vector2D gravity)
		{
			m_gravity = gravity;
			m_contactManager = new ContactManager(m_allocator);
		}

		public void SetDestructionListener(IDestructionListener listener) { m_destructionListener = listener; }

		public void SetContactListener(IContactListener listener) { m_contactManager.m_contactListener = listener; }

		public void SetContactFilter(ContactFilter filter) { m_contactManager.m_contactFilter = filter; }

		public void SetDebugDraw(DrawListener debugDraw) { m_debugDraw = debugDraw; }

		public void SetGravity(ref Vector2D gravity) { m_gravity = gravity; }

		public Vector2D GetGravity() { return m_gravity; }

		public void SetAllowSleeping(bool flag)
		{
			// Setting the current value again does nothing; turning sleeping off wakes every body,
			// and turning it on wakes none.
			if (flag == m_allowSleep)
			{
				return;
			}
			m_allowSleep = flag;
			if (!m_allowSleep)
			{
				for (Body b = m_bodyList; b != null; b = b.m_next)
				{
					b.SetAwake(true);
				}
			}
		}

		public void SetWarmStarting(bool flag) { m_warmStarting = flag; }

		/// <summary> True while Step runs; bodies, fixtures and joints cannot be changed then. </summary>
		public bool IsLocked() { return m_locked; }

		public Body GetBodyList() { return m_bodyList; }

		public Joint GetJointList() { return m_jointList; }

		public Contact GetContactList() { return m_contactManager.m_contactList; }

		public int GetBodyCount() { return m_bodyCount; }

		public int GetJointCount() { return m_jointCount; }

		public int GetContactCount() { return m_contactManager.m_contactCount; }

		/// <summary>
		/// The new body is inserted at the head, so GetBodyList returns the newest body first.
		/// </summary>
		public Body CreateBody(ref BodyDef def)
		{
			CheckUnlocked();
			var b = new Body(ref def, this);
			b.m_prev = null;
			b.m_next = m_bodyList;
			if (m_bodyList != null)
			{
				m_bodyList.m_prev = b;
			}
			m_bodyList = b;
			++m_bodyCount;
			return b;
		}

		/// <summary>
		/// Destroys a body with its joints, contacts and fixtures; the destruction listener hears
		/// about the joints and fixtures.
		/// </summary>
		public void DestroyBody(Body b)
		{
			CheckUnlocked();

			// Each joint is announced to the listener and then destroyed, which also unlinks it
			// from the other body and wakes both bodies. The next edge is read first because
			// DestroyJoint nulls this edge's links.
			JointEdge je = b.m_jointList;
			while (je != null)
			{
				JointEdge je0 = je;
				je = je.Next;
				m_destructionListener?.SayGoodbye(je0.Joint);
				DestroyJoint(je0.Joint);
				b.m_jointList = je;
			}
			b.m_jointList = null;

			// The next edge is read before each contact is destroyed inside the loop.
			ContactEdge ce = b.m_contactList;
			while (ce != null)
			{
				ContactEdge ce0 = ce;
				ce = ce.Next;
				m_contactManager.Destroy(ce0.Contact);
			}
			b.m_contactList = null;

			// The listener hears of each fixture before its broad-phase proxies are removed, and
			// each fixture's m_body is then nulled.
			Fixture f = b.m_fixtureList;
			while (f != null)
			{
				Fixture f0 = f;
				f = f.m_next;
				m_destructionListener?.SayGoodbye(f0);
				f0.DestroyProxies(m_contactManager.m_broadPhase);
				f0.m_body = null;
			}
			b.m_fixtureList = null;
			b.m_fixtureCount = 0;

			if (b.m_prev != null) b.m_prev.m_next = b.m_next;
			if (b.m_next != null) b.m_next.m_prev = b.m_prev;
			if (b == m_bodyList) m_bodyList = b.m_next;
			b.m_world = null;
			--m_bodyCount;
		}

		/// <summary>
		/// Each overload builds the concrete joint from its definition and hands it to AddJoint,
		/// which performs the lock check and all the linking.
		/// </summary>
		public Joint CreateJoint(ref DistanceJointDef def) { return AddJoint(new DistanceJoint(ref def)); }

		public Joint CreateJoint(ref FrictionJointDef def) { return AddJoint(new FrictionJoint(ref def)); }

		public Joint CreateJoint(ref GearJointDef def) { return AddJoint(new GearJoint(ref def)); }

		public Joint CreateJoint(ref MotorJointDef def) { return AddJoint(new MotorJoint(ref def)); }

		public Joint CreateJoint(ref PrismaticJointDef def) { return AddJoint(new PrismaticJoint(ref def)); }

		public Joint CreateJoint(ref PulleyJointDef def) { return AddJoint(new PulleyJoint(ref def)); }

		public Joint CreateJoint(ref RevoluteJointDef def) { return AddJoint(new RevoluteJoint(ref def)); }

		public Joint CreateJoint(ref RopeJointDef def) { return AddJoint(new RopeJoint(ref def)); }

		public Joint CreateJoint(ref WeldJointDef def) { return AddJoint(new WeldJoint(ref def)); }

		public Joint CreateJoint(ref WheelJointDef def) { return AddJoint(new WheelJoint(ref def)); }

		/// <summary>
		/// Links the joint into the world and both bodies; bodies it connects without colliding
		/// lose their contacts, which are flagged to be filtered again.
		/// </summary>
		private Joint AddJoint(Joint j)
		{
			CheckUnlocked();

			j.m_prev = null;
			j.m_next = m_jointList;
			if (m_jointList != null)
			{
				m_jointList.m_prev = j;
			}
			m_jointList = j;
			++m_jointCount;

			Body bodyA = j.m_bodyA;
			Body bodyB = j.m_bodyB;

			// Each edge records the joint and the body at its other end, so walking one body's
			// joint list reaches its neighbours; the island search in Solve relies on this.
			j.m_edgeA.Joint = j;
			j.m_edgeA.Other = bodyB;
			j.m_edgeA.Prev = null;
			j.m_edgeA.Next = bodyA.m_jointList;
			if (bodyA.m_jointList != null) bodyA.m_jointList.Prev = j.m_edgeA;
			bodyA.m_jointList = j.m_edgeA;

			j.m_edgeB.Joint = j;
			j.m_edgeB.Other = bodyA;
			j.m_edgeB.Prev = null;
			j.m_edgeB.Next = bodyB.m_jointList;
			if (bodyB.m_jointList != null) bodyB.m_jointList.Prev = j.m_edgeB;
			bodyB.m_jointList = j.m_edgeB;

			// Contacts between the pair are found through bodyB's list alone, as edges whose Other
			// is bodyA. They are flagged so the contact filter is applied again with this joint
			// present.
			if (!j.m_collideConnected)
			{
				for (ContactEdge edge = bodyB.GetContactList(); edge != null; edge = edge.Next)
				{
					if (edge.Other == bodyA)
					{
						edge.Contact.FlagForFiltering();
					}
				}
			}
			return j;
		}

		public void DestroyJoint(Joint j)
		{
			CheckUnlocked();

			bool collideConnected = j.m_collideConnected;

			if (j.m_prev != null) j.m_prev.m_next = j.m_next;
			if (j.m_next != null) j.m_next.m_prev = j.m_prev;
			if (j == m_jointList) m_jointList = j.m_next;

			Body bodyA = j.m_bodyA;
			Body bodyB = j.m_bodyB;
			// Both bodies are woken, so the next Step can seed islands from them again.
			bodyA.SetAwake(true);
			bodyB.SetAwake(true);

			// The edge is removed from each body's list just as the joint was removed from the
			// world list, and then its links are nulled.
			if (j.m_edgeA.Prev != null) j.m_edgeA.Prev.Next = j.m_edgeA.Next;
			if (j.m_edgeA.Next != null) j.m_edgeA.Next.Prev = j.m_edgeA.Prev;
			if (j.m_edgeA == bodyA.m_jointList) bodyA.m_jointList = j.m_edgeA.Next;
			j.m_edgeA.Prev = null;
			j.m_edgeA.Next = null;

			if (j.m_edgeB.Prev != null) j.m_edgeB.Prev.Next = j.m_edgeB.Next;
			if (j.m_edgeB.Next != null) j.m_edgeB.Next.Prev = j.m_edgeB.Prev;
			if (j.m_edgeB == bodyB.m_jointList) bodyB.m_jointList = j.m_edgeB.Next;
			j.m_edgeB.Prev = null;
			j.m_edgeB.Next = null;

			--m_jointCount;

			// With the joint gone, contacts between the pair are flagged for filtering again, as
			// in AddJoint.
			if (!collideConnected)
			{
				for (ContactEdge edge = bodyB.GetContactList(); edge != null; edge = edge.Next)
				{
					if (edge.Other == bodyA)
					{
						edge.Contact.FlagForFiltering();
					}
				}
			}
		}

		/// <summary>
		/// Advances the world by timeStep seconds: finds new contacts, updates the contacts' manifolds,
		/// and solves each island of awake bodies with the given iteration counts.
		/// </summary>
		public void Step(float timeStep, int velocityIterations, int positionIterations)
		{
			// This runs before locking, so contacts for fixtures added since the last step exist
			// before Collide updates them.
			if (m_newFixture)
			{
				m_contactManager.FindNewContacts();
				m_newFixture = false;
			}

			m_locked = true;
			// The finally block clears the lock even if collision or solving throws, so the world
			// can still be edited afterwards.
			try
			{
				TimeStep step;
				step.dt = timeStep;
				step.velocityIterations = velocityIterations;
				step.positionIterations = positionIterations;
				step.inv_dt = timeStep > 0.0f ? 1.0f / timeStep : 0.0f;
				// Example: a previous step of 1/60 s (m_inv_dt0 = 60) and a current step of 1/30 s
				// give dtRatio 2, which doubles the warm-start impulses.
				step.dtRatio = m_inv_dt0 * timeStep;
				step.warmStarting = m_warmStarting;

				m_contactManager.Collide();

				// A zero or negative step still updates contacts but skips solving and keeps
				// m_inv_dt0, so the next positive step compares against the last real one.
				if (step.dt > 0.0f)
				{
					Solve(ref step);
				}
				if (step.dt > 0.0f)
				{
					m_inv_dt0 = step.inv_dt;
				}
				ClearForces();
			}
			finally
			{
				m_locked = false;
			}
		}

		/// <summary> Forces last one step; Step clears them. </summary>
		public void ClearForces()
		{
			for (Body body = m_bodyList; body != null; body = body.m_next)
			{
				body.m_force = Vector2D.Zero;
				body.m_torque = 0.0f;
			}
		}

		private void Solve(ref TimeStep step)
		{
			// The world's body, contact and joint counts bound the size of any one island, so a
			// single island sized to them is reused for every island in this step.
			Island island = m_allocator.IslandObjects.GetObject();
			island.Initialize(m_bodyCount, m_contactManager.m_contactCount, m_jointCount, m_allocator, m_contactManager.m_contactListener);

			// Island marks left from the previous step are cleared on every body, contact and
			// joint, so the search starts fresh.
			for (Body b = m_bodyList; b != null; b = b.m_next)
			{
				b.m_flags &= ~Body.BodyFlags.Island;
			}
			for (Contact c = m_contactManager.m_contactList; c != null; c = c.m_next)
			{
				c.m_flags &= ~Contact.ContactFlags.Island;
			}
			for (Joint j = m_jointList; j != null; j = j.m_next)
			{
				j.m_islandFlag = false;
			}

			Stack<Body> stack = m_allocator.StackOfBodyObjects.GetObject();
			stack.Clear();
			for (Body seed = m_bodyList; seed != null; seed = seed.m_next)
			{
				if ((seed.m_flags & Body.BodyFlags.Island) != 0)
				{
					continue;
				}
				// Sleeping, inactive and static bodies never start an island. A sleeping body
				// still joins an island when it is reached from an awake neighbour.
				if (!seed.IsAwake() || !seed.IsActive() || seed.m_type == BodyType.Static)
				{
					continue;
				}

				// Depth-first search of the constraint graph from the seed.
				island.Clear();
				stack.Push(seed);
				seed.m_flags |= Body.BodyFlags.Island;

				while (stack.Count > 0)
				{
					Body b = stack.Pop();
					island.Add(b);
					// Every body added to an island is woken, so touching an awake body rouses a
					// sleeping one.
					b.SetAwake(true);

					// Static bodies join islands but do not spread them.
					if (b.m_type == BodyType.Static)
					{
						continue;
					}

					for (ContactEdge ce = b.m_contactList; ce != null; ce = ce.Next)
					{
						Contact contact = ce.Contact;
						if ((contact.m_flags & Contact.ContactFlags.Island) != 0)
						{
							continue;
						}
						// Disabled, non-touching and sensor contacts neither join the island nor
						// connect its bodies.
						if (!contact.IsEnabled() || !contact.IsTouching())
						{
							continue;
						}
						if (contact.m_fixtureA.m_isSensor || contact.m_fixtureB.m_isSensor)
						{
							continue;
						}
						// Both bodies' contact lists reach the same contact; its island flag
						// ensures it is added only once.
						island.Add(contact);
						contact.m_flags |= Contact.ContactFlags.Island;

						Body other = ce.Other;
						if ((other.m_flags & Body.BodyFlags.Island) != 0)
						{
							continue;
						}
						stack.Push(other);
						other.m_flags |= Body.BodyFlags.Island;
					}

					for (JointEdge je = b.m_jointList; je != null; je = je.Next)
					{
						if (je.Joint.m_islandFlag)
						{
							continue;
						}
						Body other = je.Other;
						// Joints whose other body is inactive are left out of the island entirely.
						if (!other.IsActive())
						{
							continue;
						}
						// The joint is added even when the other body was already reached, because
						// the island needs every constraint between its bodies.
						island.Add(je.Joint);
						je.Joint.m_islandFlag = true;

						if ((other.m_flags & Body.BodyFlags.Island) != 0)
						{
							continue;
						}
						stack.Push(other);
						other.m_flags |= Body.BodyFlags.Island;
					}
				}

				island.Solve(ref step, ref m_gravity, m_allowSleep);

				// Static bodies may take part in other islands.
				for (int i = 0; i < island.m_bodyCount; ++i)
				{
					// Non-static bodies keep their island flag. This stops them seeding another
					// island and also marks them for the proxy update below.
					Body b = island.m_bodies[i];
					if (b.m_type == BodyType.Static)
					{
						b.m_flags &= ~Body.BodyFlags.Island;
					}
				}
			}
			stack.Clear();
			m_allocator.StackOfBodyObjects.ReleaseObject(stack);
			island.Destroy();
			m_allocator.IslandObjects.ReleaseObject(island);

			// Move the broad-phase proxies of the bodies that moved, then look for new pairs.
			for (Body b = m_bodyList; b != null; b = b.m_next)
			{
				// Only bodies that were in an island this step and are not static have their
				// proxies moved; sleeping bodies that no island reached keep their old proxies.
				if ((b.m_flags & Body.BodyFlags.Island) == 0 || b.m_type == BodyType.Static)
				{
					continue;
				}
				b.SynchronizeFixtures();
			}
			m_contactManager.FindNewContacts();
		}

		/// <summary> Calls back each fixture whose box overlaps aabb until the callback returns false. </summary>
		public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
		{
			// The wrapper's fields are cleared after the query, so the pooled object holds no
			// callback or broad phase between uses.
			WorldQueryWrapper wrapper = m_allocator.WorldQueryWrapperObjects.GetObject();
			wrapper.BroadPhase = m_contactManager.m_broadPhase;
			wrapper.Callback = callback;
			m_contactManager.m_broadPhase.Query(wrapper.QueryCallback, ref aabb);
			wrapper.BroadPhase = null;
			wrapper.Callback = null;
			m_allocator.WorldQueryWrapperObjects.ReleaseObject(wrapper);
		}

		/// <summary>
		/// Casts a ray from point1 to point2 through the fixtures it meets. The callback gets the
		/// fixture, point, normal and fraction and returns the new maximum fraction: -1 to skip the
		/// fixture, 0 to stop, the fraction to clip to the closest hit, 1 to go on.
		/// </summary>
		public void RayCast(Func<Fixture, Vector2D, Vector2D, float, float> callback, Vector2D point1, Vector2D point2)
		{
			WorldRayCastWrapper wrapper = m_allocator.WorldRayCastWrapperObjects.GetObject();
			wrapper.BroadPhase = m_contactManager.m_broadPhase;
			wrapper.Callback = callback;
			wrapper.RayCast(point1, point2);
			wrapper.BroadPhase = null;
			wrapper.Callback = null;
			m_allocator.WorldRayCastWrapperObjects.ReleaseObject(wrapper);
		}

		/// <summary>
		/// Draws what the debug draw's flags ask for: shapes (coloured by body state), joints,
		/// broad-phase boxes and centres of mass.
		/// </summary>
		public void DrawDebugData()
		{
			// Without a debug-draw listener, nothing is drawn.
			if (m_debugDraw == null)
			{
				return;
			}
			uint flags = m_debugDraw.GetFlags();

			if ((flags & DrawListener.ShapeBit) != 0)
			{
				for (Body b = m_bodyList; b != null; b = b.m_next)
				{
					Transform2D xf = b.m_xf;
					for (Fixture f = b.m_fixtureList; f != null; f = f.m_next)
					{
						ColorF color;
						// The first matching test wins: an inactive body gets the inactive colour
						// even if it is static, and sleep is shown only for bodies that are
						// neither static nor kinematic.
						if (!b.IsActive()) color = new ColorF(0.5f, 0.5f, 0.3f);
						else if (b.m_type == BodyType.Static) color = new ColorF(0.5f, 0.9f, 0.5f);
						else if (b.m_type == BodyType.Kinematic) color = new ColorF(0.5f, 0.5f, 0.9f);
						else if (!b.IsAwake()) color = new ColorF(0.6f, 0.6f, 0.6f);
						else color = new ColorF(0.9f, 0.7f, 0.7f);
						DrawShape(f, ref xf, ref color);
					}
				}
			}

			if ((flags & DrawListener.JointBit) != 0)
			{
				for (Joint j = m_jointList; j != null; j = j.m_next)
				{
					DrawJoint(j);
				}
			}

			if ((flags & DrawListener.AabbBit) != 0)
			{
				ColorF color = new ColorF(0.9f, 0.3f, 0.9f);
				// One pooled four-point array is refilled for every proxy box, with corners in the
				// order lower-left, lower-right, upper-right, upper-left.
				Vector2D[] vs = m_allocator.VectorArrays.GetArray(4);
				for (Body b = m_bodyList; b != null; b = b.m_next)
				{
					if (!b.IsActive())
					{
						continue;
					}
					for (Fixture f = b.m_fixtureList; f != null; f = f.m_next)
					{
						for (int i = 0; i < f.m_proxyCount; ++i)
						{
							// One fat box is drawn for each proxy of each fixture on an active
							// body.
							m_contactManager.m_broadPhase.GetFatAABB(f.m_proxies[i].ProxyId, out AABB aabb);
							vs[0] = aabb.LowerBound;
							vs[1] = new Vector2D(aabb.UpperBound.X, aabb.LowerBound.Y);
							vs[2] = aabb.UpperBound;
							vs[3] = new Vector2D(aabb.LowerBound.X, aabb.UpperBound.Y);
							m_debugDraw.DrawPolygon(vs, 4, ref color);
						}
					}
				}
				m_allocator.VectorArrays.ReleaseArray(vs);
			}

			if ((flags & DrawListener.CenterOfMassBit) != 0)
			{
				for (Body b = m_bodyList; b != null; b = b.m_next)
				{
					Transform2D xf = b.m_xf;
					// The drawn transform keeps the body's rotation but is placed at the centre of
					// mass rather than the body origin.
					xf.P = b.GetWorldCenter();
					m_debugDraw.DrawTransform(ref xf);
				}
			}
		}

		private void DrawShape(Fixture fixture, ref Transform2D xf, ref ColorF color)
		{
			// Local shape points are moved to world space with the body transform; shape types
			// that have no case here are not drawn.
			switch (fixture.GetShapeType())
			{
				case ShapeType.Circle:
				{
					var circle = (CircleShape)fixture.GetShape();
					Vector2D center = MathUtils.Mul(xf, circle.Position);
					// The body's local x direction, rotated into world space, is passed along so
					// the circle's rotation can be shown.
					Vector2D axis = MathUtils.Mul(xf.Q, new Vector2D(1.0f, 0.0f));
					m_debugDraw.DrawSolidCircle(ref center, circle.Radius, ref axis, ref color);
					break;
				}
				case ShapeType.Edge:
				{
					var edge = (EdgeShape)fixture.GetShape();
					Vector2D v1 = MathUtils.Mul(xf, edge.Vertex1);
					Vector2D v2 = MathUtils.Mul(xf, edge.Vertex2);
					m_debugDraw.DrawSegment(ref v1, ref v2, ref color);
					break;
				}
				case ShapeType.Chain:
				{
					var chain = (ChainShape)fixture.GetShape();
					// Consecutive vertices are joined, giving Count - 1 segments, with no segment
					// drawn from the last vertex back to the first.
					Vector2D v1 = MathUtils.Mul(xf, chain.Vertices[0]);
					for (int i = 1; i < chain.Count; ++i)
					{
						Vector2D v2 = MathUtils.Mul(xf, chain.Vertices[i]);
						m_debugDraw.DrawSegment(ref v1, ref v2, ref color);
						v1 = v2;
					}
					break;
				}
				case ShapeType.Polygon:
				{
					var poly = (PolygonShape)fixture.GetShape();
					// The array comes from the pool, and Count is passed along with it to the draw
					// call.
					Vector2D[] vertices = m_allocator.VectorArrays.GetArray(poly.Count);
					for (int i = 0; i < poly.Count; ++i)
					{
						vertices[i] = MathUtils.Mul(xf, poly.Vertices[i]);
					}
					m_debugDraw.DrawSolidPolygon(vertices, poly.Count, ref color);
					m_allocator.VectorArrays.ReleaseArray(vertices);
					break;
				}
			}
		}

		private void DrawJoint(Joint joint)
		{
			// x1 and x2 are the body origins, not the centres of mass.
			Vector2D x1 = joint.m_bodyA.m_xf.P;
			Vector2D x2 = joint.m_bodyB.m_xf.P;
			Vector2D p1 = joint.GetAnchorA();
			Vector2D p2 = joint.GetAnchorB();
			ColorF color = new ColorF(0.5f, 0.8f, 0.8f);

			// Distance and rope joints draw only the segment between anchors. Pulleys draw both
			// ropes plus the line between the ground anchors. Every other joint draws origin to
			// anchor on each body plus the link between the anchors.
			if (joint.m_type == JointType.Distance || joint.m_type == JointType.Rope)
			{
				m_debugDraw.DrawSegment(ref p1, ref p2, ref color);
			}
			else if (joint.m_type == JointType.Pulley)
			{
				var pulley = (PulleyJoint)joint;
				Vector2D s1 = pulley.GetGroundAnchorA();
				Vector2D s2 = pulley.GetGroundAnchorB();
				m_debugDraw.DrawSegment(ref s1, ref p1, ref color);
				m_debugDraw.DrawSegment(ref s2, ref p2, ref color);
				m_debugDraw.DrawSegment(ref s1, ref s2, ref color);
			}
			else
			{
				m_debugDraw.DrawSegment(ref x1, ref p1, ref color);
				m_debugDraw.DrawSegment(ref p1, ref p2, ref color);
				m_debugDraw.DrawSegment(ref x2, ref p2, ref color);
			}
		}

		private void CheckUnlocked()
		{
			// Every create and destroy method here calls this guard first, so structural changes
			// are refused while Step runs.
			if (m_locked)
			{
				throw new InvalidOperationException("The world is stepping.");
			}
		}

		/// <summary> Drops every body, joint and contact and empties the allocator's pools. </summary>
		public void Dispose()
		{
			// Destroying the head body repeatedly empties the list. Because every joint is linked
			// into its bodies' joint lists, all joints go with the bodies, and the listener hears
			// of each joint and fixture before the broad phase is destroyed.
			while (m_bodyList != null)
			{
				DestroyBody(m_bodyList);
			}
			m_contactManager.m_broadPhase.Destroy();
			m_allocator.Destroy();
		}
	}

	/// <summary> Turns broad-phase proxy hits of a world query into fixture callbacks. Pooled. </summary>
	public class WorldQueryWrapper
	{
		internal BroadPhase BroadPhase;
		internal Func<Fixture, bool> Callback;

		internal bool QueryCallback(int proxyId)
		{
			// The proxy's user data is its FixtureProxy, and the callback's result is returned to
			// the broad phase unchanged.
			var proxy = (FixtureProxy)BroadPhase.GetUserData(proxyId);
			return Callback(proxy.Fixture);
		}
	}

	/// <summary>
	/// Walks the broad phase's boxes along a ray and casts it against the fixtures' shapes,
	/// shortening the ray as the callback clips it. Pooled.
	/// </summary>
	public class WorldRayCastWrapper
	{
		internal BroadPhase BroadPhase;
		internal Func<Fixture, Vector2D, Vector2D, float, float> Callback;
		private RayCastInput _input;
		private readonly List<int> _candidates = new List<int>();

		/// <summary>
		/// Candidates are first gathered from the box spanning both endpoints and then tested in
		/// the order the broad phase reported them, not by distance, so a lowered MaxFraction
		/// affects only candidates tested later.
		/// </summary>
		internal void RayCast(Vector2D point1, Vector2D point2)
		{
			_input.P1 = point1;
			_input.P2 = point2;
			_input.MaxFraction = 1.0f;

			AABB box;
			box.LowerBound = MathUtils.Min(point1, point2);
			box.UpperBound = MathUtils.Max(point1, point2);
			_candidates.Clear();
			// The collecting lambda always returns true, so every overlapping proxy is gathered
			// before any shape is tested.
			BroadPhase.Query(id => { _candidates.Add(id); return true; }, ref box);

			foreach (int proxyId in _candidates)
			{
				var proxy = (FixtureProxy)BroadPhase.GetUserData(proxyId);
				Fixture fixture = proxy.Fixture;
				Transform2D xf = fixture.GetBody().m_xf;
				// _input carries the current MaxFraction into each shape cast.
				if (!fixture.GetShape().RayCast(out RayCastOutput output, ref _input, ref xf, proxy.ChildIndex))
				{
					continue;
				}
				float fraction = output.Fraction;
				// Example: fraction 0.25 on a ray from (0,0) to (8,0) gives the point (2,0).
				Vector2D point = (1.0f - fraction) * _input.P1 + fraction * _input.P2;
				float value = Callback(fixture, point, output.Normal, fraction);
				// Zero ends the cast. A negative value, or one not below the current MaxFraction
				// such as 1, leaves the ray unchanged.
				if (value == 0.0f)
				{
					return;
				}
				if (value > 0.0f && value < _input.MaxFraction)
				{
					_input.MaxFraction = value;
				}
			}
		}
	}
}
