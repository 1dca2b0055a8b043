using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary>
	/// Kinds of joints; the numbers are those of scene data and index the builders' tables.
	/// </summary>
	public enum JointType
	{
		Unknown = 0,
		Revolute = 1,
		Prismatic = 2,
		Distance = 3,
		Pulley = 4,
		Mouse = 5,
		Gear = 6,
		Wheel = 7,
		Weld = 8,
		Friction = 9,
		Rope = 10,
		Motor = 11,
		WheelJoint = Wheel
	}

	internal enum LimitState
	{
		Inactive,
		AtLower,
		AtUpper,
		Equal
	}

	/// <summary> What every joint definition holds: its type, its two bodies and its name. </summary>
	public struct JointDef
	{
		public JointType Type;
		public Body BodyA;
		public Body BodyB;
		/// <summary> Whether the two bodies still collide with each other. </summary>
		public bool CollideConnected;
		/// <summary> The joint's name in scene data. </summary>
		public string Id;
		public object UserData;
	}

	/// <summary> Links a joint into a body's joint list, pointing at the other body. </summary>
	public class JointEdge
	{
		public Body Other;
		public Joint Joint;
		public JointEdge Prev;
		public JointEdge Next;
	}

	/// <summary>
	/// Constrains two bodies. Created by World.CreateJoint from a definition. Solved inside the
	/// island of its bodies: velocity constraints each iteration, then position corrections.
	/// </summary>
	public abstract class Joint
	{
		internal JointType m_type;
		internal Joint m_prev;
		internal Joint m_next;
		internal readonly JointEdge m_edgeA = new JointEdge();
		internal readonly JointEdge m_edgeB = new JointEdge();
		internal Body m_bodyA;
		internal Body m_bodyB;
		internal bool m_islandFlag;
		internal bool m_collideConnected;

		public string Id;
		public object UserData;

		// Solver temporaries, filled by CacheBodyData at the start of a step.
		internal int m_indexA, m_indexB;
		internal Vector2D m_localCenterA, m_localCenterB;
		internal float m_invMassA, m_invMassB;
		internal float m_invIA, m_invIB;

		protected Joint(ref JointDef def)
		{
			if (def.BodyA == null || def.BodyB == null)
			{
				throw new System.ArgumentException("A joint needs two bodies.");
			}
			if (def.BodyA == def.BodyB)
			{
				throw new System.ArgumentException("A joint needs two different bodies.");
			}
			m_type = def.Type;
			m_bodyA = def.BodyA;
			m_bodyB = def.BodyB;
			m_collideConnected = def.CollideConnected;
			Id = def.Id;
			UserData = def.UserData;
		}

		public JointType GetJointType() { return m_type; }

		public Body GetBodyA() { return m_bodyA; }

		public Body GetBodyB() { return m_bodyB; }

		public Joint GetNext() { return m_next; }

		public bool GetCollideConnected() { return m_collideConnected; }

		/// <summary> The anchor on body A in world coordinates. </summary>
		public abstract Vector2D GetAnchorA();

		/// <summary> The anchor on body B in world coordinates. </summary>
		public abstract Vector2D GetAnchorB();

		internal abstract void InitVelocityConstraints(SolverData data);

		internal abstract void SolveVelocityConstraints(SolverData data);

		/// <summary> True when the joint's error is within tolerance. </summary>
		internal abstract bool SolvePositionConstraints(SolverData data);

		protected void CacheBodyData()
		{
			m_indexA = m_bodyA.m_islandIndex;
			m_indexB = m_bodyB.m_islandIndex;
			m_localCenterA = m_bodyA.m_sweep.LocalCenter;
			m_localCenterB = m_bodyB.m_sweep.LocalCenter;
			m_invMassA = m_bodyA.m_invMass;
			m_invMassB = m_bodyB.m_invMass;
			m_invIA = m_bodyA.m_invI;
			m_invIB = m_bodyB.m_invI;
		}

		/// <summary> The soft-constraint coefficients of a spring of frequency hz and damping ratio. </summary>
		internal static void SoftParameters(float mass, float hz, float dampingRatio, float h, float C, out float gamma, out float bias)
		{
			float omega = 2.0f * Settings.Pi * hz;
			float d = 2.0f * mass * dampingRatio * omega;
			float k = mass * omega * omega;
			gamma = h * (d + h * k);
			gamma = gamma != 0.0f ? 1.0f / gamma : 0.0f;
			bias = C * h * k * gamma;
		}
	}
}
