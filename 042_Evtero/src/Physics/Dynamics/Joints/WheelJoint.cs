/*
 * Solves three constraints between body A's frame and body B's anchor. A rigid constraint keeps
 * B's anchor on the line through A's anchor along the axis, an optional soft spring acts along
 * that axis, and an optional angular motor has a torque cap. InitVelocityConstraints turns the
 * axis and its perpendicular into world space, caches lever terms and effective masses for each
 * part, and warm-starts the three accumulated impulses. SolveVelocityConstraints updates them in
 * the order spring, motor, line, and SolvePositionConstraints corrects only drift off the line. A
 * disabled spring or motor gets zero mass, so its solve block computes a zero impulse.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary>
	/// A wheel on a suspension: body B keeps to a line fixed in body A, sprung along it, turns
	/// freely about its anchor and may be driven by a motor.
	/// </summary>
	public class WheelJoint : Joint
	{
		internal Vector2D m_localAnchorA, m_localAnchorB;
		/// <summary>
		/// m_localYAxisA is the perpendicular of the axis from Cross(1, axis); it is the direction
		/// along which the line constraint pushes.
		/// </summary>
		internal Vector2D m_localXAxisA, m_localYAxisA;
		internal float m_frequencyHz, m_dampingRatio;
		internal bool m_enableMotor;
		internal float m_maxMotorTorque, m_motorSpeed;
		private float m_impulse, m_motorImpulse, m_springImpulse;
		private Vector2D m_ax, m_ay;
		private float m_sAx, m_sBx, m_sAy, m_sBy;
		private float m_mass, m_motorMass, m_springMass;
		private float m_bias, m_gamma;

		internal WheelJoint(ref WheelJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Wheel;
			m_localAnchorA = def.LocalAnchorA;
			m_localAnchorB = def.LocalAnchorB;
			m_localXAxisA = def.LocalAxisA;
			m_localYAxisA = MathUtils.Cross(1.0f, m_localXAxisA);
			m_frequencyHz = def.FrequencyHz;
			m_dampingRatio = def.DampingRatio;
			m_enableMotor = def.EnableMotor;
			m_maxMotorTorque = def.MaxMotorTorque;
			m_motorSpeed = def.MotorSpeed;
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
			Vector2D d = cB + rB - cA - rA;

			// Point to line.
			m_ay = MathUtils.Mul(qA, m_localYAxisA);
			// Body A's lever runs from its centre to B's anchor (d + rA), because the line is
			// fixed in A and the push acts where B's anchor sits; body B's lever runs only to its
			// own anchor.
			m_sAy = MathUtils.Cross(d + rA, m_ay);
			m_sBy = MathUtils.Cross(rB, m_ay);
			m_mass = mA + mB + iA * m_sAy * m_sAy + iB * m_sBy * m_sBy;
			// The mass is left at zero when both bodies are fixed, which makes every line impulse
			// zero.
			if (m_mass > 0.0f)
			{
				m_mass = 1.0f / m_mass;
			}

			// Spring along the axis.
			m_springMass = 0.0f;
			m_bias = 0.0f;
			m_gamma = 0.0f;
			m_ax = MathUtils.Mul(qA, m_localXAxisA);
			m_sAx = MathUtils.Cross(d + rA, m_ax);
			m_sBx = MathUtils.Cross(rB, m_ax);
			// The spring follows the same pattern. SoftParameters receives the spring mass and the
			// offset along the axis, Dot(d, ax), as the error, so the spring rests where that
			// offset is zero. The returned gamma is added to the inverse mass before it is
			// inverted.
			if (m_frequencyHz > 0.0f)
			{
				float invMass = mA + mB + iA * m_sAx * m_sAx + iB * m_sBx * m_sBx;
				if (invMass > 0.0f)
				{
					m_springMass = 1.0f / invMass;
					SoftParameters(m_springMass, m_frequencyHz, m_dampingRatio, data.step.dt, MathUtils.Dot(d, m_ax), out m_gamma, out m_bias);
					m_springMass = invMass + m_gamma;
					if (m_springMass > 0.0f)
					{
						m_springMass = 1.0f / m_springMass;
					}
				}
			}
			else
			{
				// Without a spring, the accumulated spring impulse is dropped so that warm
				// starting adds nothing along the axis.
				m_springImpulse = 0.0f;
			}

			// Rotational motor.
			if (m_enableMotor)
			{
				// The motor acts only on relative spin, so its mass uses only the inverse
				// inertias.
				m_motorMass = iA + iB;
				if (m_motorMass > 0.0f)
				{
					m_motorMass = 1.0f / m_motorMass;
				}
			}
			else
			{
				m_motorMass = 0.0f;
				m_motorImpulse = 0.0f;
			}

			if (data.step.warmStarting)
			{
				m_impulse *= data.step.dtRatio;
				m_springImpulse *= data.step.dtRatio;
				m_motorImpulse *= data.step.dtRatio;

				// Line and spring impulses act at the anchors, giving each body a linear push plus
				// a torque through the lever terms; the motor impulse is pure torque, applied with
				// opposite signs to A and B.
				Vector2D P = m_impulse * m_ay + m_springImpulse * m_ax;
				float LA = m_impulse * m_sAy + m_springImpulse * m_sAx + m_motorImpulse;
				float LB = m_impulse * m_sBy + m_springImpulse * m_sBx + m_motorImpulse;
				vA -= m_invMassA * P;
				wA -= m_invIA * LA;
				vB += m_invMassB * P;
				wB += m_invIB * LB;
			}
			else
			{
				m_impulse = 0.0f;
				m_springImpulse = 0.0f;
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

			{
				// Cdot is the relative speed of the anchors along the axis. The bias and gamma
				// times the accumulated impulse make the spring soft, and the accumulated total is
				// not clamped.
				float Cdot = MathUtils.Dot(m_ax, vB - vA) + m_sBx * wB - m_sAx * wA;
				float impulse = -m_springMass * (Cdot + m_bias + m_gamma * m_springImpulse);
				m_springImpulse += impulse;

				Vector2D P = impulse * m_ax;
				vA -= mA * P;
				wA -= iA * impulse * m_sAx;
				vB += mB * P;
				wB += iB * impulse * m_sBx;
			}

			{
				float Cdot = wB - wA - m_motorSpeed;
				float impulse = -m_motorMass * Cdot;
				float oldImpulse = m_motorImpulse;
				// The motor aims for relative spin equal to m_motorSpeed, with a per-step cap on
				// its total impulse. Example: torque 10 with dt 1/60 allows at most about 0.167 in
				// either direction.
				float maxImpulse = data.step.dt * m_maxMotorTorque;
				m_motorImpulse = MathUtils.Clamp(m_motorImpulse + impulse, -maxImpulse, maxImpulse);
				impulse = m_motorImpulse - oldImpulse;
				wA -= iA * impulse;
				wB += iB * impulse;
			}

			{
				// The line constraint is solved last, after the spring and motor have changed the
				// velocities, and its impulse is not clamped.
				float Cdot = MathUtils.Dot(m_ay, vB - vA) + m_sBy * wB - m_sAy * wA;
				float impulse = -m_mass * Cdot;
				m_impulse += impulse;

				Vector2D P = impulse * m_ay;
				vA -= mA * P;
				wA -= iA * impulse * m_sAy;
				vB += mB * P;
				wB += iB * impulse * m_sBy;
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

			var qA = new Rotation2D(aA);
			var qB = new Rotation2D(aB);
			Vector2D rA = MathUtils.Mul(qA, m_localAnchorA - m_localCenterA);
			Vector2D rB = MathUtils.Mul(qB, m_localAnchorB - m_localCenterB);
			// d is the same quantity as in Init but taken from the current positions; the spring
			// and motor have no position stage.
			Vector2D d = cB - cA + rB - rA;

			Vector2D ay = MathUtils.Mul(qA, m_localYAxisA);
			float sAy = MathUtils.Cross(d + rA, ay);
			float sBy = MathUtils.Cross(rB, ay);

			float C = MathUtils.Dot(d, ay);
			float k = m_invMassA + m_invMassB + m_invIA * sAy * sAy + m_invIB * sBy * sBy;
			// A single direct correction is made along the perpendicular. Example: C = 0.02 with k
			// = 2 gives an impulse of -0.01, and a zero k leaves the bodies where they are.
			float impulse = k != 0.0f ? -C / k : 0.0f;

			Vector2D P = impulse * ay;
			cA -= m_invMassA * P;
			aA -= m_invIA * impulse * sAy;
			cB += m_invMassB * P;
			aB += m_invIB * impulse * sBy;

			data.positions[m_indexA].c = cA;
			data.positions[m_indexA].a = aA;
			data.positions[m_indexB].c = cB;
			data.positions[m_indexB].a = aB;

			// C was measured before the correction, so the result reports the error this call
			// started with.
			return System.Math.Abs(C) <= Settings.LinearSlop;
		}
	}
}
