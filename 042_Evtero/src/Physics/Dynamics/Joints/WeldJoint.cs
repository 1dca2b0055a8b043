/*
 * Holds two bodies in a fixed relative pose with three constraint rows: two keep anchor B on
 * anchor A, and one keeps the angle difference at the reference angle. ComputeK builds the shared
 * effective-mass matrix from inverse masses, inverse inertias and lever arms.
 * InitVelocityConstraints inverts that matrix in one of three ways and warm-starts the accumulated
 * m_impulse. SolveVelocityConstraints applies impulses with the cached inverse, and
 * SolvePositionConstraints rebuilds K from the current positions to remove drift. A positive
 * FrequencyHz turns only the angular row into a spring through m_gamma and m_bias, while the
 * linear rows stay rigid.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary> Glues two bodies together; with a frequency the angle is held by a spring. </summary>
	public struct WeldJointDef
	{
		public JointDef Base;
		public Vector2D LocalAnchorA;
		public Vector2D LocalAnchorB;
		/// <summary> Body B's angle minus body A's in the welded pose. </summary>
		public float ReferenceAngle;
		/// <summary>
		/// Zero or less keeps the angle rigid; above zero the angle is sprung, with DampingRatio
		/// passed along to shape the spring.
		/// </summary>
		public float FrequencyHz;
		public float DampingRatio;

		public static readonly WeldJointDef Default = new WeldJointDef
		{
			Base = { Type = JointType.Weld },
			LocalAnchorA = Vector2D.Zero,
			LocalAnchorB = Vector2D.Zero,
			ReferenceAngle = 0.0f,
			FrequencyHz = 0.0f,
			DampingRatio = 0.0f
		};
	}

	public class WeldJoint : Joint
	{
		internal Vector2D m_localAnchorA, m_localAnchorB;
		internal float m_referenceAngle, m_frequencyHz, m_dampingRatio;
		/// <summary>
		/// Softness and position bias of the angular spring, from SoftParameters; both are zero
		/// whenever the weld is rigid.
		/// </summary>
		private float m_bias, m_gamma;
		/// <summary>
		/// Accumulated impulse: X and Y are the linear impulse at the anchors, and Z is the angular
		/// impulse.
		/// </summary>
		private Vector3D m_impulse;
		private Vector2D m_rA, m_rB;
		/// <summary>
		/// Cached inverse effective mass; the soft path reads only its 2x2 block, through Mul22,
		/// and ez.Z.
		/// </summary>
		private Mat33 m_mass;

		internal WeldJoint(ref WeldJointDef def) : base(ref def.Base)
		{
			m_type = JointType.Weld;
			m_localAnchorA = def.LocalAnchorA;
			m_localAnchorB = def.LocalAnchorB;
			m_referenceAngle = def.ReferenceAngle;
			m_frequencyHz = def.FrequencyHz;
			m_dampingRatio = def.DampingRatio;
		}

		public override Vector2D GetAnchorA() { return m_bodyA.GetWorldPoint(ref m_localAnchorA); }

		public override Vector2D GetAnchorB() { return m_bodyB.GetWorldPoint(ref m_localAnchorB); }

		/// <summary>
		/// Builds the symmetric 3x3 effective mass. The first two rows relate linear impulse at the
		/// anchors to their relative velocity, and the third relates angular impulse to relative
		/// spin. Only ex, ey and the last entry are computed; the other entries are copied across
		/// the diagonal.
		/// </summary>
		private Mat33 ComputeK(Vector2D rA, Vector2D rB)
		{
			float mA = m_invMassA, mB = m_invMassB, iA = m_invIA, iB = m_invIB;
			Mat33 K;
			K.ex = new Vector3D(mA + mB + rA.Y * rA.Y * iA + rB.Y * rB.Y * iB, -rA.Y * rA.X * iA - rB.Y * rB.X * iB, -rA.Y * iA - rB.Y * iB);
			K.ey = new Vector3D(K.ex.Y, mA + mB + rA.X * rA.X * iA + rB.X * rB.X * iB, rA.X * iA + rB.X * iB);
			K.ez = new Vector3D(K.ex.Z, K.ey.Z, iA + iB);
			return K;
		}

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
			Mat33 K = ComputeK(m_rA, m_rB);

			if (m_frequencyHz > 0.0f)
			{
				// Soft angle: only the linear block is inverted, and ez.Z is then replaced by the
				// spring mass 1/(iA + iB + gamma). SoftParameters receives the current angular
				// error aB - aA - reference, from which the bias is derived.
				m_mass = K.GetInverse22();
				float invM = iA + iB;
				// If neither body can rotate, invM is 0 and m is set to 0 instead of dividing.
				float m = invM > 0.0f ? 1.0f / invM : 0.0f;
				SoftParameters(m, m_frequencyHz, m_dampingRatio, data.step.dt, aB - aA - m_referenceAngle, out m_gamma, out m_bias);
				invM += m_gamma;
				m_mass.ez.Z = invM != 0.0f ? 1.0f / invM : 0.0f;
			}
			else if (K.ez.Z == 0.0f)
			{
				// Reached when K.ez.Z, which is iA + iB, is zero, so neither body rotates. The
				// angular row is dropped, which avoids inverting a 3x3 matrix that would be
				// singular.
				m_mass = K.GetInverse22();
				m_gamma = 0.0f;
				m_bias = 0.0f;
			}
			else
			{
				m_mass = K.GetSymInverse33();
				m_gamma = 0.0f;
				m_bias = 0.0f;
			}

			if (data.step.warmStarting)
			{
				// Each component is scaled by dtRatio before being re-applied; Z adds directly to
				// both angular velocities on top of the torque from the linear part.
				m_impulse = new Vector3D(m_impulse.X * data.step.dtRatio, m_impulse.Y * data.step.dtRatio, m_impulse.Z * data.step.dtRatio);
				Vector2D P = new Vector2D(m_impulse.X, m_impulse.Y);
				vA -= mA * P;
				wA -= iA * (MathUtils.Cross(m_rA, P) + m_impulse.Z);
				vB += mB * P;
				wB += iB * (MathUtils.Cross(m_rB, P) + m_impulse.Z);
			}
			else
			{
				m_impulse = new Vector3D(0.0f, 0.0f, 0.0f);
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

			if (m_frequencyHz > 0.0f)
			{
				// Soft path: the angular spring is solved first, softened by gamma times the
				// accumulated Z impulse. The linear rows then use the spin it has just changed.
				float Cdot2 = wB - wA;
				float impulse2 = -m_mass.ez.Z * (Cdot2 + m_bias + m_gamma * m_impulse.Z);
				m_impulse.Z += impulse2;
				wA -= iA * impulse2;
				wB += iB * impulse2;

				Vector2D Cdot1 = vB + MathUtils.Cross(wB, m_rB) - vA - MathUtils.Cross(wA, m_rA);
				Vector2D impulse1 = -Mat33.Mul22(m_mass, Cdot1);
				m_impulse.X += impulse1.X;
				m_impulse.Y += impulse1.Y;

				Vector2D P = impulse1;
				vA -= mA * P;
				wA -= iA * MathUtils.Cross(m_rA, P);
				vB += mB * P;
				wB += iB * MathUtils.Cross(m_rB, P);
			}
			else
			{
				Vector2D Cdot1 = vB + MathUtils.Cross(wB, m_rB) - vA - MathUtils.Cross(wA, m_rA);
				float Cdot2 = wB - wA;
				// Rigid path: all three rows are solved in one product with the cached inverse, so
				// linear and angular velocity errors are removed together rather than one after
				// the other.
				Vector3D impulse = Mat33.Mul(m_mass, new Vector3D(Cdot1.X, Cdot1.Y, Cdot2));
				impulse = new Vector3D(-impulse.X, -impulse.Y, -impulse.Z);
				m_impulse = new Vector3D(m_impulse.X + impulse.X, m_impulse.Y + impulse.Y, m_impulse.Z + impulse.Z);

				Vector2D P = new Vector2D(impulse.X, impulse.Y);
				vA -= mA * P;
				wA -= iA * (MathUtils.Cross(m_rA, P) + impulse.Z);
				vB += mB * P;
				wB += iB * (MathUtils.Cross(m_rB, P) + impulse.Z);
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

			Vector2D rA = MathUtils.Mul(new Rotation2D(aA), m_localAnchorA - m_localCenterA);
			Vector2D rB = MathUtils.Mul(new Rotation2D(aB), m_localAnchorB - m_localCenterB);
			// K is rebuilt from the current angles, because rA and rB have turned since Init.
			Mat33 K = ComputeK(rA, rB);

			float positionError, angularError;
			// Soft: only the anchors are pulled together and the angle is left to the spring, so
			// angularError is reported as zero.
			if (m_frequencyHz > 0.0f)
			{
				Vector2D C1 = cB + rB - cA - rA;
				positionError = C1.Length();
				angularError = 0.0f;

				// Solve22 on the fresh K gives the impulse that would close C1 in one move.
				// Example: with A fixed, no rotation and mass only in B, C1 = (0.1, 0) shifts cB
				// by (-0.1, 0).
				Vector2D P = -K.Solve22(C1);
				cA -= mA * P;
				aA -= iA * MathUtils.Cross(rA, P);
				cB += mB * P;
				aB += iB * MathUtils.Cross(rB, P);
			}
			else
			{
				Vector2D C1 = cB + rB - cA - rA;
				float C2 = aB - aA - m_referenceAngle;
				positionError = C1.Length();
				angularError = System.Math.Abs(C2);

				Vector3D impulse;
				// A positive ez.Z means at least one body can rotate, so all three rows are
				// solved; otherwise only the linear ones are.
				if (K.ez.Z > 0.0f)
				{
					impulse = K.Solve33(new Vector3D(C1.X, C1.Y, C2));
					impulse = new Vector3D(-impulse.X, -impulse.Y, -impulse.Z);
				}
				else
				{
					Vector2D impulse2 = -K.Solve22(C1);
					impulse = new Vector3D(impulse2.X, impulse2.Y, 0.0f);
				}

				Vector2D P = new Vector2D(impulse.X, impulse.Y);
				cA -= mA * P;
				aA -= iA * (MathUtils.Cross(rA, P) + impulse.Z);
				cB += mB * P;
				aB += iB * (MathUtils.Cross(rB, P) + impulse.Z);
			}

			data.positions[m_indexA].c = cA;
			data.positions[m_indexA].a = aA;
			data.positions[m_indexB].c = cB;
			data.positions[m_indexB].a = aB;

			// Both errors were measured before this call's correction, and both must lie within
			// their slop.
			return positionError <= Settings.LinearSlop && angularError <= Settings.AngularSlop;
		}
	}
}
