/*
 * Joins two bodies through two fixed ground points. The distance from ground point A to body A's
 * anchor, plus Ratio times the same distance on side B, is held at the constant fixed at
 * construction. InitVelocityConstraints computes unit rope directions, lever arms and the
 * effective mass, then warm starts. SolveVelocityConstraints removes the rate of change of that
 * length sum. SolvePositionConstraints recomputes the geometry and pushes the sum back toward the
 * constant. ComputeMass gives the effective mass for both passes.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary>
	/// Two bodies hung from two fixed ground points by one rope: LengthA + Ratio * LengthB stays
	/// constant.
	/// </summary>
	public struct PulleyJointDef
	{
		public JointDef Base;
		public Vector2D GroundAnchorA;
		public Vector2D GroundAnchorB;
		public Vector2D LocalAnchorA;
		public Vector2D LocalAnchorB;
		public float LengthA;
		public float LengthB;
		public float Ratio;

		/// <summary>
		/// Both lengths are zero here; Initialize computes them from the world points.
		/// </summary>
		public static readonly PulleyJointDef Default = new PulleyJointDef
		{
			Base = { Type = JointType.Pulley, CollideConnected = true },
			GroundAnchorA = new Vector2D(-1.0f, 1.0f),
			GroundAnchorB = new Vector2D(1.0f, 1.0f),
			LocalAnchorA = new Vector2D(-1.0f, 0.0f),
			LocalAnchorB = new Vector2D(1.0f, 0.0f),
			LengthA = 0.0f,
			LengthB = 0.0f,
			Ratio = 1.0f
		};

		/// <summary> Sets the bodies, the ground anchors, the local anchors and both lengths from world points. </summary>
		public void Initialize(Body bA, Body bB, ref Vector2D groundA, ref Vector2D groundB, ref Vector2D anchorA, ref Vector2D anchorB, float ratio)
		{
			Base.BodyA = bA;
			Base.BodyB = bB;
			GroundAnchorA = groundA;
			GroundAnchorB = groundB;
			LocalAnchorA = bA.GetLocalPoint(ref anchorA);
			LocalAnchorB = bB.GetLocalPoint(ref anchorB);
			// Lengths are measured from the current world anchors. Anchor (0, 0) under ground (0,
			// 3) gives a length of 3.
			LengthA = (anchorA - groundA).Length();
			LengthB = (anchorB - groundB).Length();
			Ratio = ratio;
		}
	}

	public class PulleyJoint : Joint
	{
		internal Vector2D m_groundAnchorA, m_groundAnchorB;
		internal Vector2D m_localAnchorA, m_localAnchorB;
		internal float m_lengthA, m_lengthB;
		internal float m_ratio;
		private readonly float m_constant;
		private float m_impulse;
		private Vector2D m_uA, m_uB, m_rA, m_rB;
		private float m_mass;

		internal PulleyJoint(ref PulleyJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Pulley;
			m_groundAnchorA = def.GroundAnchorA;
			m_groundAnchorB = def.GroundAnchorB;
			m_localAnchorA = def.LocalAnchorA;
			m_localAnchorB = def.LocalAnchorB;
			m_lengthA = def.LengthA;
			m_lengthB = def.LengthB;
			// A zero ratio throws; the ratio scales side B's impulse and enters the mass squared.
			if (def.Ratio == 0.0f)
			{
				throw new System.ArgumentException("A pulley needs a ratio other than zero.");
			}
			m_ratio = def.Ratio;
			// The constant length sum is fixed here. LengthA 3, Ratio 2 and LengthB 1.5 give 3 + 2
			// * 1.5 = 6.
			m_constant = def.LengthA + m_ratio * def.LengthB;
		}

		public override Vector2D GetAnchorA() { return m_bodyA.GetWorldPoint(ref m_localAnchorA); }

		public override Vector2D GetAnchorB() { return m_bodyB.GetWorldPoint(ref m_localAnchorB); }

		public Vector2D GetGroundAnchorA() { return m_groundAnchorA; }

		public Vector2D GetGroundAnchorB() { return m_groundAnchorB; }

		/// <summary>
		/// Sums each side's inverse mass along its rope, with side B weighted by ratio squared, and
		/// returns the reciprocal. A sum that is not positive is returned as is, so the resulting
		/// impulses are zero.
		/// </summary>
		private float ComputeMass(Vector2D rA, Vector2D rB, Vector2D uA, Vector2D uB)
		{
			float ruA = MathUtils.Cross(rA, uA);
			float ruB = MathUtils.Cross(rB, uB);
			float mA = m_invMassA + m_invIA * ruA * ruA;
			float mB = m_invMassB + m_invIB * ruB * ruB;
			float mass = mA + m_ratio * m_ratio * mB;
			return mass > 0.0f ? 1.0f / mass : mass;
		}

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
			m_uA = cA + m_rA - m_groundAnchorA;
			m_uB = cB + m_rB - m_groundAnchorB;

			float lengthA = m_uA.Length();
			float lengthB = m_uB.Length();
			// A rope shorter than 10 * LinearSlop has no stable direction. That side gets a zero
			// direction and takes no impulse.
			m_uA = lengthA > 10.0f * Settings.LinearSlop ? m_uA * (1.0f / lengthA) : Vector2D.Zero;
			m_uB = lengthB > 10.0f * Settings.LinearSlop ? m_uB * (1.0f / lengthB) : Vector2D.Zero;

			m_mass = ComputeMass(m_rA, m_rB, m_uA, m_uB);

			if (data.step.warmStarting)
			{
				m_impulse *= data.step.dtRatio;
				// A positive accumulated impulse acts along -u on each side, pulling each body
				// toward its ground point; side B is scaled by the ratio.
				Vector2D PA = -m_impulse * m_uA;
				Vector2D PB = (-m_ratio * m_impulse) * m_uB;
				vA += m_invMassA * PA;
				wA += m_invIA * MathUtils.Cross(m_rA, PA);
				vB += m_invMassB * PB;
				wB += m_invIB * MathUtils.Cross(m_rB, PB);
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

			// Cdot is the rate of change of lengthA + ratio * lengthB; each side's term is its
			// anchor velocity along its rope direction, with a minus sign.
			float Cdot = -MathUtils.Dot(m_uA, vpA) - m_ratio * MathUtils.Dot(m_uB, vpB);
			float impulse = -m_mass * Cdot;
			// The accumulated impulse is not clamped, so the joint can push as well as pull.
			m_impulse += impulse;

			Vector2D PA = -impulse * m_uA;
			Vector2D PB = -m_ratio * impulse * m_uB;
			vA += m_invMassA * PA;
			wA += m_invIA * MathUtils.Cross(m_rA, PA);
			vB += m_invMassB * PB;
			wB += m_invIB * MathUtils.Cross(m_rB, PB);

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
			Vector2D uA = cA + rA - m_groundAnchorA;
			Vector2D uB = cB + rB - m_groundAnchorB;

			float lengthA = uA.Length();
			float lengthB = uB.Length();
			uA = lengthA > 10.0f * Settings.LinearSlop ? uA * (1.0f / lengthA) : Vector2D.Zero;
			uB = lengthB > 10.0f * Settings.LinearSlop ? uB * (1.0f / lengthB) : Vector2D.Zero;

			float mass = ComputeMass(rA, rB, uA, uB);
			// C > 0 means the ropes are shorter than the constant. The impulse is then negative,
			// and PA points along uA, moving A away from its ground point.
			float C = m_constant - lengthA - m_ratio * lengthB;
			float linearError = System.Math.Abs(C);
			float impulse = -mass * C;

			Vector2D PA = -impulse * uA;
			Vector2D PB = -m_ratio * impulse * uB;
			cA += m_invMassA * PA;
			aA += m_invIA * MathUtils.Cross(rA, PA);
			cB += m_invMassB * PB;
			aB += m_invIB * MathUtils.Cross(rB, PB);

			data.positions[m_indexA].c = cA;
			data.positions[m_indexA].a = aA;
			data.positions[m_indexB].c = cB;
			data.positions[m_indexB].a = aB;

			// The test uses strict less-than, unlike the other joints here.
			return linearError < Settings.LinearSlop;
		}
	}
}
