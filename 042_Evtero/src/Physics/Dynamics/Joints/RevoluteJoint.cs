/*
 * Pins body B to body A at a shared anchor so they only turn relative to each other, with an
 * optional angle limit and an optional torque-capped motor. InitVelocityConstraints builds the 3x3
 * mass matrix for the two point rows and the angle row, updates the limit state and warm starts.
 * SolveVelocityConstraints runs the motor first. It then solves the point rows together with the
 * angle row while a limit is active, or the point rows alone. SolvePositionConstraints first
 * corrects the angle limit and then closes the gap between the anchors. If neither body can turn,
 * the motor and limit are skipped.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary> Pins two bodies at a shared point; they turn about it, with an optional angle limit and motor. </summary>
	public struct RevoluteJointDef
	{
		public JointDef Base;
		public Vector2D LocalAnchorA;
		public Vector2D LocalAnchorB;
		public float ReferenceAngle;
		public bool EnableLimit;
		public float LowerAngle;
		public float UpperAngle;
		public bool EnableMotor;
		public float MotorSpeed;
		public float MaxMotorTorque;

		public static readonly RevoluteJointDef Default = new RevoluteJointDef
		{
			Base = { Type = JointType.Revolute },
			LocalAnchorA = Vector2D.Zero,
			LocalAnchorB = Vector2D.Zero
		};

		/// <summary> Sets the bodies, both local anchors and the reference angle from a world anchor. </summary>
		public void Initialize(Body bA, Body bB, ref Vector2D anchor)
		{
			Base.BodyA = bA;
			Base.BodyB = bB;
			LocalAnchorA = bA.GetLocalPoint(ref anchor);
			LocalAnchorB = bB.GetLocalPoint(ref anchor);
			// The reference angle is the current relative angle, so the joint angle starts at
			// zero.
			ReferenceAngle = bB.GetAngle() - bA.GetAngle();
		}
	}

	public class RevoluteJoint : Joint
	{
		internal Vector2D m_localAnchorA, m_localAnchorB;
		internal float m_referenceAngle;
		internal bool m_enableLimit, m_enableMotor;
		internal float m_lowerAngle, m_upperAngle, m_motorSpeed, m_maxMotorTorque;
		private Vector3D m_impulse;
		private float m_motorImpulse;
		private Vector2D m_rA, m_rB;
		private Mat33 m_mass;
		private float m_motorMass;
		private LimitState m_limitState;

		internal RevoluteJoint(ref RevoluteJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Revolute;
			m_localAnchorA = def.LocalAnchorA;
			m_localAnchorB = def.LocalAnchorB;
			m_referenceAngle = def.ReferenceAngle;
			m_enableLimit = def.EnableLimit;
			m_lowerAngle = def.LowerAngle;
			m_upperAngle = def.UpperAngle;
			m_enableMotor = def.EnableMotor;
			m_motorSpeed = def.MotorSpeed;
			m_maxMotorTorque = def.MaxMotorTorque;
			m_limitState = LimitState.Inactive;
		}

		public override Vector2D GetAnchorA() { return m_bodyA.GetWorldPoint(ref m_localAnchorA); }

		public override Vector2D GetAnchorB() { return m_bodyB.GetWorldPoint(ref m_localAnchorB); }

		/// <summary>
		/// Reads the bodies' sweep angles, so the result is the relative rotation measured from the
		/// reference angle.
		/// </summary>
		public float GetJointAngle() { return m_bodyB.m_sweep.A - m_bodyA.m_sweep.A - m_referenceAngle; }

		internal override void InitVelocityConstraints(SolverData data)
		{
			CacheBodyData();
			float aA = data.positions[m_indexA].a;
			Vector2D vA = data.velocities[m_indexA].v;
			float wA = data.velocities[m_indexA].w;
			float aB = data.positions[m_indexB].a;
			Vector2D vB = data.velocities[m_indexB].v;
			float wB = data.velocities[m_indexB].w;
			float mA = m_invMassA, mB = m_invMassB, iA = m_invIA, iB = m_invIB;

			m_rA = MathUtils.Mul(new Rotation2D(aA), m_localAnchorA - m_localCenterA);
			m_rB = MathUtils.Mul(new Rotation2D(aB), m_localAnchorB - m_localCenterB);

			// With both inverse inertias zero, no torque can act, so the motor and limit branches
			// are skipped.
			bool fixedRotation = iA + iB == 0.0f;

			// Rows X and Y of this matrix couple the anchor's relative velocity with rotation; row
			// Z is the pure angular row. The solves use it as a system matrix, not an inverse.
			m_mass.ex = new Vector3D(mA + mB + m_rA.Y * m_rA.Y * iA + m_rB.Y * m_rB.Y * iB, -m_rA.Y * m_rA.X * iA - m_rB.Y * m_rB.X * iB, -m_rA.Y * iA - m_rB.Y * iB);
			m_mass.ey = new Vector3D(m_mass.ex.Y, mA + mB + m_rA.X * m_rA.X * iA + m_rB.X * m_rB.X * iB, m_rA.X * iA + m_rB.X * iB);
			m_mass.ez = new Vector3D(m_mass.ex.Z, m_mass.ey.Z, iA + iB);

			m_motorMass = iA + iB;
			if (m_motorMass > 0.0f)
			{
				m_motorMass = 1.0f / m_motorMass;
			}

			if (!m_enableMotor || fixedRotation)
			{
				m_motorImpulse = 0.0f;
			}

			if (m_enableLimit && !fixedRotation)
			{
				float jointAngle = aB - aA - m_referenceAngle;
				// Limits closer together than 2 * AngularSlop lock the angle in both directions.
				if (System.Math.Abs(m_upperAngle - m_lowerAngle) < 2.0f * Settings.AngularSlop)
				{
					m_limitState = LimitState.Equal;
				}
				else if (jointAngle <= m_lowerAngle)
				{
					if (m_limitState != LimitState.AtLower)
					{
						// The limit impulse is cleared only when the joint first reaches this
						// limit, so it warm starts while the joint stays there.
						m_impulse.Z = 0.0f;
					}
					m_limitState = LimitState.AtLower;
				}
				else if (jointAngle >= m_upperAngle)
				{
					if (m_limitState != LimitState.AtUpper)
					{
						m_impulse.Z = 0.0f;
					}
					m_limitState = LimitState.AtUpper;
				}
				else
				{
					m_limitState = LimitState.Inactive;
					m_impulse.Z = 0.0f;
				}
			}
			else
			{
				m_limitState = LimitState.Inactive;
			}

			if (data.step.warmStarting)
			{
				float ratio = data.step.dtRatio;
				m_impulse = new Vector3D(m_impulse.X * ratio, m_impulse.Y * ratio, m_impulse.Z * ratio);
				m_motorImpulse *= ratio;

				Vector2D P = new Vector2D(m_impulse.X, m_impulse.Y);
				vA -= mA * P;
				// The motor and limit impulses are pure torques, so they add straight to the
				// angular term.
				wA -= iA * (MathUtils.Cross(m_rA, P) + m_motorImpulse + m_impulse.Z);
				vB += mB * P;
				wB += iB * (MathUtils.Cross(m_rB, P) + m_motorImpulse + m_impulse.Z);
			}
			else
			{
				m_impulse = new Vector3D(0.0f, 0.0f, 0.0f);
				m_motorImpulse = 0.0f;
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
			bool fixedRotation = iA + iB == 0.0f;

			if (m_enableMotor && m_limitState != LimitState.Equal && !fixedRotation)
			{
				float Cdot = wB - wA - m_motorSpeed;
				float impulse = -m_motorMass * Cdot;
				float oldImpulse = m_motorImpulse;
				// With MaxMotorTorque 10 and dt 1/60, the accumulated motor impulse stays within
				// ±0.1667.
				float maxImpulse = data.step.dt * m_maxMotorTorque;
				m_motorImpulse = MathUtils.Clamp(m_motorImpulse + impulse, -maxImpulse, maxImpulse);
				impulse = m_motorImpulse - oldImpulse;
				wA -= iA * impulse;
				wB += iB * impulse;
			}

			if (m_enableLimit && m_limitState != LimitState.Inactive && !fixedRotation)
			{
				Vector2D Cdot1 = vB + MathUtils.Cross(wB, m_rB) - vA - MathUtils.Cross(wA, m_rA);
				float Cdot2 = wB - wA;
				Vector3D impulse = m_mass.Solve33(new Vector3D(Cdot1.X, Cdot1.Y, Cdot2));
				// Solving with the positive velocity error and then negating gives the impulse
				// that cancels that error.
				impulse = new Vector3D(-impulse.X, -impulse.Y, -impulse.Z);

				if (m_limitState == LimitState.Equal)
				{
					m_impulse = new Vector3D(m_impulse.X + impulse.X, m_impulse.Y + impulse.Y, m_impulse.Z + impulse.Z);
				}
				else if (m_limitState == LimitState.AtLower || m_limitState == LimitState.AtUpper)
				{
					float newImpulse = m_impulse.Z + impulse.Z;
					// At the lower limit, the accumulated limit impulse must stay at zero or
					// above, and at the upper limit at zero or below. The check is on the new
					// total.
					bool clamp = m_limitState == LimitState.AtLower ? newImpulse < 0.0f : newImpulse > 0.0f;
					if (clamp)
					{
						// If the total would cross zero, it is clamped to zero. The limit column
						// is then taken back out of the right side, and only the point rows are
						// solved again.
						Vector2D rhs = -Cdot1 + m_impulse.Z * new Vector2D(m_mass.ez.X, m_mass.ez.Y);
						Vector2D reduced = m_mass.Solve22(rhs);
						// The angular increment is -m_impulse.Z, which brings the accumulated
						// limit impulse to exactly zero.
						impulse = new Vector3D(reduced.X, reduced.Y, -m_impulse.Z);
						m_impulse = new Vector3D(m_impulse.X + reduced.X, m_impulse.Y + reduced.Y, 0.0f);
					}
					else
					{
						m_impulse = new Vector3D(m_impulse.X + impulse.X, m_impulse.Y + impulse.Y, m_impulse.Z + impulse.Z);
					}
				}

				Vector2D P = new Vector2D(impulse.X, impulse.Y);
				vA -= mA * P;
				wA -= iA * (MathUtils.Cross(m_rA, P) + impulse.Z);
				vB += mB * P;
				wB += iB * (MathUtils.Cross(m_rB, P) + impulse.Z);
			}
			else
			{
				// Without an active limit, only the point rows are solved, and the limit impulse
				// is left as it was.
				Vector2D Cdot = vB + MathUtils.Cross(wB, m_rB) - vA - MathUtils.Cross(wA, m_rA);
				Vector2D impulse = m_mass.Solve22(-Cdot);
				m_impulse.X += impulse.X;
				m_impulse.Y += impulse.Y;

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
			Vector2D cA = data.positions[m_indexA].c;
			float aA = data.positions[m_indexA].a;
			Vector2D cB = data.positions[m_indexB].c;
			float aB = data.positions[m_indexB].a;
			float mA = m_invMassA, mB = m_invMassB, iA = m_invIA, iB = m_invIB;

			float angularError = 0.0f;
			bool fixedRotation = iA + iB == 0.0f;

			// The angle limit is corrected before the point constraint, so the anchor step below
			// uses the corrected angles.
			if (m_enableLimit && m_limitState != LimitState.Inactive && !fixedRotation)
			{
				float angle = aB - aA - m_referenceAngle;
				float limitImpulse = 0.0f;
				if (m_limitState == LimitState.Equal)
				{
					// For equal limits, the error is measured from the lower angle and clamped to
					// ±MaxAngularCorrection. m_motorMass, which is 1 / (iA + iB), serves as the
					// angular effective mass.
					float C = MathUtils.Clamp(angle - m_lowerAngle, -Settings.MaxAngularCorrection, Settings.MaxAngularCorrection);
					limitImpulse = -m_motorMass * C;
					angularError = System.Math.Abs(C);
				}
				else if (m_limitState == LimitState.AtLower)
				{
					float C = angle - m_lowerAngle;
					angularError = -C;
					// AngularSlop is added so that a small overlap is tolerated. The angular error
					// reported is the raw overshoot, taken before the slop and the clamp.
					C = MathUtils.Clamp(C + Settings.AngularSlop, -Settings.MaxAngularCorrection, 0.0f);
					limitImpulse = -m_motorMass * C;
				}
				else if (m_limitState == LimitState.AtUpper)
				{
					float C = angle - m_upperAngle;
					angularError = C;
					C = MathUtils.Clamp(C - Settings.AngularSlop, 0.0f, Settings.MaxAngularCorrection);
					limitImpulse = -m_motorMass * C;
				}
				aA -= iA * limitImpulse;
				aB += iB * limitImpulse;
			}

			float positionError;
			{
				Vector2D rA = MathUtils.Mul(new Rotation2D(aA), m_localAnchorA - m_localCenterA);
				Vector2D rB = MathUtils.Mul(new Rotation2D(aB), m_localAnchorB - m_localCenterB);
				// C is the world gap between the two anchor points, and its length is the position
				// error.
				Vector2D C = cB + rB - cA - rA;
				positionError = C.Length();

				Mat22 K;
				K.ex = new Vector2D(mA + mB + iA * rA.Y * rA.Y + iB * rB.Y * rB.Y, -iA * rA.X * rA.Y - iB * rB.X * rB.Y);
				K.ey = new Vector2D(K.ex.Y, mA + mB + iA * rA.X * rA.X + iB * rB.X * rB.X);
				// This solves the 2x2 point system for the impulse that closes the gap; unlike the
				// velocity setup, no inverse is stored.
				Vector2D impulse = -K.Solve(C);

				cA -= mA * impulse;
				aA -= iA * MathUtils.Cross(rA, impulse);
				cB += mB * impulse;
				aB += iB * MathUtils.Cross(rB, impulse);
			}

			data.positions[m_indexA].c = cA;
			data.positions[m_indexA].a = aA;
			data.positions[m_indexB].c = cB;
			data.positions[m_indexB].a = aB;

			// Done when the anchor gap is within LinearSlop and the limit overshoot within
			// AngularSlop. Both are measured before this iteration's correction.
			return positionError <= Settings.LinearSlop && angularError <= Settings.AngularSlop;
		}
	}
}
