/*
 * Defines and solves a gear joint that ties the coordinates of two revolute or prismatic joints,
 * so that coordinate1 + ratio * coordinate2 keeps its value at creation. The constructor takes
 * bodies A and C from the first joint and B and D from the second, and records their anchors, axes
 * and reference angles. Each step, InitVelocityConstraints builds a single-row Jacobian over the
 * four bodies and its effective mass, then warm-starts. SolveVelocityConstraints drives the
 * combined rate to zero. SolvePositionConstraints recomputes the coordinates and pushes the error
 * back toward the stored constant.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary>
	/// Couples two revolute or prismatic joints: coordinate1 + Ratio * coordinate2 stays
	/// constant. Each joint's first body should be static or the same ground body.
	/// </summary>
	public struct GearJointDef
	{
		public JointDef Base;
		public Joint Joint1;
		public Joint Joint2;
		public float Ratio;

		/// <summary>
		/// Joint1, Joint2 and Base's bodies are all null here. Base's bodies must still be set, to
		/// two different bodies, because the Joint constructor checks them before they are replaced
		/// by the coupled joints' bodies.
		/// </summary>
		public static readonly GearJointDef Default = new GearJointDef
		{
			Base = { Type = JointType.Gear },
			Ratio = 1.0f
		};
	}

	public class GearJoint : Joint
	{
		private readonly Joint m_joint1, m_joint2;
		private readonly JointType m_typeA, m_typeB;
		// Body A is joint1's body B, body C joint1's body A; body B is joint2's body B, body D joint2's body A.
		private readonly Body m_bodyC, m_bodyD;
		private readonly Vector2D m_localAnchorA, m_localAnchorB, m_localAnchorC, m_localAnchorD;
		private readonly Vector2D m_localAxisC, m_localAxisD;
		private readonly float m_referenceAngleA, m_referenceAngleB;
		/// <summary>
		/// Fixed at creation, so the gear holds the coordinates the two joints had then.
		/// </summary>
		private readonly float m_constant;
		internal float m_ratio;
		private float m_impulse;

		/// <summary>
		/// Per-step data for bodies C and D, filled in InitVelocityConstraints the way
		/// CacheBodyData fills it for A and B.
		/// </summary>
		private int m_indexC, m_indexD;
		private Vector2D m_lcC, m_lcD;
		private float m_mC, m_mD, m_iC, m_iD;
		/// <summary>
		/// Jacobian of the gear constraint: linear and angular terms, with the B and D terms
		/// already multiplied by the ratio.
		/// </summary>
		private Vector2D m_JvAC, m_JvBD;
		private float m_JwA, m_JwB, m_JwC, m_JwD;
		private float m_mass;

		internal GearJoint(ref GearJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Gear;
			m_joint1 = def.Joint1;
			m_joint2 = def.Joint2;
			m_typeA = m_joint1.GetJointType();
			m_typeB = m_joint2.GetJointType();
			// Rejects any other joint type. This guarantees that Coordinate's cast to
			// PrismaticJoint only meets prismatic joints.
			if ((m_typeA != JointType.Revolute && m_typeA != JointType.Prismatic) || (m_typeB != JointType.Revolute && m_typeB != JointType.Prismatic))
			{
				throw new System.ArgumentException("A gear couples revolute or prismatic joints.");
			}

			m_bodyC = m_joint1.GetBodyA();
			// Replaces the bodies the base constructor took from def.Base with the coupled joints'
			// moving bodies.
			m_bodyA = m_joint1.GetBodyB();
			float coordinateA = Coordinate(m_joint1, m_bodyA, m_bodyC, out m_localAnchorA, out m_localAnchorC, out m_localAxisC, out m_referenceAngleA);

			m_bodyD = m_joint2.GetBodyA();
			m_bodyB = m_joint2.GetBodyB();
			float coordinateB = Coordinate(m_joint2, m_bodyB, m_bodyD, out m_localAnchorB, out m_localAnchorD, out m_localAxisD, out m_referenceAngleB);

			m_ratio = def.Ratio;
			// Example: coordinateA 0.5, coordinateB 0.1 and ratio 2 give a constant of 0.7.
			m_constant = coordinateA + m_ratio * coordinateB;
		}

		/// <summary>
		/// Returns the joint's current coordinate: for a revolute joint the relative sweep angle
		/// minus the reference angle, for a prismatic joint the anchor's travel along the axis in
		/// the ground body's frame.
		/// </summary>
		private static float Coordinate(Joint joint, Body body, Body ground, out Vector2D localAnchor, out Vector2D localAnchorGround, out Vector2D localAxisGround, out float referenceAngle)
		{
			Transform2D xf = body.m_xf;
			Transform2D xfGround = ground.m_xf;
			if (joint is RevoluteJoint revolute)
			{
				localAnchorGround = revolute.m_localAnchorA;
				localAnchor = revolute.m_localAnchorB;
				referenceAngle = revolute.m_referenceAngle;
				localAxisGround = Vector2D.Zero;
				return body.m_sweep.A - ground.m_sweep.A - referenceAngle;
			}
			var prismatic = (PrismaticJoint)joint;
			localAnchorGround = prismatic.m_localAnchorA;
			localAnchor = prismatic.m_localAnchorB;
			referenceAngle = prismatic.m_referenceAngle;
			localAxisGround = prismatic.m_localXAxisA;
			Vector2D pGround = localAnchorGround;
			// Expresses the moving body's anchor in the ground body's local frame so it can be
			// projected on the local axis.
			Vector2D p = MathUtils.MulT(xfGround.Q, MathUtils.Mul(xf.Q, localAnchor) + (xf.P - xfGround.P));
			return MathUtils.Dot(p - pGround, localAxisGround);
		}

		/// <summary>
		/// The anchor is copied to a local because a readonly field cannot be passed by ref to
		/// GetWorldPoint.
		/// </summary>
		public override Vector2D GetAnchorA() { Vector2D a = m_localAnchorA; return m_bodyA.GetWorldPoint(ref a); }

		public override Vector2D GetAnchorB() { Vector2D b = m_localAnchorB; return m_bodyB.GetWorldPoint(ref b); }

		internal override void InitVelocityConstraints(SolverData data)
		{
			CacheBodyData();
			// C and D must be in this island, since their island indices are used to read the
			// shared arrays.
			m_indexC = m_bodyC.m_islandIndex;
			m_indexD = m_bodyD.m_islandIndex;
			m_lcC = m_bodyC.m_sweep.LocalCenter;
			m_lcD = m_bodyD.m_sweep.LocalCenter;
			m_mC = m_bodyC.m_invMass;
			m_mD = m_bodyD.m_invMass;
			m_iC = m_bodyC.m_invI;
			m_iD = m_bodyD.m_invI;

			float aA = data.positions[m_indexA].a;
			Vector2D vA = data.velocities[m_indexA].v;
			float wA = data.velocities[m_indexA].w;
			float aB = data.positions[m_indexB].a;
			Vector2D vB = data.velocities[m_indexB].v;
			float wB = data.velocities[m_indexB].w;
			float aC = data.positions[m_indexC].a;
			Vector2D vC = data.velocities[m_indexC].v;
			float wC = data.velocities[m_indexC].w;
			float aD = data.positions[m_indexD].a;
			Vector2D vD = data.velocities[m_indexD].v;
			float wD = data.velocities[m_indexD].w;

			var qA = new Rotation2D(aA);
			var qB = new Rotation2D(aB);
			var qC = new Rotation2D(aC);
			var qD = new Rotation2D(aD);

			// Sums the inverse effective mass of both sides before inverting it.
			m_mass = 0.0f;
			// A revolute side uses angle rates only: weight 1 on A and on C, with no linear term.
			if (m_typeA == JointType.Revolute)
			{
				m_JvAC = Vector2D.Zero;
				m_JwA = 1.0f;
				m_JwC = 1.0f;
				m_mass += m_invIA + m_iC;
			}
			else
			{
				// A prismatic side uses the axis rotated by C's current angle, plus each anchor's
				// lever arm across it.
				Vector2D u = MathUtils.Mul(qC, m_localAxisC);
				Vector2D rC = MathUtils.Mul(qC, m_localAnchorC - m_lcC);
				Vector2D rA = MathUtils.Mul(qA, m_localAnchorA - m_localCenterA);
				m_JvAC = u;
				m_JwC = MathUtils.Cross(rC, u);
				m_JwA = MathUtils.Cross(rA, u);
				m_mass += m_mC + m_invMassA + m_iC * m_JwC * m_JwC + m_invIA * m_JwA * m_JwA;
			}

			if (m_typeB == JointType.Revolute)
			{
				m_JvBD = Vector2D.Zero;
				m_JwB = m_ratio;
				m_JwD = m_ratio;
				m_mass += m_ratio * m_ratio * (m_invIB + m_iD);
			}
			else
			{
				Vector2D u = MathUtils.Mul(qD, m_localAxisD);
				Vector2D rD = MathUtils.Mul(qD, m_localAnchorD - m_lcD);
				Vector2D rB = MathUtils.Mul(qB, m_localAnchorB - m_localCenterB);
				m_JvBD = m_ratio * u;
				m_JwD = m_ratio * MathUtils.Cross(rD, u);
				m_JwB = m_ratio * MathUtils.Cross(rB, u);
				// JwD and JwB already carry the ratio, so their squares carry ratio², like the
				// mass terms.
				m_mass += m_ratio * m_ratio * (m_mD + m_invMassB) + m_iD * m_JwD * m_JwD + m_invIB * m_JwB * m_JwB;
			}

			// Zero when all four bodies are immovable, which makes every impulse zero.
			m_mass = m_mass > 0.0f ? 1.0f / m_mass : 0.0f;

			if (data.step.warmStarting)
			{
				// A and B receive the impulse with a plus sign and C and D with a minus sign,
				// matching the A−C and B−D differences in Cdot.
				vA += (m_invMassA * m_impulse) * m_JvAC;
				wA += m_invIA * m_impulse * m_JwA;
				vB += (m_invMassB * m_impulse) * m_JvBD;
				wB += m_invIB * m_impulse * m_JwB;
				vC -= (m_mC * m_impulse) * m_JvAC;
				wC -= m_iC * m_impulse * m_JwC;
				vD -= (m_mD * m_impulse) * m_JvBD;
				wD -= m_iD * m_impulse * m_JwD;
			}
			else
			{
				m_impulse = 0.0f;
			}

			data.velocities[m_indexA].v = vA;
			data.velocities[m_indexA].w = wA;
			data.velocities[m_indexB].v = vB;
			data.velocities[m_indexB].w = wB;
			data.velocities[m_indexC].v = vC;
			data.velocities[m_indexC].w = wC;
			data.velocities[m_indexD].v = vD;
			data.velocities[m_indexD].w = wD;
		}

		internal override void SolveVelocityConstraints(SolverData data)
		{
			Vector2D vA = data.velocities[m_indexA].v;
			float wA = data.velocities[m_indexA].w;
			Vector2D vB = data.velocities[m_indexB].v;
			float wB = data.velocities[m_indexB].w;
			Vector2D vC = data.velocities[m_indexC].v;
			float wC = data.velocities[m_indexC].w;
			Vector2D vD = data.velocities[m_indexD].v;
			float wD = data.velocities[m_indexD].w;

			// Rate of change of coordinateA + ratio * coordinateB.
			float Cdot = MathUtils.Dot(m_JvAC, vA - vC) + MathUtils.Dot(m_JvBD, vB - vD);
			Cdot += (m_JwA * wA - m_JwC * wC) + (m_JwB * wB - m_JwD * wD);

			// Example: m_mass 0.5 and Cdot 2 give an impulse of -1.
			float impulse = -m_mass * Cdot;
			m_impulse += impulse;

			vA += (m_invMassA * impulse) * m_JvAC;
			wA += m_invIA * impulse * m_JwA;
			vB += (m_invMassB * impulse) * m_JvBD;
			wB += m_invIB * impulse * m_JwB;
			vC -= (m_mC * impulse) * m_JvAC;
			wC -= m_iC * impulse * m_JwC;
			vD -= (m_mD * impulse) * m_JvBD;
			wD -= m_iD * impulse * m_JwD;

			data.velocities[m_indexA].v = vA;
			data.velocities[m_indexA].w = wA;
			data.velocities[m_indexB].v = vB;
			data.velocities[m_indexB].w = wB;
			data.velocities[m_indexC].v = vC;
			data.velocities[m_indexC].w = wC;
			data.velocities[m_indexD].v = vD;
			data.velocities[m_indexD].w = wD;
		}

		/// <summary>
		/// Recomputes the Jacobian and mass from the current positions instead of using the cached
		/// values, but reuses C and D's mass data from InitVelocityConstraints.
		/// </summary>
		internal override bool SolvePositionConstraints(SolverData data)
		{
			Vector2D cA = data.positions[m_indexA].c;
			float aA = data.positions[m_indexA].a;
			Vector2D cB = data.positions[m_indexB].c;
			float aB = data.positions[m_indexB].a;
			Vector2D cC = data.positions[m_indexC].c;
			float aC = data.positions[m_indexC].a;
			Vector2D cD = data.positions[m_indexD].c;
			float aD = data.positions[m_indexD].a;

			var qA = new Rotation2D(aA);
			var qB = new Rotation2D(aB);
			var qC = new Rotation2D(aC);
			var qD = new Rotation2D(aD);

			Vector2D JvAC, JvBD;
			float JwA, JwB, JwC, JwD;
			float coordinateA, coordinateB;
			float mass = 0.0f;

			if (m_typeA == JointType.Revolute)
			{
				JvAC = Vector2D.Zero;
				JwA = 1.0f;
				JwC = 1.0f;
				mass += m_invIA + m_iC;
				coordinateA = aA - aC - m_referenceAngleA;
			}
			else
			{
				Vector2D u = MathUtils.Mul(qC, m_localAxisC);
				Vector2D rC = MathUtils.Mul(qC, m_localAnchorC - m_lcC);
				Vector2D rA = MathUtils.Mul(qA, m_localAnchorA - m_localCenterA);
				JvAC = u;
				JwC = MathUtils.Cross(rC, u);
				JwA = MathUtils.Cross(rA, u);
				mass += m_mC + m_invMassA + m_iC * JwC * JwC + m_invIA * JwA * JwA;
				Vector2D pC = m_localAnchorC - m_lcC;
				// Expresses A's anchor relative to C's center in C's frame, so that it lines up
				// with pC before projecting on the axis.
				Vector2D pA = MathUtils.MulT(qC, rA + (cA - cC));
				coordinateA = MathUtils.Dot(pA - pC, m_localAxisC);
			}

			if (m_typeB == JointType.Revolute)
			{
				JvBD = Vector2D.Zero;
				JwB = m_ratio;
				JwD = m_ratio;
				mass += m_ratio * m_ratio * (m_invIB + m_iD);
				coordinateB = aB - aD - m_referenceAngleB;
			}
			else
			{
				Vector2D u = MathUtils.Mul(qD, m_localAxisD);
				Vector2D rD = MathUtils.Mul(qD, m_localAnchorD - m_lcD);
				Vector2D rB = MathUtils.Mul(qB, m_localAnchorB - m_localCenterB);
				JvBD = m_ratio * u;
				JwD = m_ratio * MathUtils.Cross(rD, u);
				JwB = m_ratio * MathUtils.Cross(rB, u);
				mass += m_ratio * m_ratio * (m_mD + m_invMassB) + m_iD * JwD * JwD + m_invIB * JwB * JwB;
				Vector2D pD = m_localAnchorD - m_lcD;
				Vector2D pB = MathUtils.MulT(qD, rB + (cB - cD));
				coordinateB = MathUtils.Dot(pB - pD, m_localAxisD);
			}

			// Example: constant 0.7, coordinateA 0.6, coordinateB 0.1 and ratio 2 give an error of
			// 0.1.
			float C = coordinateA + m_ratio * coordinateB - m_constant;
			// The whole error is corrected in one impulse, with no per-pass cap like the distance
			// joint's.
			float impulse = mass > 0.0f ? -C / mass : 0.0f;

			cA += m_invMassA * impulse * JvAC;
			aA += m_invIA * impulse * JwA;
			cB += m_invMassB * impulse * JvBD;
			aB += m_invIB * impulse * JwB;
			cC -= m_mC * impulse * JvAC;
			aC -= m_iC * impulse * JwC;
			cD -= m_mD * impulse * JvBD;
			aD -= m_iD * impulse * JwD;

			data.positions[m_indexA].c = cA;
			data.positions[m_indexA].a = aA;
			data.positions[m_indexB].c = cB;
			data.positions[m_indexB].a = aB;
			data.positions[m_indexC].c = cC;
			data.positions[m_indexC].a = aC;
			data.positions[m_indexD].c = cD;
			data.positions[m_indexD].a = aD;

			// The gear's error is left to the joints it couples.
			return true;
		}
	}
}
