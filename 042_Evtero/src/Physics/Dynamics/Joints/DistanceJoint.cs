/*
 * Defines and solves a joint that holds two anchor points at a rest length, either rigidly or as a
 * spring when FrequencyHz is positive. InitVelocityConstraints caches the anchor offsets, the unit
 * axis between the anchors and the effective mass along it. When the joint is a spring, it also
 * computes the soft gamma and bias, then warm-starts. SolveVelocityConstraints applies impulses
 * along that cached axis, and SolvePositionConstraints corrects the length of rigid joints only.
 * m_impulse accumulates across iterations and, through warm starting, across steps.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary> Keeps two anchor points at a fixed distance, rigidly or as a spring. </summary>
	public struct DistanceJointDef
	{
		public JointDef Base;
		public Vector2D LocalAnchorA;
		public Vector2D LocalAnchorB;
		/// <summary> The rest length. </summary>
		public float Length;
		/// <summary> Spring frequency; zero makes the joint rigid. </summary>
		public float FrequencyHz;
		public float DampingRatio;

		/// <summary>
		/// Rigid, rest length 1, both anchors at the body origins. Base has no bodies, so they must
		/// be set before construction, because the Joint constructor throws on a null body.
		/// </summary>
		public static readonly DistanceJointDef Default = new DistanceJointDef
		{
			Base = { Type = JointType.Distance },
			LocalAnchorA = Vector2D.Zero,
			LocalAnchorB = Vector2D.Zero,
			Length = 1.0f,
			FrequencyHz = 0.0f,
			DampingRatio = 0.0f
		};
	}

	public class DistanceJoint : Joint
	{
		internal Vector2D m_localAnchorA, m_localAnchorB;
		internal float m_length;
		internal float m_frequencyHz, m_dampingRatio;
		/// <summary>
		/// m_gamma, m_bias and m_mass are rebuilt in each InitVelocityConstraints; m_impulse
		/// carries over between steps.
		/// </summary>
		private float m_gamma, m_bias, m_impulse, m_mass;
		private Vector2D m_u, m_rA, m_rB;

		internal DistanceJoint(ref DistanceJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Distance;
			m_localAnchorA = def.LocalAnchorA;
			m_localAnchorB = def.LocalAnchorB;
			m_length = def.Length;
			m_frequencyHz = def.FrequencyHz;
			m_dampingRatio = def.DampingRatio;
		}

		public override Vector2D GetAnchorA() { return m_bodyA.GetWorldPoint(ref m_localAnchorA); }

		public override Vector2D GetAnchorB() { return m_bodyB.GetWorldPoint(ref m_localAnchorB); }

		/// <summary>
		/// Returns the rest length, not the current distance between the anchors.
		/// </summary>
		public float GetLength() { return m_length; }

		internal override void InitVelocityConstraints(SolverData data)
		{
			// Refreshes the island indices and mass data before they are used below.
			CacheBodyData();
			Vector2D cA = data.positions[m_indexA].c;
			float aA = data.positions[m_indexA].a;
			Vector2D vA = data.velocities[m_indexA].v;
			float wA = data.velocities[m_indexA].w;
			Vector2D cB = data.positions[m_indexB].c;
			float aB = data.positions[m_indexB].a;
			Vector2D vB = data.velocities[m_indexB].v;
			float wB = data.velocities[m_indexB].w;

			var qA = new Rotation2D(aA);
			var qB = new Rotation2D(aB);
			// rA and rB are the anchor offsets from each center of mass, rotated into world
			// orientation.
			m_rA = MathUtils.Mul(qA, m_localAnchorA - m_localCenterA);
			m_rB = MathUtils.Mul(qB, m_localAnchorB - m_localCenterB);
			m_u = cB + m_rB - cA - m_rA;

			float length = m_u.Length();
			// Below LinearSlop the direction is undefined. A zero axis makes Cdot and the applied
			// impulse zero, so the joint does nothing that step.
			if (length > Settings.LinearSlop)
			{
				m_u *= 1.0f / length;
			}
			else
			{
				m_u = Vector2D.Zero;
			}

			float crAu = MathUtils.Cross(m_rA, m_u);
			float crBu = MathUtils.Cross(m_rB, m_u);
			// Inverse effective mass along u. Example: two bodies of inverse mass 1 with anchors
			// at their centers give 2, so m_mass is 0.5.
			float invMass = m_invMassA + m_invIA * crAu * crAu + m_invMassB + m_invIB * crBu * crBu;
			// Zero when both bodies are immovable, which makes every impulse zero.
			m_mass = invMass != 0.0f ? 1.0f / invMass : 0.0f;

			if (m_frequencyHz > 0.0f)
			{
				// C is the current length minus the rest length: positive when stretched, negative
				// when compressed.
				SoftParameters(m_mass, m_frequencyHz, m_dampingRatio, data.step.dt, length - m_length, out m_gamma, out m_bias);
				// Adding gamma softens the constraint, so a spring has a lower effective mass than
				// a rigid link.
				invMass += m_gamma;
				m_mass = invMass != 0.0f ? 1.0f / invMass : 0.0f;
			}
			else
			{
				m_gamma = 0.0f;
				m_bias = 0.0f;
			}

			if (data.step.warmStarting)
			{
				// dtRatio scales the previous step's impulse when the step size changes.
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
			float Cdot = MathUtils.Dot(m_u, vpB - vpA);

			// For a rigid joint gamma and bias are zero, so the impulse is just -m_mass * Cdot.
			float impulse = -m_mass * (Cdot + m_bias + m_gamma * m_impulse);
			m_impulse += impulse;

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
			// A spring is soft: no position correction.
			if (m_frequencyHz > 0.0f)
			{
				return true;
			}

			Vector2D cA = data.positions[m_indexA].c;
			float aA = data.positions[m_indexA].a;
			Vector2D cB = data.positions[m_indexB].c;
			float aB = data.positions[m_indexB].a;

			var qA = new Rotation2D(aA);
			var qB = new Rotation2D(aB);
			Vector2D rA = MathUtils.Mul(qA, m_localAnchorA - m_localCenterA);
			Vector2D rB = MathUtils.Mul(qB, m_localAnchorB - m_localCenterB);
			Vector2D u = cB + rB - cA - rA;

			float length = MathUtils.Normalize(ref u);
			// Caps the correction per pass; a larger error is removed over several iterations.
			float C = MathUtils.Clamp(length - m_length, -Settings.MaxLinearCorrection, Settings.MaxLinearCorrection);
			// Reuses m_mass from InitVelocityConstraints rather than recomputing it at the new
			// positions.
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

			// Reports convergence when the clamped error is under LinearSlop.
			return System.Math.Abs(C) < Settings.LinearSlop;
		}
	}
}
