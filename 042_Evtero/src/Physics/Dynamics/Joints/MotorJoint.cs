/*
 * Holds body B at a target position and angle relative to body A using velocity impulses alone.
 * InitVelocityConstraints measures the pose error and the effective masses once per step and warm
 * starts. SolveVelocityConstraints then steers the relative velocities to remove a
 * CorrectionFactor share of that error per step, with each accumulated impulse capped by the step
 * length times MaxForce or MaxTorque. SolvePositionConstraints does no correction. The accumulated
 * impulses carry over between steps, so InitVelocityConstraints must run before the solve calls of
 * each step.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary>
	/// Drives body B towards an offset pose relative to body A, with at most MaxForce and
	/// MaxTorque; CorrectionFactor sets how much of the error is taken out each step.
	/// </summary>
	public struct MotorJointDef
	{
		public JointDef Base;
		public Vector2D LinearOffset;
		public float AngularOffset;
		public float MaxForce;
		public float MaxTorque;
		public float CorrectionFactor;

		/// <summary>
		/// With CorrectionFactor 0.3 and a step of 1/60 s, an angular error of 0.1 rad asks for 0.3
		/// * 60 * 0.1 = 1.8 rad/s of corrective relative spin.
		/// </summary>
		public static readonly MotorJointDef Default = new MotorJointDef
		{
			Base = { Type = JointType.Motor },
			LinearOffset = Vector2D.Zero,
			AngularOffset = 0.0f,
			MaxForce = 1.0f,
			MaxTorque = 1.0f,
			CorrectionFactor = 0.3f
		};
	}

	public class MotorJoint : Joint
	{
		internal Vector2D m_linearOffset;
		internal float m_angularOffset;
		internal float m_maxForce, m_maxTorque, m_correctionFactor;
		private Vector2D m_linearImpulse;
		private float m_angularImpulse;
		/// <summary>
		/// InitVelocityConstraints rebuilds the lever arms, errors and masses each step; the two
		/// accumulated impulses persist for warm starting.
		/// </summary>
		private Vector2D m_rA, m_rB, m_linearError;
		private float m_angularError;
		private Mat22 m_linearMass;
		private float m_angularMass;

		internal MotorJoint(ref MotorJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Motor;
			m_linearOffset = def.LinearOffset;
			m_angularOffset = def.AngularOffset;
			m_maxForce = def.MaxForce;
			m_maxTorque = def.MaxTorque;
			m_correctionFactor = def.CorrectionFactor;
		}

		public override Vector2D GetAnchorA() { return m_bodyA.GetPosition(); }

		public override Vector2D GetAnchorB() { return m_bodyB.GetPosition(); }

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

			var qA = new Rotation2D(aA);
			var qB = new Rotation2D(aB);
			// These lever arms run from each center of mass to the body origin, so the offset is
			// kept between the two body origins, the same points GetAnchorA and GetAnchorB report.
			m_rA = MathUtils.Mul(qA, -m_localCenterA);
			m_rB = MathUtils.Mul(qB, -m_localCenterB);

			float mA = m_invMassA, mB = m_invMassB, iA = m_invIA, iB = m_invIB;
			Mat22 K;
			// K is the 2x2 effective mass matrix for the relative velocity of the two origins; its
			// inverse turns a velocity error into the linear impulse that cancels it.
			K.ex = new Vector2D(mA + mB + iA * m_rA.Y * m_rA.Y + iB * m_rB.Y * m_rB.Y, -iA * m_rA.X * m_rA.Y - iB * m_rB.X * m_rB.Y);
			K.ey = new Vector2D(K.ex.Y, mA + mB + iA * m_rA.X * m_rA.X + iB * m_rB.X * m_rB.X);
			m_linearMass = K.GetInverse();

			m_angularMass = iA + iB;
			// If neither body can turn, the angular mass stays zero, so the angular impulse in the
			// solve is always zero.
			if (m_angularMass > 0.0f)
			{
				m_angularMass = 1.0f / m_angularMass;
			}

			// The target offset is rotated by A's angle, so it is fixed in A's frame and turns
			// with A.
			m_linearError = cB + m_rB - cA - m_rA - MathUtils.Mul(qA, m_linearOffset);
			m_angularError = aB - aA - m_angularOffset;

			if (data.step.warmStarting)
			{
				// Scaling by dtRatio keeps the reused impulse in proportion when the step length
				// changes.
				m_linearImpulse *= data.step.dtRatio;
				m_angularImpulse *= data.step.dtRatio;
				Vector2D P = m_linearImpulse;
				vA -= mA * P;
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
			float inv_h = data.step.inv_dt;

			{
				// Adds the error bias to the measured relative spin, so the solve aims to remove
				// part of the angle error during this step.
				float Cdot = wB - wA + inv_h * m_correctionFactor * m_angularError;
				float impulse = -m_angularMass * Cdot;
				float oldImpulse = m_angularImpulse;
				float maxImpulse = h * m_maxTorque;
				// The clamp acts on the accumulated total, and only the change is applied; with
				// MaxTorque 1 and dt 1/60, the total stays within ±0.0167.
				m_angularImpulse = MathUtils.Clamp(m_angularImpulse + impulse, -maxImpulse, maxImpulse);
				impulse = m_angularImpulse - oldImpulse;
				wA -= iA * impulse;
				wB += iB * impulse;
			}

			{
				Vector2D Cdot = vB + MathUtils.Cross(wB, m_rB) - vA - MathUtils.Cross(wA, m_rA) + inv_h * m_correctionFactor * m_linearError;
				Vector2D impulse = -Mat22.Mul(m_linearMass, Cdot);
				Vector2D oldImpulse = m_linearImpulse;
				m_linearImpulse += impulse;

				float maxImpulse = h * m_maxForce;
				// The cap limits the length of the impulse vector and keeps its direction. Too
				// large a total is rescaled to exactly h * MaxForce.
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
			// Returning true means this joint never holds up the position iterations; its drift is
			// removed only through the bias in the velocity solve.
			return true;
		}
	}
}
