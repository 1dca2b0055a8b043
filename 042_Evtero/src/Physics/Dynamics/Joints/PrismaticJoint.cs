/*
 * Keeps body B sliding along an axis fixed in body A with no relative rotation, with an optional
 * translation limit and an optional force-capped motor along the axis. InitVelocityConstraints
 * builds the world axis, its perpendicular, the lever terms and a 3x3 mass matrix, then updates
 * the limit state and warm starts. SolveVelocityConstraints applies the motor first. It then
 * solves the perpendicular and angular rows, and also the axial limit row when a limit is active.
 * SolvePositionConstraints corrects drift directly and reports when the error is within slop. In
 * m_impulse, X is the perpendicular impulse, Y the angular and Z the limit; m_motorImpulse is kept
 * separately.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary>
	/// Lets body B slide along an axis fixed in body A without turning, with an optional
	/// translation limit and motor.
	/// </summary>
	public struct PrismaticJointDef
	{
		public JointDef Base;
		public Vector2D LocalAnchorA;
		public Vector2D LocalAnchorB;
		public Vector2D LocalAxisA;
		public float ReferenceAngle;
		public bool EnableLimit;
		public float LowerTranslation;
		public float UpperTranslation;
		public bool EnableMotor;
		public float MaxMotorForce;
		public float MotorSpeed;

		/// <summary>
		/// Only the axis and anchors are set; the limit and motor are off and their values zero.
		/// </summary>
		public static readonly PrismaticJointDef Default = new PrismaticJointDef
		{
			Base = { Type = JointType.Prismatic },
			LocalAnchorA = Vector2D.Zero,
			LocalAnchorB = Vector2D.Zero,
			LocalAxisA = new Vector2D(1.0f, 0.0f)
		};
	}

	public class PrismaticJoint : Joint
	{
		internal Vector2D m_localAnchorA, m_localAnchorB;
		internal Vector2D m_localXAxisA, m_localYAxisA;
		internal float m_referenceAngle;
		internal bool m_enableLimit, m_enableMotor;
		internal float m_lowerTranslation, m_upperTranslation, m_maxMotorForce, m_motorSpeed;
		private Vector3D m_impulse;
		private float m_motorImpulse;
		/// <summary>
		/// The limit state persists between steps, so the limit impulse is kept for warm starting
		/// while the joint stays at the same limit.
		/// </summary>
		private LimitState m_limitState;
		private Vector2D m_axis, m_perp;
		private float m_s1, m_s2, m_a1, m_a2;
		private Mat33 m_K;
		private float m_motorMass;

		internal PrismaticJoint(ref PrismaticJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Prismatic;
			m_localAnchorA = def.LocalAnchorA;
			m_localAnchorB = def.LocalAnchorB;
			m_localXAxisA = def.LocalAxisA;
			// The definition axis need not be unit length; (3, 4) becomes (0.6, 0.8). The Y axis
			// is derived from the normalized X axis.
			MathUtils.Normalize(ref m_localXAxisA);
			m_localYAxisA = MathUtils.Cross(1.0f, m_localXAxisA);
			m_referenceAngle = def.ReferenceAngle;
			m_enableLimit = def.EnableLimit;
			m_lowerTranslation = def.LowerTranslation;
			m_upperTranslation = def.UpperTranslation;
			m_enableMotor = def.EnableMotor;
			m_maxMotorForce = def.MaxMotorForce;
			m_motorSpeed = def.MotorSpeed;
			m_limitState = LimitState.Inactive;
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
			float mA = m_invMassA, mB = m_invMassB, iA = m_invIA, iB = m_invIB;

			var qA = new Rotation2D(aA);
			var qB = new Rotation2D(aB);
			Vector2D rA = MathUtils.Mul(qA, m_localAnchorA - m_localCenterA);
			Vector2D rB = MathUtils.Mul(qB, m_localAnchorB - m_localCenterB);
			// d is the world vector from A's anchor to B's anchor; its axial component is the
			// joint translation.
			Vector2D d = cB - cA + rB - rA;

			m_axis = MathUtils.Mul(qA, m_localXAxisA);
			// A's lever uses d + rA, which reaches to B's anchor, so A's rotation about its center
			// is counted where the contact on the axis actually lies.
			m_a1 = MathUtils.Cross(d + rA, m_axis);
			m_a2 = MathUtils.Cross(rB, m_axis);
			m_motorMass = mA + mB + iA * m_a1 * m_a1 + iB * m_a2 * m_a2;
			if (m_motorMass > 0.0f)
			{
				m_motorMass = 1.0f / m_motorMass;
			}

			m_perp = MathUtils.Mul(qA, m_localYAxisA);
			m_s1 = MathUtils.Cross(d + rA, m_perp);
			m_s2 = MathUtils.Cross(rB, m_perp);

			float k11 = mA + mB + iA * m_s1 * m_s1 + iB * m_s2 * m_s2;
			float k12 = iA * m_s1 + iB * m_s2;
			float k13 = iA * m_s1 * m_a1 + iB * m_s2 * m_a2;
			float k22 = iA + iB;
			// If both bodies have fixed rotation, the angular row has zero mass. Setting k22 to 1
			// keeps K solvable, and with iA and iB zero the resulting angular impulse moves
			// nothing.
			if (k22 == 0.0f)
			{
				// For bodies with fixed rotation.
				k22 = 1.0f;
			}
			float k23 = iA * m_a1 + iB * m_a2;
			float k33 = mA + mB + iA * m_a1 * m_a1 + iB * m_a2 * m_a2;
			m_K.ex = new Vector3D(k11, k12, k13);
			m_K.ey = new Vector3D(k12, k22, k23);
			m_K.ez = new Vector3D(k13, k23, k33);

			if (m_enableLimit)
			{
				float jointTranslation = MathUtils.Dot(m_axis, d);
				// Limits closer together than 2 * LinearSlop are treated as equal and lock the
				// translation in both directions.
				if (System.Math.Abs(m_upperTranslation - m_lowerTranslation) < 2.0f * Settings.LinearSlop)
				{
					m_limitState = LimitState.Equal;
				}
				else if (jointTranslation <= m_lowerTranslation)
				{
					// The limit impulse is reset only on entering this state; staying at the lower
					// limit keeps it for warm starting.
					if (m_limitState != LimitState.AtLower)
					{
						m_limitState = LimitState.AtLower;
						m_impulse.Z = 0.0f;
					}
				}
				else if (jointTranslation >= m_upperTranslation)
				{
					if (m_limitState != LimitState.AtUpper)
					{
						m_limitState = LimitState.AtUpper;
						m_impulse.Z = 0.0f;
					}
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
				m_impulse.Z = 0.0f;
			}

			// A disabled motor must not carry an impulse into warm starting.
			if (!m_enableMotor)
			{
				m_motorImpulse = 0.0f;
			}

			if (data.step.warmStarting)
			{
				float ratio = data.step.dtRatio;
				m_impulse = new Vector3D(m_impulse.X * ratio, m_impulse.Y * ratio, m_impulse.Z * ratio);
				m_motorImpulse *= ratio;

				// The motor and limit both act along the axis, so their impulses add before the
				// linear and angular parts are applied.
				Vector2D P = m_impulse.X * m_perp + (m_motorImpulse + m_impulse.Z) * m_axis;
				float LA = m_impulse.X * m_s1 + m_impulse.Y + (m_motorImpulse + m_impulse.Z) * m_a1;
				float LB = m_impulse.X * m_s2 + m_impulse.Y + (m_motorImpulse + m_impulse.Z) * m_a2;
				vA -= mA * P;
				wA -= iA * LA;
				vB += mB * P;
				wB += iB * LB;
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

			// When the limits are equal, the axis is locked, so the motor would only fight the
			// limit row.
			if (m_enableMotor && m_limitState != LimitState.Equal)
			{
				float Cdot = MathUtils.Dot(m_axis, vB - vA) + m_a2 * wB - m_a1 * wA;
				// With motor mass 0.5, motor speed 2 and current axial speed 1, the impulse is 0.5
				// * (2 - 1) = 0.5, before the force cap.
				float impulse = m_motorMass * (m_motorSpeed - Cdot);
				float oldImpulse = m_motorImpulse;
				float maxImpulse = data.step.dt * m_maxMotorForce;
				m_motorImpulse = MathUtils.Clamp(m_motorImpulse + impulse, -maxImpulse, maxImpulse);
				impulse = m_motorImpulse - oldImpulse;

				Vector2D P = impulse * m_axis;
				float LA = impulse * m_a1;
				float LB = impulse * m_a2;
				vA -= mA * P;
				wA -= iA * LA;
				vB += mB * P;
				wB += iB * LB;
			}

			Vector2D Cdot1 = new Vector2D(MathUtils.Dot(m_perp, vB - vA) + m_s2 * wB - m_s1 * wA, wB - wA);

			if (m_enableLimit && m_limitState != LimitState.Inactive)
			{
				float Cdot2 = MathUtils.Dot(m_axis, vB - vA) + m_a2 * wB - m_a1 * wA;
				Vector3D f1 = m_impulse;
				// Solves all three rows together from the negated velocity errors to get this
				// iteration's impulse increment.
				Vector3D df = m_K.Solve33(new Vector3D(-Cdot1.X, -Cdot1.Y, -Cdot2));
				m_impulse = new Vector3D(m_impulse.X + df.X, m_impulse.Y + df.Y, m_impulse.Z + df.Z);

				if (m_limitState == LimitState.AtLower)
				{
					// At the lower limit, the accumulated limit impulse may only push outward, so
					// it is kept at zero or above; at the upper limit, at zero or below.
					m_impulse.Z = System.Math.Max(m_impulse.Z, 0.0f);
				}
				else if (m_limitState == LimitState.AtUpper)
				{
					m_impulse.Z = System.Math.Min(m_impulse.Z, 0.0f);
				}

				// Solve the rest again with the clamped limit impulse.
				Vector2D b = -Cdot1 - (m_impulse.Z - f1.Z) * new Vector2D(m_K.ez.X, m_K.ez.Y);
				// Adding the old X and Y back turns the reduced solve's increment into new
				// accumulated totals.
				Vector2D f2r = m_K.Solve22(b) + new Vector2D(f1.X, f1.Y);
				m_impulse.X = f2r.X;
				m_impulse.Y = f2r.Y;

				// df is the total change this iteration, and only the change is applied to the
				// velocities.
				df = new Vector3D(m_impulse.X - f1.X, m_impulse.Y - f1.Y, m_impulse.Z - f1.Z);

				Vector2D P = df.X * m_perp + df.Z * m_axis;
				float LA = df.X * m_s1 + df.Y + df.Z * m_a1;
				float LB = df.X * m_s2 + df.Y + df.Z * m_a2;
				vA -= mA * P;
				wA -= iA * LA;
				vB += mB * P;
				wB += iB * LB;
			}
			else
			{
				// Without an active limit, only the perpendicular and angular rows are solved, and
				// the limit impulse is left untouched.
				Vector2D df = m_K.Solve22(-Cdot1);
				m_impulse.X += df.X;
				m_impulse.Y += df.Y;

				Vector2D P = df.X * m_perp;
				float LA = df.X * m_s1 + df.Y;
				float LB = df.X * m_s2 + df.Y;
				vA -= mA * P;
				wA -= iA * LA;
				vB += mB * P;
				wB += iB * LB;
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

			var qA = new Rotation2D(aA);
			var qB = new Rotation2D(aB);
			Vector2D rA = MathUtils.Mul(qA, m_localAnchorA - m_localCenterA);
			Vector2D rB = MathUtils.Mul(qB, m_localAnchorB - m_localCenterB);
			Vector2D d = cB + rB - cA - rA;

			Vector2D axis = MathUtils.Mul(qA, m_localXAxisA);
			float a1 = MathUtils.Cross(d + rA, axis);
			float a2 = MathUtils.Cross(rB, axis);
			Vector2D perp = MathUtils.Mul(qA, m_localYAxisA);
			float s1 = MathUtils.Cross(d + rA, perp);
			float s2 = MathUtils.Cross(rB, perp);

			// C1.X is how far B's anchor lies off the axis; C1.Y is the angle error from the
			// reference angle.
			Vector2D C1 = new Vector2D(MathUtils.Dot(perp, d), aB - aA - m_referenceAngle);
			float linearError = System.Math.Abs(C1.X);
			float angularError = System.Math.Abs(C1.Y);

			bool active = false;
			float C2 = 0.0f;
			if (m_enableLimit)
			{
				float translation = MathUtils.Dot(axis, d);
				if (System.Math.Abs(m_upperTranslation - m_lowerTranslation) < 2.0f * Settings.LinearSlop)
				{
					// With equal limits, the whole translation is the error, clamped to
					// ±MaxLinearCorrection per iteration.
					C2 = MathUtils.Clamp(translation, -Settings.MaxLinearCorrection, Settings.MaxLinearCorrection);
					linearError = System.Math.Max(linearError, System.Math.Abs(translation));
					active = true;
				}
				else if (translation <= m_lowerTranslation)
				{
					// Adding LinearSlop leaves a small overlap uncorrected. With lower 0 and
					// translation -0.1, C2 is -0.1 + LinearSlop, limited below by
					// -MaxLinearCorrection and above by 0.
					C2 = MathUtils.Clamp(translation - m_lowerTranslation + Settings.LinearSlop, -Settings.MaxLinearCorrection, 0.0f);
					linearError = System.Math.Max(linearError, m_lowerTranslation - translation);
					active = true;
				}
				else if (translation >= m_upperTranslation)
				{
					// Mirror of the lower case: only overshoot beyond upper plus slop is
					// corrected, clamped to [0, MaxLinearCorrection].
					C2 = MathUtils.Clamp(translation - m_upperTranslation - Settings.LinearSlop, 0.0f, Settings.MaxLinearCorrection);
					linearError = System.Math.Max(linearError, translation - m_upperTranslation);
					active = true;
				}
			}

			float k11 = mA + mB + iA * s1 * s1 + iB * s2 * s2;
			float k12 = iA * s1 + iB * s2;
			float k22 = iA + iB;
			if (k22 == 0.0f)
			{
				// Same fixed-rotation fallback as in the velocity setup, so the 2x2 or 3x3 solve
				// stays defined.
				k22 = 1.0f;
			}

			Vector3D impulse;
			// The axial row is added only when a limit is violated. Otherwise a 2x2 solve leaves
			// the axial direction free.
			if (active)
			{
				float k13 = iA * s1 * a1 + iB * s2 * a2;
				float k23 = iA * a1 + iB * a2;
				float k33 = mA + mB + iA * a1 * a1 + iB * a2 * a2;
				Mat33 K;
				K.ex = new Vector3D(k11, k12, k13);
				K.ey = new Vector3D(k12, k22, k23);
				K.ez = new Vector3D(k13, k23, k33);
				impulse = K.Solve33(new Vector3D(-C1.X, -C1.Y, -C2));
			}
			else
			{
				Mat22 K;
				K.ex = new Vector2D(k11, k12);
				K.ey = new Vector2D(k12, k22);
				Vector2D impulse1 = K.Solve(-C1);
				impulse = new Vector3D(impulse1.X, impulse1.Y, 0.0f);
			}

			Vector2D P = impulse.X * perp + impulse.Z * axis;
			float LA = impulse.X * s1 + impulse.Y + impulse.Z * a1;
			float LB = impulse.X * s2 + impulse.Y + impulse.Z * a2;

			cA -= mA * P;
			aA -= iA * LA;
			cB += mB * P;
			aB += iB * LB;

			data.positions[m_indexA].c = cA;
			data.positions[m_indexA].a = aA;
			data.positions[m_indexB].c = cB;
			data.positions[m_indexB].a = aB;

			// Done only when both the perpendicular or limit error and the angle error are within
			// slop, measured before this correction.
			return linearError <= Settings.LinearSlop && angularError <= Settings.AngularSlop;
		}
	}
}
