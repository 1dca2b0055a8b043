/*
 * Defines and solves a joint that resists relative sliding and turning between two bodies. It
 * limits that resistance by caps on the accumulated angular and linear impulses.
 * InitVelocityConstraints caches the anchor offsets, a 2×2 effective mass for the point velocity
 * and a scalar angular mass, then warm-starts. Each SolveVelocityConstraints call clamps the
 * angular impulse to h * MaxTorque, then the linear impulse to a disc of radius h * MaxForce.
 * There is no position error to correct.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary> Resists relative motion of two bodies up to a maximum force and torque (top-down friction). </summary>
	public struct FrictionJointDef
	{
		public JointDef Base;
		public Vector2D LocalAnchorA;
		public Vector2D LocalAnchorB;
		public float MaxForce;
		public float MaxTorque;

		/// <summary>
		/// Zero force and torque caps clamp every impulse to zero, so the joint has no effect until
		/// they are set.
		/// </summary>
		public static readonly FrictionJointDef Default = new FrictionJointDef
		{
			Base = { Type = JointType.Friction },
			LocalAnchorA = Vector2D.Zero,
			LocalAnchorB = Vector2D.Zero,
			MaxForce = 0.0f,
			MaxTorque = 0.0f
		};
	}

	public class FrictionJoint : Joint
	{
		internal Vector2D m_localAnchorA, m_localAnchorB;
		internal float m_maxForce, m_maxTorque;
		/// <summary>
		/// Accumulated impulses kept across steps for warm starting.
		/// </summary>
		private Vector2D m_linearImpulse;
		private float m_angularImpulse;
		private Vector2D m_rA, m_rB;
		private Mat22 m_linearMass;
		private float m_angularMass;

		internal FrictionJoint(ref FrictionJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Friction;
			m_localAnchorA = def.LocalAnchorA;
			m_localAnchorB = def.LocalAnchorB;
			m_maxForce = def.MaxForce;
			m_maxTorque = def.MaxTorque;
		}

		public override Vector2D GetAnchorA() { return m_bodyA.GetWorldPoint(ref m_localAnchorA); }

		public override Vector2D GetAnchorB() { return m_bodyB.GetWorldPoint(ref m_localAnchorB); }

		internal override void InitVelocityConstraints(SolverData data)
		{
			CacheBodyData();
			float aA = data.positions[m_indexA].a;
			Vector2D vA = data.velocities[m_indexA].v;
			float wA = data.velocities[m_indexA].w;
			float aB = data.positions[m_indexB].a;
			Vector2D vB = data.velocities[m_indexB].v;
			float wB = data.velocities[m_indexB].w;

			m_rA = MathUtils.Mul(new Rotation2D(aA), m_localAnchorA - m_localCenterA);
			m_rB = MathUtils.Mul(new Rotation2D(aB), m_localAnchorB - m_localCenterB);

			float mA = m_invMassA, mB = m_invMassB, iA = m_invIA, iB = m_invIB;
			Mat22 K;
			// K is symmetric, so its off-diagonal term ex.Y is reused as ey.X.
			K.ex = new Vector2D(mA + mB + iA * m_rA.Y * m_rA.Y + iB * m_rB.Y * m_rB.Y, -iA * m_rA.X * m_rA.Y - iB * m_rB.X * m_rB.Y);
			K.ey = new Vector2D(K.ex.Y, mA + mB + iA * m_rA.X * m_rA.X + iB * m_rB.X * m_rB.X);
			m_linearMass = K.GetInverse();

			// Stays zero when both inverse inertias are zero, so no angular impulse is applied.
			m_angularMass = iA + iB;
			if (m_angularMass > 0.0f)
			{
				m_angularMass = 1.0f / m_angularMass;
			}

			if (data.step.warmStarting)
			{
				m_linearImpulse *= data.step.dtRatio;
				m_angularImpulse *= data.step.dtRatio;
				Vector2D P = m_linearImpulse;
				vA -= mA * P;
				// The angular impulse acts only on the rotations, on top of the torque from the
				// linear impulse.
				wA -= iA * (MathUtils.Cross(m_rA, P) + m_angularImpulse);
				vB += mB * P;
				wB += iB * (MathUtils.Cross(m_rB, P) + m_angularImpulse);
			}
			else
			{
				m_linearImpulse = Vector2D.Zero;
				m_angularImpulse = 0.0f;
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
			float mA = m_invMassA, mB = m_invMassB, iA = m_invIA, iB = m_invIB;
			float h = data.step.dt;

			{
				// The angular part is solved first, so the linear part sees the updated angular
				// velocities.
				float Cdot = wB - wA;
				float impulse = -m_angularMass * Cdot;
				float oldImpulse = m_angularImpulse;
				// Example: MaxTorque 10 and h = 1/60 clamp the total angular impulse to ±1/6.
				float maxImpulse = h * m_maxTorque;
				m_angularImpulse = MathUtils.Clamp(m_angularImpulse + impulse, -maxImpulse, maxImpulse);
				// Only the change in the clamped total is applied to the bodies.
				impulse = m_angularImpulse - oldImpulse;
				wA -= iA * impulse;
				wB += iB * impulse;
			}

			{
				Vector2D Cdot = vB + MathUtils.Cross(wB, m_rB) - vA - MathUtils.Cross(wA, m_rA);
				Vector2D impulse = -Mat22.Mul(m_linearMass, Cdot);
				Vector2D oldImpulse = m_linearImpulse;
				m_linearImpulse += impulse;

				float maxImpulse = h * m_maxForce;
				// The cap is on the vector's length, not per component, so its direction is kept.
				// Example: a total of (3, 4) with maxImpulse 1 becomes (0.6, 0.8).
				if (m_linearImpulse.LengthSquared() > maxImpulse * maxImpulse)
				{
					MathUtils.Normalize(ref m_linearImpulse);
					m_linearImpulse *= maxImpulse;
				}
				impulse = m_linearImpulse - oldImpulse;

				vA -= mA * impulse;
				wA -= iA * MathUtils.Cross(m_rA, impulse);
				vB += mB * impulse;
				wB += iB * MathUtils.Cross(m_rB, impulse);
			}

			data.velocities[m_indexA].v = vA;
			data.velocities[m_indexA].w = wA;
			data.velocities[m_indexB].v = vB;
			data.velocities[m_indexB].w = wB;
		}

		internal override bool SolvePositionConstraints(SolverData data)
		{
			// Always true, so this joint never keeps the island's position loop running.
			return true;
		}
	}
}
