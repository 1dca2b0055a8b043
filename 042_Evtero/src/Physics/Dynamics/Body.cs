/*
 * Holds one rigid body's state: its origin transform, the swept centre of mass, velocities,
 * accumulated force and torque, and the heads of its fixture, joint and contact lists. Adding or
 * removing a fixture keeps the fixture list, the broad-phase proxies and the mass in step. A
 * change of mass moves the centre of mass and corrects the linear velocity to match. Forces and
 * impulses only act on dynamic bodies that are awake or woken by the call. SynchronizeTransform
 * and SynchronizeFixtures carry the sweep back into the transform and the broad phase.
 */
using Evtero.Physics.Collision;
using Evtero.Physics.Collision.Shapes;
using Evtero.Physics.Common;
using Evtero.Physics.Dynamics.Contacts;
using Evtero.Physics.Dynamics.Joints;

namespace Evtero.Physics.Dynamics
{
	/// <summary>
	/// A rigid body. Created by World.CreateBody; its fixtures give it shape and mass. m_xf is the
	/// body origin's transform, m_sweep its centre of mass over the current step.
	/// </summary>
	public class Body
	{
		/// <summary>
		/// Each flag is one bit, so several are stored, set and tested together in m_flags.
		/// </summary>
		[System.Flags]
		internal enum BodyFlags
		{
			Island = 0x0001,
			Awake = 0x0002,
			AutoSleep = 0x0004,
			Bullet = 0x0008,
			FixedRotation = 0x0010,
			Active = 0x0020
		}

		internal BodyType m_type;
		internal BodyFlags m_flags;
		internal int m_islandIndex;

		public Transform2D m_xf;
		public Sweep m_sweep;

		internal Vector2D m_linearVelocity;
		internal float m_angularVelocity;
		internal Vector2D m_force;
		internal float m_torque;

		internal World m_world;
		internal Body m_prev;
		internal Body m_next;

		internal Fixture m_fixtureList;
		internal int m_fixtureCount;
		internal JointEdge m_jointList;
		internal ContactEdge m_contactList;

		/// <summary>
		/// These stay zero for static and kinematic bodies. A dynamic body starts at one kilogram
		/// until ResetMassData runs.
		/// </summary>
		internal float m_mass, m_invMass;
		/// <summary> Rotational inertia about the centre of mass. </summary>
		internal float m_I, m_invI;

		internal float m_linearDamping;
		internal float m_angularDamping;
		internal float m_gravityScale;
		internal float m_sleepTime;

		public string Id;
		public object UserData;

		internal Body(ref BodyDef bd, World world)
		{
			m_flags = 0;
			if (bd.Bullet) m_flags |= BodyFlags.Bullet;
			if (bd.FixedRotation) m_flags |= BodyFlags.FixedRotation;
			if (bd.AllowSleep) m_flags |= BodyFlags.AutoSleep;
			if (bd.Awake) m_flags |= BodyFlags.Awake;
			if (bd.Active) m_flags |= BodyFlags.Active;

			m_world = world;
			m_xf.P = bd.Position;
			m_xf.Q = new Rotation2D(bd.Angle);

			m_sweep.LocalCenter = Vector2D.Zero;
			m_sweep.C0 = m_xf.P;
			m_sweep.C = m_xf.P;
			m_sweep.A0 = bd.Angle;
			m_sweep.A = bd.Angle;
			m_sweep.Alpha0 = 0.0f;

			m_linearVelocity = bd.LinearVelocity;
			m_angularVelocity = bd.AngularVelocity;
			m_linearDamping = bd.LinearDamping;
			m_angularDamping = bd.AngularDamping;
			m_gravityScale = bd.GravityScale;
			m_type = bd.Type;

			// A dynamic body gets unit mass so it can move before any fixture with density gives
			// it one; other types keep zero.
			if (m_type == BodyType.Dynamic)
			{
				m_mass = 1.0f;
				m_invMass = 1.0f;
			}
			Id = bd.Id;
			UserData = bd.UserData;
		}

		/// <summary>
		/// Adds a fixture (cloning the def's shape); a fixture with density updates the mass.
		/// </summary>
		public Fixture CreateFixture(ref FixtureDef def)
		{
			if (m_world.IsLocked())
			{
				throw new System.InvalidOperationException("The world is stepping.");
			}

			var fixture = new Fixture();
			fixture.Create(this, ref def);

			// Only active bodies own broad-phase proxies, so a fixture on an inactive body gets
			// none here.
			if ((m_flags & BodyFlags.Active) != 0)
			{
				fixture.CreateProxies(m_world.m_contactManager.m_broadPhase, ref m_xf);
			}

			// The fixture is pushed on the head of the singly linked list, so the newest fixture
			// is walked first.
			fixture.m_next = m_fixtureList;
			m_fixtureList = fixture;
			++m_fixtureCount;

			// A zero-density fixture adds no mass, so the mass pass is skipped for it.
			if (fixture.m_density > 0.0f)
			{
				ResetMassData();
			}
			// New fixtures look for contacts at the next step.
			m_world.m_newFixture = true;
			return fixture;
		}

		public Fixture CreateFixture(Shape shape, float density)
		{
			FixtureDef def = FixtureDef.Default;
			def.Shape = shape;
			def.Density = density;
			return CreateFixture(ref def);
		}

		/// <summary> Removes a fixture and its contacts, and recomputes the mass. </summary>
		public void DestroyFixture(Fixture fixture)
		{
			if (m_world.IsLocked())
			{
				throw new System.InvalidOperationException("The world is stepping.");
			}
			if (fixture.m_body != this)
			{
				throw new System.ArgumentException("The fixture belongs to another body.", nameof(fixture));
			}

			Fixture prev = null;
			// prev trails f so the match can be unlinked from the singly linked list. A fixture
			// not found leaves the list unchanged.
			for (Fixture f = m_fixtureList; f != null; prev = f, f = f.m_next)
			{
				if (f == fixture)
				{
					if (prev == null) m_fixtureList = f.m_next; else prev.m_next = f.m_next;
					break;
				}
			}

			// edge.Next is read before Destroy, because Destroy unlinks this edge from the body's
			// list.
			ContactEdge edge = m_contactList;
			while (edge != null)
			{
				Contact c = edge.Contact;
				edge = edge.Next;
				if (c.m_fixtureA == fixture || c.m_fixtureB == fixture)
				{
					m_world.m_contactManager.Destroy(c);
				}
			}

			// Proxies exist only for active bodies, matching CreateFixture.
			if ((m_flags & BodyFlags.Active) != 0)
			{
				fixture.DestroyProxies(m_world.m_contactManager.m_broadPhase);
			}
			fixture.m_body = null;
			fixture.m_next = null;
			--m_fixtureCount;
			// Unlike CreateFixture, mass is always recomputed here, whatever the removed fixture's
			// density.
			ResetMassData();
		}

		/// <summary>
		/// Mass, centre and inertia from the fixtures' densities. Static and kinematic bodies have
		/// none; a dynamic body with no mass weighs one kilogram.
		/// </summary>
		public void ResetMassData()
		{
			m_mass = 0.0f;
			m_invMass = 0.0f;
			m_I = 0.0f;
			m_invI = 0.0f;
			m_sweep.LocalCenter = Vector2D.Zero;

			// Non-dynamic bodies keep zero mass and inertia with the centre on the origin, so the
			// sweep collapses onto the transform.
			if (m_type != BodyType.Dynamic)
			{
				m_sweep.C0 = m_xf.P;
				m_sweep.C = m_xf.P;
				m_sweep.A0 = m_sweep.A;
				return;
			}

			Vector2D localCenter = Vector2D.Zero;
			for (Fixture f = m_fixtureList; f != null; f = f.m_next)
			{
				if (f.m_density == 0.0f)
				{
					continue;
				}
				// Inertia is summed about the body origin, and the shift below relies on that.
				// Centres are summed weighted by mass and divided by the total afterwards.
				f.GetMassData(out MassData massData);
				m_mass += massData.Mass;
				localCenter += massData.Mass * massData.Center;
				m_I += massData.I;
			}

			// Example: fixtures of mass 1 at (0,0) and mass 3 at (2,0) give m_mass 4 and
			// localCenter (6,0)/4 = (1.5,0).
			if (m_mass > 0.0f)
			{
				m_invMass = 1.0f / m_mass;
				localCenter *= m_invMass;
			}
			else
			{
				// A dynamic body whose fixtures all have zero density still weighs one kilogram,
				// with its centre at the origin.
				m_mass = 1.0f;
				m_invMass = 1.0f;
			}

			// Fixed rotation or zero inertia leaves m_invI at zero, so torques and angular
			// impulses cannot turn the body.
			if (m_I > 0.0f && (m_flags & BodyFlags.FixedRotation) == 0)
			{
				// Inertia about the centre of mass.
				m_I -= m_mass * MathUtils.Dot(localCenter, localCenter);
				// Parallel-axis shift: with m_I 10 about the origin, mass 4 and centre (1.5,0),
				// m_I becomes 10 - 4 * 2.25 = 1.
				m_invI = 1.0f / m_I;
			}
			else
			{
				m_I = 0.0f;
				m_invI = 0.0f;
			}

			// The old world centre is kept to measure how far the centre moved.
			Vector2D oldCenter = m_sweep.C;
			m_sweep.LocalCenter = localCenter;
			// C0 is set too, so the sweep shows no motion. If the centre moves by (0.5,0) while
			// spinning at 2, the line below adds Cross(2,(0.5,0)) = (0,1) to the linear velocity.
			m_sweep.C0 = m_sweep.C = MathUtils.Mul(m_xf, m_sweep.LocalCenter);

			// The centre moved: keep the velocity of the new centre consistent.
			m_linearVelocity += MathUtils.Cross(m_angularVelocity, m_sweep.C - oldCenter);
		}

		/// <summary> Places the body; contacts are looked for again on the next step. </summary>
		public void SetTransform(ref Vector2D position, float angle)
		{
			if (m_world.IsLocked())
			{
				throw new System.InvalidOperationException("The world is stepping.");
			}
			// The transform is set first because the centre of mass is derived from it through
			// LocalCenter.
			m_xf.Q = new Rotation2D(angle);
			m_xf.P = position;

			m_sweep.C = MathUtils.Mul(m_xf, m_sweep.LocalCenter);
			m_sweep.A = angle;
			// The sweep's start and end are made equal, so the move is a jump with no swept
			// motion.
			m_sweep.C0 = m_sweep.C;
			m_sweep.A0 = angle;

			BroadPhase broadPhase = m_world.m_contactManager.m_broadPhase;
			for (Fixture f = m_fixtureList; f != null; f = f.m_next)
			{
				// The same transform is passed as both old and new, matching a jump with no sweep.
				f.Synchronize(broadPhase, ref m_xf, ref m_xf);
			}
		}

		public Transform2D GetTransform() { return m_xf; }

		public Vector2D GetPosition() { return m_xf.P; }

		public float GetAngle() { return m_sweep.A; }

		public Vector2D GetWorldCenter() { return m_sweep.C; }

		public Vector2D GetLocalCenter() { return m_sweep.LocalCenter; }

		public void SetLinearVelocity(ref Vector2D v)
		{
			if (m_type == BodyType.Static)
			{
				return;
			}
			// Only a non-zero velocity wakes the body. Kinematic bodies accept the velocity;
			// static ones ignore it.
			if (MathUtils.Dot(v, v) > 0.0f)
			{
				SetAwake(true);
			}
			m_linearVelocity = v;
		}

		public Vector2D GetLinearVelocity() { return m_linearVelocity; }

		public void SetAngularVelocity(float w)
		{
			if (m_type == BodyType.Static)
			{
				return;
			}
			if (w * w > 0.0f)
			{
				SetAwake(true);
			}
			m_angularVelocity = w;
		}

		public float GetAngularVelocity() { return m_angularVelocity; }

		/// <summary> A force at a world point, for this step; wakes the body when asked to. </summary>
		public void ApplyForce(ref Vector2D force, ref Vector2D point, bool wake)
		{
			if (m_type != BodyType.Dynamic)
			{
				return;
			}
			// With wake false, a sleeping body stays asleep and the force is dropped, not stored.
			if (wake && (m_flags & BodyFlags.Awake) == 0)
			{
				SetAwake(true);
			}
			if ((m_flags & BodyFlags.Awake) != 0)
			{
				m_force += force;
				// The torque is the cross of the lever arm, from the world centre of mass to the
				// point, with the force.
				m_torque += MathUtils.Cross(point - m_sweep.C, force);
			}
		}

		public void ApplyForceToCenter(ref Vector2D force, bool wake)
		{
			if (m_type != BodyType.Dynamic)
			{
				return;
			}
			if (wake && (m_flags & BodyFlags.Awake) == 0)
			{
				SetAwake(true);
			}
			if ((m_flags & BodyFlags.Awake) != 0)
			{
				m_force += force;
			}
		}

		public void ApplyTorque(float torque, bool wake)
		{
			if (m_type != BodyType.Dynamic)
			{
				return;
			}
			if (wake && (m_flags & BodyFlags.Awake) == 0)
			{
				SetAwake(true);
			}
			if ((m_flags & BodyFlags.Awake) != 0)
			{
				m_torque += torque;
			}
		}

		/// <summary> Changes the velocity at once, as a blow at a world point would. </summary>
		public void ApplyLinearImpulse(ref Vector2D impulse, ref Vector2D point, bool wake)
		{
			if (m_type != BodyType.Dynamic)
			{
				return;
			}
			if (wake && (m_flags & BodyFlags.Awake) == 0)
			{
				SetAwake(true);
			}
			if ((m_flags & BodyFlags.Awake) != 0)
			{
				// Example: m_invMass 0.5 and impulse (2,0) add (1,0) to the velocity. A point off
				// the centre also spins the body through m_invI, which is zero under fixed
				// rotation.
				m_linearVelocity += m_invMass * impulse;
				m_angularVelocity += m_invI * MathUtils.Cross(point - m_sweep.C, impulse);
			}
		}

		public void ApplyAngularImpulse(float impulse, bool wake)
		{
			if (m_type != BodyType.Dynamic)
			{
				return;
			}
			if (wake && (m_flags & BodyFlags.Awake) == 0)
			{
				SetAwake(true);
			}
			if ((m_flags & BodyFlags.Awake) != 0)
			{
				m_angularVelocity += m_invI * impulse;
			}
		}

		public float GetMass() { return m_mass; }

		/// <summary> Rotational inertia about the body origin. </summary>
		public float GetInertia() { return m_I + m_mass * MathUtils.Dot(m_sweep.LocalCenter, m_sweep.LocalCenter); }

		public Vector2D GetWorldPoint(ref Vector2D localPoint) { return Transform2D.Multiply(ref m_xf, ref localPoint); }

		public Vector2D GetWorldVector(ref Vector2D localVector) { return MathUtils.Mul(m_xf.Q, localVector); }

		public Vector2D GetLocalPoint(ref Vector2D worldPoint) { return Transform2D.MultiplyT(ref m_xf, ref worldPoint); }

		public Vector2D GetLocalVector(ref Vector2D worldVector) { return MathUtils.MulT(m_xf.Q, worldVector); }

		public BodyType GetBodyType() { return m_type; }

		public bool IsBullet() { return (m_flags & BodyFlags.Bullet) != 0; }

		public bool IsAwake() { return (m_flags & BodyFlags.Awake) != 0; }

		public bool IsActive() { return (m_flags & BodyFlags.Active) != 0; }

		public bool IsFixedRotation() { return (m_flags & BodyFlags.FixedRotation) != 0; }

		/// <summary> A sleeping body stops moving and loses its forces; waking resets its sleep time. </summary>
		public void SetAwake(bool flag)
		{
			if (flag)
			{
				if ((m_flags & BodyFlags.Awake) == 0)
				{
					m_flags |= BodyFlags.Awake;
					m_sleepTime = 0.0f;
				}
			}
			else
			{
				// Sleeping clears the velocities, forces and sleep timer, so a woken body starts
				// still.
				m_flags &= ~BodyFlags.Awake;
				m_sleepTime = 0.0f;
				m_linearVelocity = Vector2D.Zero;
				m_angularVelocity = 0.0f;
				m_force = Vector2D.Zero;
				m_torque = 0.0f;
			}
		}

		public World GetWorld() { return m_world; }

		public Body GetNext() { return m_next; }

		public Fixture GetFixtureList() { return m_fixtureList; }

		public JointEdge GetJointList() { return m_jointList; }

		public ContactEdge GetContactList() { return m_contactList; }

		/// <summary>
		/// Whether this body may collide with another: at least one must be dynamic, and no joint
		/// between them may forbid it.
		/// </summary>
		internal bool ShouldCollide(Body other)
		{
			// Two bodies, neither of them dynamic, never get contacts.
			if (m_type != BodyType.Dynamic && other.m_type != BodyType.Dynamic)
			{
				return false;
			}
			// Only this body's joint list is scanned. Any joint to the other body with
			// m_collideConnected false blocks the pair.
			for (JointEdge jn = m_jointList; jn != null; jn = jn.Next)
			{
				if (jn.Other == other && !jn.Joint.m_collideConnected)
				{
					return false;
				}
			}
			return true;
		}

		internal void SynchronizeFixtures()
		{
			Transform2D xf1;
			// Rebuilds the transform at the step's start from C0 and A0: the origin is the centre
			// minus the rotated local centre.
			xf1.Q = new Rotation2D(m_sweep.A0);
			xf1.P = m_sweep.C0 - MathUtils.Mul(xf1.Q, m_sweep.LocalCenter);

			BroadPhase broadPhase = m_world.m_contactManager.m_broadPhase;
			for (Fixture f = m_fixtureList; f != null; f = f.m_next)
			{
				// Each fixture gets the start and current transforms for its proxies.
				f.Synchronize(broadPhase, ref xf1, ref m_xf);
			}
		}

		internal void SynchronizeTransform()
		{
			// This inverts the centre relation: with local centre (1,0), no rotation and C (3,2),
			// the origin becomes (2,2).
			m_xf.Q.Set(m_sweep.A);
			m_xf.P = m_sweep.C - MathUtils.Mul(m_xf.Q, m_sweep.LocalCenter);
		}
	}
}
