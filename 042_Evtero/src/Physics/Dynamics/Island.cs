/*
 * Advances one island of connected bodies through a time step. Each body's sweep and velocity are
 * copied into the pooled position and velocity arrays, then velocities are integrated,
 * warm-started and iterated over joints and the contact solver. Positions are then integrated with
 * capped moves and corrected until contacts and joints report tolerance or the iteration count
 * runs out. Results go back to the bodies, impulses go to the listener, and the island may sleep.
 * Initialize must run before Add and Solve, and Add must see every body before Solve. Add records
 * each body's slot, which joints read back through CacheBodyData.
 */
using Evtero.Physics.Common;
using Evtero.Physics.Dynamics.Contacts;
using Evtero.Physics.Dynamics.Joints;

namespace Evtero.Physics.Dynamics
{
	/// <summary>
	/// A group of bodies connected by touching contacts and joints, solved together: integrate
	/// velocities, solve constraints, integrate positions, then put the island to sleep when all
	/// of it has rested long enough. Pooled by the allocator; Initialize sets it up for a step.
	/// </summary>
	public class Island
	{
		internal Allocator m_allocator;
		internal IContactListener m_listener;

		/// <summary>
		/// Sized by Initialize's capacities; the count fields below say how many leading entries
		/// are live.
		/// </summary>
		internal Body[] m_bodies;
		internal Contact[] m_contacts;
		internal Joint[] m_joints;
		/// <summary>
		/// Parallel to m_bodies and indexed by each body's m_islandIndex; the solvers work on these
		/// copies, and the bodies are only updated at the end of Solve.
		/// </summary>
		internal Position[] m_positions;
		internal Velocity[] m_velocities;

		internal int m_bodyCount;
		internal int m_jointCount;
		internal int m_contactCount;

		/// <summary>
		/// Reused every step. It hands joints the same position and velocity arrays the contact
		/// solver is given, so both see each other's changes.
		/// </summary>
		private readonly SolverData _solverData = new SolverData();

		internal void Initialize(int bodyCapacity, int contactCapacity, int jointCapacity, Allocator allocator, IContactListener listener)
		{
			m_allocator = allocator;
			m_listener = listener;
			// Max(…, 1) keeps the requested length at least one even for a zero capacity.
			m_bodies = allocator.BodyArrays.GetArray(System.Math.Max(bodyCapacity, 1));
			m_contacts = allocator.ContactArrays.GetArray(System.Math.Max(contactCapacity, 1));
			m_joints = allocator.JointArrays.GetArray(System.Math.Max(jointCapacity, 1));
			m_positions = allocator.PositionArrays.GetArray(System.Math.Max(bodyCapacity, 1));
			m_velocities = allocator.VelocityArrays.GetArray(System.Math.Max(bodyCapacity, 1));
			// A pooled island may still hold counts from its previous use; resetting them makes it
			// start empty.
			Clear();
		}

		/// <summary> Gives the arrays back to the allocator, emptied of references. </summary>
		internal void Destroy()
		{
			// Drops the references to bodies, contacts and joints so the pooled arrays do not keep
			// them alive.
			System.Array.Clear(m_bodies, 0, m_bodies.Length);
			System.Array.Clear(m_contacts, 0, m_contacts.Length);
			System.Array.Clear(m_joints, 0, m_joints.Length);
			m_allocator.BodyArrays.ReleaseArray(ref m_bodies);
			m_allocator.ContactArrays.ReleaseArray(ref m_contacts);
			m_allocator.JointArrays.ReleaseArray(ref m_joints);
			m_allocator.PositionArrays.ReleaseArray(ref m_positions);
			m_allocator.VelocityArrays.ReleaseArray(ref m_velocities);
			m_listener = null;
		}

		/// <summary>
		/// Only the counts are reset; old entries stay in the arrays but lie past the counts and
		/// are ignored.
		/// </summary>
		internal void Clear()
		{
			m_bodyCount = 0;
			m_contactCount = 0;
			m_jointCount = 0;
		}

		/// <summary>
		/// The slot stored in m_islandIndex is also the body's index into m_positions and
		/// m_velocities. Adding more bodies than the array holds throws IndexOutOfRangeException.
		/// </summary>
		internal void Add(Body body)
		{
			body.m_islandIndex = m_bodyCount;
			m_bodies[m_bodyCount++] = body;
		}

		internal void Add(Contact contact)
		{
			m_contacts[m_contactCount++] = contact;
		}

		internal void Add(Joint joint)
		{
			m_joints[m_jointCount++] = joint;
		}

		internal void Solve(ref TimeStep step, ref Vector2D gravity, bool allowSleep)
		{
			float h = step.dt;

			// Integrate velocities with gravity, forces and damping.
			for (int i = 0; i < m_bodyCount; ++i)
			{
				Body b = m_bodies[i];
				Vector2D c = b.m_sweep.C;
				float a = b.m_sweep.A;
				Vector2D v = b.m_linearVelocity;
				float w = b.m_angularVelocity;

				// Saves the pose at the start of the step as C0 and A0 before anything moves it.
				b.m_sweep.C0 = b.m_sweep.C;
				b.m_sweep.A0 = b.m_sweep.A;

				// Only dynamic bodies get gravity, force, torque and damping; other types keep
				// their velocity unchanged.
				if (b.m_type == BodyType.Dynamic)
				{
					// Example: with gravity (0, -10), scale 1, no force and h = 1/60, v.Y drops by
					// 1/6 this step.
					v += h * (b.m_gravityScale * gravity + b.m_invMass * b.m_force);
					w += h * b.m_invI * b.m_torque;
					// Pade approximation of exp(-damping * h), stable for large damping.
					v *= 1.0f / (1.0f + h * b.m_linearDamping);
					// Example: damping 0.5 and h = 0.1 multiply the velocity by 1/1.05, about
					// 0.952.
					w *= 1.0f / (1.0f + h * b.m_angularDamping);
				}

				m_positions[i].c = c;
				m_positions[i].a = a;
				m_velocities[i].v = v;
				m_velocities[i].w = w;
			}

			_solverData.step = step;
			_solverData.positions = m_positions;
			_solverData.velocities = m_velocities;

			// Taken from the pool here and released after Report, which still needs its velocity
			// constraints.
			ContactSolver contactSolver = m_allocator.ContactSolverObjects.GetObject();
			contactSolver.Initialize(ref step, m_contacts, m_contactCount, m_positions, m_velocities, m_allocator);
			contactSolver.InitializeVelocityConstraints();
			if (step.warmStarting)
			{
				contactSolver.WarmStart();
			}
			// Joints prepare after the contacts have warm-started, so they read velocities that
			// already include the contact impulses.
			for (int i = 0; i < m_jointCount; ++i)
			{
				m_joints[i].InitVelocityConstraints(_solverData);
			}

			// In each pass every joint is solved first, then the contacts.
			for (int i = 0; i < step.velocityIterations; ++i)
			{
				for (int j = 0; j < m_jointCount; ++j)
				{
					m_joints[j].SolveVelocityConstraints(_solverData);
				}
				contactSolver.SolveVelocityConstraints();
			}
			// Keeps the accumulated contact impulses so a later step's WarmStart can reuse them.
			contactSolver.StoreImpulses();

			// Integrate positions, limiting very large moves.
			for (int i = 0; i < m_bodyCount; ++i)
			{
				Vector2D c = m_positions[i].c;
				float a = m_positions[i].a;
				Vector2D v = m_velocities[i].v;
				float w = m_velocities[i].w;

				Vector2D translation = h * v;
				// Example: if h*v is twice MaxTranslation long, v is halved, so the move becomes
				// exactly MaxTranslation.
				if (MathUtils.Dot(translation, translation) > Settings.MaxTranslationSquared)
				{
					v *= Settings.MaxTranslation / translation.Length();
				}
				float rotation = h * w;
				// Same capping for rotation, using the absolute angle so the sign of w is kept.
				if (rotation * rotation > Settings.MaxRotationSquared)
				{
					w *= Settings.MaxRotation / System.Math.Abs(rotation);
				}

				c += h * v;
				a += h * w;

				m_positions[i].c = c;
				m_positions[i].a = a;
				m_velocities[i].v = v;
				m_velocities[i].w = w;
			}

			// Stops at the first pass in which the contacts and every joint report within
			// tolerance; a zero iteration count skips correction.
			for (int i = 0; i < step.positionIterations; ++i)
			{
				bool contactsOkay = contactSolver.SolvePositionConstraints();
				bool jointsOkay = true;
				for (int j = 0; j < m_jointCount; ++j)
				{
					bool jointOkay = m_joints[j].SolvePositionConstraints(_solverData);
					// jointOkay is computed before the &&, so every joint is still corrected after
					// one of them fails.
					jointsOkay = jointsOkay && jointOkay;
				}
				if (contactsOkay && jointsOkay)
				{
					break;
				}
			}

			// Writes the solved state back to the bodies; SynchronizeTransform rebuilds each
			// transform from the updated sweep.
			for (int i = 0; i < m_bodyCount; ++i)
			{
				Body body = m_bodies[i];
				body.m_sweep.C = m_positions[i].c;
				body.m_sweep.A = m_positions[i].a;
				body.m_linearVelocity = m_velocities[i].v;
				body.m_angularVelocity = m_velocities[i].w;
				body.SynchronizeTransform();
			}

			Report(contactSolver);
			contactSolver.Cleanup();
			m_allocator.ContactSolverObjects.ReleaseObject(contactSolver);

			if (allowSleep)
			{
				// Starts at MaxValue. If every body is static, the loop never lowers it, so the
				// test below passes and the whole island is put to sleep.
				float minSleepTime = float.MaxValue;
				const float linTolSqr = Settings.LinearSleepTolerance * Settings.LinearSleepTolerance;
				const float angTolSqr = Settings.AngularSleepTolerance * Settings.AngularSleepTolerance;

				for (int i = 0; i < m_bodyCount; ++i)
				{
					Body b = m_bodies[i];
					if (b.m_type == BodyType.Static)
					{
						continue;
					}
					// Any body that cannot auto-sleep, or that moves faster than either tolerance,
					// resets its own timer and forces the minimum to zero. That keeps the whole
					// island awake.
					if ((b.m_flags & Body.BodyFlags.AutoSleep) == 0
						|| b.m_angularVelocity * b.m_angularVelocity > angTolSqr
						|| MathUtils.Dot(b.m_linearVelocity, b.m_linearVelocity) > linTolSqr)
					{
						b.m_sleepTime = 0.0f;
						minSleepTime = 0.0f;
					}
					else
					{
						// Example: with h = 1/60, a body that stays still for 30 steps reaches 0.5
						// s.
						b.m_sleepTime += h;
						minSleepTime = System.Math.Min(minSleepTime, b.m_sleepTime);
					}
				}

				if (minSleepTime >= Settings.TimeToSleep)
				{
					for (int i = 0; i < m_bodyCount; ++i)
					{
						// The island sleeps as a whole, including any static bodies added to it.
						m_bodies[i].SetAwake(false);
					}
				}
			}
		}

		private void Report(ContactSolver contactSolver)
		{
			if (m_listener == null)
			{
				return;
			}
			for (int i = 0; i < m_contactCount; ++i)
			{
				Contact c = m_contacts[i];
				// Uses index i for both the contact and its velocity constraint, so the
				// constraints must follow the order of m_contacts given to the contact solver.
				ref ContactVelocityConstraint vc = ref contactSolver.m_velocityConstraints[i];
				ContactImpulse impulse = default(ContactImpulse);
				// Only the first pointCount entries of the impulse arrays are filled.
				impulse.Count = vc.pointCount;
				for (int j = 0; j < vc.pointCount; ++j)
				{
					impulse.NormalImpulses[j] = vc.points[j].normalImpulse;
					impulse.TangentImpulses[j] = vc.points[j].tangentImpulse;
				}
				m_listener.PostSolve(c, ref impulse);
			}
		}
	}
}
