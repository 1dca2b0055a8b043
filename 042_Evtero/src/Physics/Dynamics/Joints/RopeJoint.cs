/*
 * Solves a one-sided distance limit between two bodies' anchor points in three stages that are
 * called in turn. InitVelocityConstraints caches the world-space lever arms, the unit direction
 * from anchor A to anchor B, the current length and the effective mass, and re-applies the last
 * step's impulse when warm starting. SolveVelocityConstraints then adds impulses that may only
 * pull the anchors together. SolvePositionConstraints moves the bodies back inside the limit. The
 * cached m_u, m_rA, m_rB, m_length and m_mass carry state between these calls, so Init must run
 * before the solves each step.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary> Keeps two anchor points at most MaxLength apart. </summary>
	public struct RopeJointDef
	{
		public JointDef Base;
		public Vector2D LocalAnchorA;
		public Vector2D LocalAnchorB;
		public float MaxLength;

		/// <summary>
		/// With MaxLength zero, a joint built from this default keeps drawing the two anchors
		/// together until MaxLength is raised.
		/// </summary>
		public static readonly RopeJointDef Default = new RopeJointDef
		{
			Base = { Type = JointType.Rope },
			LocalAnchorA = new Vector2D(-1.0f, 0.0f),
			LocalAnchorB = new Vector2D(1.0f, 0.0f),
			MaxLength = 0.0f
		};
	}

	public class RopeJoint : Joint
	{
		internal Vector2D m_localAnchorA, m_localAnchorB;
		internal float m_maxLength;
		/// <summary>
		/// m_impulse accumulates across iterations and steps and is never positive, because each
		/// velocity solve clamps the running total to zero or below.
		/// </summary>
		private float m_length, m_impulse, m_mass;
		private Vector2D m_u, m_rA, m_rB;
		private LimitState m_state;

		internal RopeJoint(ref RopeJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Rope;
			m_localAnchorA = def.LocalAnchorA;
			m_localAnchorB = def.LocalAnchorB;
			m_maxLength = def.MaxLength;
			m_state = LimitState.Inactive;
		}

		public override Vector2D GetAnchorA() { return m_bodyA.GetWorldPoint(ref m_localAnchorA); }

		public override Vector2D GetAnchorB() { return m_bodyB.GetWorldPoint(ref m_localAnchorB); }

		internal override void InitVelocityConstraints(SolverData data)
		{
			CacheBodyData();
			Vector2D cA = data.positions[m_indexA].c;
			float aA = data.positions[m_indexA].a;
			Vector2D vA = data.velocities[m_indexA].v;
			float wA = data.velocities[m_indexA].w;
			Vector2D cB = data.positions[m_indexB].c;
			float aB = data.positions[m_indexB].a;
			Vector2D vB = data.velocities[m_indexB].v;
			float wB = data.velocities[m_indexB].w;

			m_rA = MathUtils.Mul(new Rotation2D(aA), m_localAnchorA - m_localCenterA);
			m_rB = MathUtils.Mul(new Rotation2D(aB), m_localAnchorB - m_localCenterB);
			m_u = cB + m_rB - cA - m_rA;
			m_length = m_u.Length();

			// Example: length 5 with MaxLength 4 gives AtUpper; length 3 gives Inactive.
			m_state = m_length - m_maxLength > 0.0f ? LimitState.AtUpper : LimitState.Inactive;

			// Below LinearSlop the joint skips division by a near-zero length and acts as if
			// absent this step: with zero direction and mass, every velocity and position impulse
			// works out to zero.
			if (m_length > Settings.LinearSlop)
			{
				m_u *= 1.0f / m_length;
			}
			else
			{
				m_u = Vector2D.Zero;
				m_mass = 0.0f;
				m_impulse = 0.0f;
				return;
			}

			float crA = MathUtils.Cross(m_rA, m_u);
			float crB = MathUtils.Cross(m_rB, m_u);
			// Inverse effective mass along u is both inverse masses plus each inverse inertia
			// times the squared lever arm across u; if both bodies are fixed it is zero and m_mass
			// stays zero rather than dividing by zero.
			float invMass = m_invMassA + m_invIA * crA * crA + m_invMassB + m_invIB * crB * crB;
			m_mass = invMass != 0.0f ? 1.0f / invMass : 0.0f;

			if (data.step.warmStarting)
			{
				// Warm start rescales the last step's impulse by dtRatio and applies it at once;
				// dt going from 1/60 to 1/30 gives ratio 2.
				m_impulse *= data.step.dtRatio;
				Vector2D P = m_impulse * m_u;
				vA -= m_invMassA * P;
				wA -= m_invIA * MathUtils.Cross(m_rA, P);
				vB += m_invMassB * P;
				wB += m_invIB * MathUtils.Cross(m_rB, P);
			}
			else
			{
				m_impulse = 0.0f;
			}

			data.velocities[m_indexA].v = vA;
			data.velocities[m_indexA].w = wA;
			data.velocities[m_indexB].v = vB;
			data.velocities[m_indexB].w = wB;
		}

		internal override void SolveVelocityConstraints(SolverData data)
		{
			Vector2D vA = data.velocities[m_indexA].v;
			float wA = data.velocities[m_indexA].w;
			Vector2D vB = data.velocities[m_indexB].v;
			float wB = data.velocities[m_indexB].w;

			Vector2D vpA = vA + MathUtils.Cross(wA, m_rA);
			Vector2D vpB = vB + MathUtils.Cross(wB, m_rB);
			// C uses the length cached in Init, not the current positions; a negative C means the
			// rope is slack.
			float C = m_length - m_maxLength;
			float Cdot = MathUtils.Dot(m_u, vpB - vpA);

			// Predictive: while slack, allow closing the gap within this step.
			if (C < 0.0f)
			{
				// Example: C = -1 and inv_dt = 60 lower Cdot by 60, so an impulse appears only
				// once the anchors separate faster than 60 units per second, fast enough to use up
				// the slack within the step.
				Cdot += data.step.inv_dt * C;
			}

			float impulse = -m_mass * Cdot;
			float oldImpulse = m_impulse;
			// The accumulated total is clamped, not this iteration's increment, so later
			// iterations can take back an earlier pull while the total never pushes; a negative
			// impulse along u moves A toward B and B toward A.
			m_impulse = System.Math.Min(0.0f, m_impulse + impulse);
			impulse = m_impulse - oldImpulse;

			Vector2D P = impulse * m_u;
			vA -= m_invMassA * P;
			wA -= m_invIA * MathUtils.Cross(m_rA, P);
			vB += m_invMassB * P;
			wB += m_invIB * MathUtils.Cross(m_rB, P);

			data.velocities[m_indexA].v = vA;
			data.velocities[m_indexA].w = wA;
			data.velocities[m_indexB].v = vB;
			data.velocities[m_indexB].w = wB;
		}

		internal override bool SolvePositionConstraints(SolverData data)
		{
			Vector2D cA = data.positions[m_indexA].c;
			float aA = data.positions[m_indexA].a;
			Vector2D cB = data.positions[m_indexB].c;
			float aB = data.positions[m_indexB].a;

			Vector2D rA = MathUtils.Mul(new Rotation2D(aA), m_localAnchorA - m_localCenterA);
			Vector2D rB = MathUtils.Mul(new Rotation2D(aB), m_localAnchorB - m_localCenterB);
			Vector2D u = cB + rB - cA - rA;

			// The geometry is rebuilt from the current positions, since earlier position
			// iterations may have moved the bodies. Normalize supplies the length, and u, passed
			// by reference, gives the direction of the correction.
			float length = MathUtils.Normalize(ref u);
			// Only overstretch is corrected, and at most MaxLinearCorrection per call, using the
			// m_mass cached in Init. Example: length 5 against MaxLength 4 gives C = 1 before the
			// upper clamp, and a slack rope gives 0 and no motion.
			float C = MathUtils.Clamp(length - m_maxLength, 0.0f, Settings.MaxLinearCorrection);
			float impulse = -m_mass * C;
			Vector2D P = impulse * u;

			cA -= m_invMassA * P;
			aA -= m_invIA * MathUtils.Cross(rA, P);
			cB += m_invMassB * P;
			aB += m_invIB * MathUtils.Cross(rB, P);

			data.positions[m_indexA].c = cA;
			data.positions[m_indexA].a = aA;
			data.positions[m_indexB].c = cB;
			data.positions[m_indexB].a = aB;

			// The result uses the length measured before this call's correction, so it reports the
			// stretch the call started with.
			return length - m_maxLength < Settings.LinearSlop;
		}
	}
}
