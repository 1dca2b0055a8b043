/*
 * Turns the touching contacts of one island into velocity and position constraints and solves them
 * by sequential impulses, reading and writing the caller's position and velocity arrays through
 * each body's island index. Initialize copies what each contact needs and seeds last step's
 * impulses; InitializeVelocityConstraints then reads those constraints together with the current
 * positions to find world anchors, effective masses and restitution bias. WarmStart and
 * SolveVelocityConstraints rely on the normals and anchor vectors set there, and StoreImpulses
 * writes the accumulated impulses back into each contact's manifold. SolvePositionConstraints uses
 * only the position constraints and moves the positions directly.
 */
using Evtero.Physics.Collision;
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Contacts
{
	/// <summary>
	/// Sequential impulses over the touching contacts of one island: normal impulses keep the
	/// bodies apart (with restitution), friction impulses stay inside the friction cone, and the
	/// position pass pushes remaining overlap out.
	/// </summary>
	internal partial class ContactSolver
	{
		/// <summary> Two-point manifolds are solved as one block unless the system is badly conditioned. </summary>
		private const float MaxConditionNumber = 1000.0f;

		/// <summary>
		/// The solver keeps references to the caller's arrays, so every later pass writes straight
		/// into them. At least one constraint slot is always requested; with a count of zero each
		/// loop simply does nothing.
		/// </summary>
		public void Initialize(ref TimeStep step, Contact[] contacts, int count, Position[] positions, Velocity[] velocities, Allocator allocator)
		{
			m_step = step;
			m_allocator = allocator;
			m_count = count;
			m_positions = positions;
			m_velocities = velocities;
			m_contacts = contacts;
			m_positionConstraints = allocator.ContactPositionConstraintArrays.GetArray(System.Math.Max(count, 1));
			m_velocityConstraints = allocator.ContactVelocityConstraintArrays.GetArray(System.Math.Max(count, 1));

			for (int i = 0; i < m_count; ++i)
			{
				Contact contact = m_contacts[i];
				Fixture fixtureA = contact.m_fixtureA;
				Fixture fixtureB = contact.m_fixtureB;
				float radiusA = fixtureA.GetShape().Radius;
				float radiusB = fixtureB.GetShape().Radius;
				Body bodyA = fixtureA.GetBody();
				Body bodyB = fixtureB.GetBody();
				Manifold manifold = contact.m_manifold;
				int pointCount = manifold.PointCount;

				// Writing through a ref edits the pooled element in place. The normal, the anchor
				// vectors and the point masses are left for InitializeVelocityConstraints, which
				// needs positions that are not yet known here.
				ref ContactVelocityConstraint vc = ref m_velocityConstraints[i];
				vc.friction = contact.m_friction;
				vc.restitution = contact.m_restitution;
				vc.tangentSpeed = contact.m_tangentSpeed;
				vc.indexA = bodyA.m_islandIndex;
				vc.indexB = bodyB.m_islandIndex;
				vc.invMassA = bodyA.m_invMass;
				vc.invMassB = bodyB.m_invMass;
				vc.invIA = bodyA.m_invI;
				vc.invIB = bodyB.m_invI;
				vc.contactIndex = i;
				vc.pointCount = pointCount;
				vc.K = default(Mat22);
				vc.normalMass = default(Mat22);

				ref ContactPositionConstraint pc = ref m_positionConstraints[i];
				pc.indexA = bodyA.m_islandIndex;
				pc.indexB = bodyB.m_islandIndex;
				pc.invMassA = bodyA.m_invMass;
				pc.invMassB = bodyB.m_invMass;
				pc.localCenterA = bodyA.m_sweep.LocalCenter;
				pc.localCenterB = bodyB.m_sweep.LocalCenter;
				pc.invIA = bodyA.m_invI;
				pc.invIB = bodyB.m_invI;
				pc.localNormal = manifold.LocalNormal;
				pc.localPoint = manifold.LocalPoint;
				pc.pointCount = pointCount;
				pc.radiusA = radiusA;
				pc.radiusB = radiusB;
				pc.type = manifold.Type;

				for (int j = 0; j < pointCount; ++j)
				{
					ManifoldPoint cp = manifold.Points[j];
					// Each point starts from a default value, so without warm starting both
					// accumulated impulses begin at zero.
					VelocityConstraintPoint vcp = default(VelocityConstraintPoint);
					if (m_step.warmStarting)
					{
						// The previous impulse is scaled by the ratio of time steps. For example,
						// an impulse of 2.0 with a dtRatio of 0.5 starts this step at 1.0.
						vcp.normalImpulse = m_step.dtRatio * cp.NormalImpulse;
						vcp.tangentImpulse = m_step.dtRatio * cp.TangentImpulse;
					}
					vc.points[j] = vcp;
					pc.localPoints[j] = cp.LocalPoint;
				}
			}
		}

		public void InitializeVelocityConstraints()
		{
			for (int i = 0; i < m_count; ++i)
			{
				ref ContactVelocityConstraint vc = ref m_velocityConstraints[i];
				ref ContactPositionConstraint pc = ref m_positionConstraints[i];

				float radiusA = pc.radiusA;
				float radiusB = pc.radiusB;
				Manifold manifold = m_contacts[vc.contactIndex].m_manifold;

				int indexA = vc.indexA;
				int indexB = vc.indexB;
				float mA = vc.invMassA, mB = vc.invMassB;
				float iA = vc.invIA, iB = vc.invIB;
				Vector2D localCenterA = pc.localCenterA;
				Vector2D localCenterB = pc.localCenterB;

				Vector2D cA = m_positions[indexA].c;
				float aA = m_positions[indexA].a;
				Vector2D vA = m_velocities[indexA].v;
				float wA = m_velocities[indexA].w;
				Vector2D cB = m_positions[indexB].c;
				float aB = m_positions[indexB].a;
				Vector2D vB = m_velocities[indexB].v;
				float wB = m_velocities[indexB].w;

				// Positions hold the center of mass, so the body origin is the center minus the
				// rotated local center. For example, a local center of (1,0) at 90 degrees with c
				// = (5,5) gives an origin of (5,4).
				Transform2D xfA, xfB;
				xfA.Q = new Rotation2D(aA);
				xfB.Q = new Rotation2D(aB);
				xfA.P = cA - MathUtils.Mul(xfA.Q, localCenterA);
				xfB.P = cB - MathUtils.Mul(xfB.Q, localCenterB);

				WorldManifold worldManifold = default(WorldManifold);
				worldManifold.Initialize(ref manifold, ref xfA, radiusA, ref xfB, radiusB);
				vc.normal = worldManifold.Normal;

				int pointCount = vc.pointCount;
				for (int j = 0; j < pointCount; ++j)
				{
					VelocityConstraintPoint vcp = vc.points[j];
					// The anchors run from each body's center of mass to the shared world contact
					// point. The impulse torque in every later pass is taken about these anchors.
					vcp.rA = worldManifold.Points[j] - cA;
					vcp.rB = worldManifold.Points[j] - cB;

					float rnA = MathUtils.Cross(vcp.rA, vc.normal);
					float rnB = MathUtils.Cross(vcp.rB, vc.normal);
					// The effective mass along the normal is the inverse of kNormal. When both
					// bodies have zero inverse mass and inertia, kNormal is 0 and the guard makes
					// normalMass 0, so no impulse is applied.
					float kNormal = mA + mB + iA * rnA * rnA + iB * rnB * rnB;
					vcp.normalMass = kNormal > 0.0f ? 1.0f / kNormal : 0.0f;

					Vector2D tangent = MathUtils.Cross(vc.normal, 1.0f);
					float rtA = MathUtils.Cross(vcp.rA, tangent);
					float rtB = MathUtils.Cross(vcp.rB, tangent);
					float kTangent = mA + mB + iA * rtA * rtA + iB * rtB * rtB;
					vcp.tangentMass = kTangent > 0.0f ? 1.0f / kTangent : 0.0f;

					// Restitution bias from the approach speed.
					vcp.velocityBias = 0.0f;
					// vRel is the normal speed of B relative to A at the point, and it is negative
					// when the bodies approach. For example, with a restitution of 0.5 and a vRel
					// of -4, the bias is 2, so the solver aims for a separating speed of 2.
					// Approaches slower than VelocityThreshold get no bounce.
					float vRel = MathUtils.Dot(vc.normal, vB + MathUtils.Cross(wB, vcp.rB) - vA - MathUtils.Cross(wA, vcp.rA));
					if (vRel < -Settings.VelocityThreshold)
					{
						vcp.velocityBias = -vc.restitution * vRel;
					}
					vc.points[j] = vcp;
				}

				if (vc.pointCount == 2)
				{
					VelocityConstraintPoint vcp1 = vc.points[0];
					VelocityConstraintPoint vcp2 = vc.points[1];
					float rn1A = MathUtils.Cross(vcp1.rA, vc.normal);
					float rn1B = MathUtils.Cross(vcp1.rB, vc.normal);
					float rn2A = MathUtils.Cross(vcp2.rA, vc.normal);
					float rn2B = MathUtils.Cross(vcp2.rB, vc.normal);

					float k11 = mA + mB + iA * rn1A * rn1A + iB * rn1B * rn1B;
					float k22 = mA + mB + iA * rn2A * rn2A + iB * rn2B * rn2B;
					float k12 = mA + mB + iA * rn1A * rn2A + iB * rn1B * rn2B;

					// The block solver is used only when k11 squared is below 1000 times the
					// determinant. For example, k11 = k22 = 2 and k12 = 1.9 give a determinant of
					// 0.39, so 4 < 390 and the block is used. With k12 = 2 the determinant is 0,
					// and the count drops to one.
					if (k11 * k11 < MaxConditionNumber * (k11 * k22 - k12 * k12))
					{
						vc.K.ex = new Vector2D(k11, k12);
						vc.K.ey = new Vector2D(k12, k22);
						vc.normalMass = vc.K.GetInverse();
					}
					else
					{
						// Near-redundant points: keep the deeper one only.
						vc.pointCount = 1;
					}
				}
			}
		}

		/// <summary>
		/// Applies the seeded impulses before any iteration. A receives the negative of each
		/// impulse and B the positive, which matches a normal pointing from A to B. Velocities are
		/// written back per contact, so the next contact sharing a body starts from the updated
		/// values.
		/// </summary>
		public void WarmStart()
		{
			for (int i = 0; i < m_count; ++i)
			{
				ref ContactVelocityConstraint vc = ref m_velocityConstraints[i];
				int indexA = vc.indexA;
				int indexB = vc.indexB;
				float mA = vc.invMassA, iA = vc.invIA, mB = vc.invMassB, iB = vc.invIB;

				Vector2D vA = m_velocities[indexA].v;
				float wA = m_velocities[indexA].w;
				Vector2D vB = m_velocities[indexB].v;
				float wB = m_velocities[indexB].w;

				Vector2D normal = vc.normal;
				Vector2D tangent = MathUtils.Cross(normal, 1.0f);

				for (int j = 0; j < vc.pointCount; ++j)
				{
					VelocityConstraintPoint vcp = vc.points[j];
					Vector2D P = vcp.normalImpulse * normal + vcp.tangentImpulse * tangent;
					wA -= iA * MathUtils.Cross(vcp.rA, P);
					vA -= mA * P;
					wB += iB * MathUtils.Cross(vcp.rB, P);
					vB += mB * P;
				}

				m_velocities[indexA].v = vA;
				m_velocities[indexA].w = wA;
				m_velocities[indexB].v = vB;
				m_velocities[indexB].w = wB;
			}
		}

		/// <summary>
		/// Each contact reads the body velocities, applies its impulses and writes them back before
		/// the next contact runs, so later contacts see earlier ones within the same iteration.
		/// </summary>
		public void SolveVelocityConstraints()
		{
			for (int i = 0; i < m_count; ++i)
			{
				ref ContactVelocityConstraint vc = ref m_velocityConstraints[i];
				int indexA = vc.indexA;
				int indexB = vc.indexB;
				float mA = vc.invMassA, iA = vc.invIA, mB = vc.invMassB, iB = vc.invIB;
				int pointCount = vc.pointCount;

				Vector2D vA = m_velocities[indexA].v;
				float wA = m_velocities[indexA].w;
				Vector2D vB = m_velocities[indexB].v;
				float wB = m_velocities[indexB].w;

				Vector2D normal = vc.normal;
				Vector2D tangent = MathUtils.Cross(normal, 1.0f);
				float friction = vc.friction;

				// Friction first: non-penetration matters more.
				for (int j = 0; j < pointCount; ++j)
				{
					VelocityConstraintPoint vcp = vc.points[j];
					Vector2D dv = vB + MathUtils.Cross(wB, vcp.rB) - vA - MathUtils.Cross(wA, vcp.rA);
					// Subtracting tangentSpeed drives the relative sliding speed toward that value
					// rather than toward zero.
					float vt = MathUtils.Dot(dv, tangent) - vc.tangentSpeed;
					float lambda = vcp.tangentMass * (-vt);

					// The clamp limits the accumulated tangent impulse, not the increment, and it
					// uses the current normal impulse. For example, with a friction of 0.5 and a
					// normal impulse of 4, the limit is [-2, 2]. If the accumulated impulse is 1.5
					// and lambda is 1, it becomes 2 and only 0.5 is applied.
					float maxFriction = friction * vcp.normalImpulse;
					float newImpulse = MathUtils.Clamp(vcp.tangentImpulse + lambda, -maxFriction, maxFriction);
					lambda = newImpulse - vcp.tangentImpulse;
					vcp.tangentImpulse = newImpulse;

					Vector2D P = lambda * tangent;
					vA -= mA * P;
					wA -= iA * MathUtils.Cross(vcp.rA, P);
					vB += mB * P;
					wB += iB * MathUtils.Cross(vcp.rB, P);
					vc.points[j] = vcp;
				}

				if (pointCount == 1)
				{
					VelocityConstraintPoint vcp = vc.points[0];
					Vector2D dv = vB + MathUtils.Cross(wB, vcp.rB) - vA - MathUtils.Cross(wA, vcp.rA);
					float vn = MathUtils.Dot(dv, normal);
					float lambda = -vcp.normalMass * (vn - vcp.velocityBias);

					// The accumulated normal impulse cannot go below zero, so contacts only push.
					// For example, an accumulated 1 with a lambda of -3 becomes 0, and -1 is
					// applied to undo the earlier push.
					float newImpulse = System.Math.Max(vcp.normalImpulse + lambda, 0.0f);
					lambda = newImpulse - vcp.normalImpulse;
					vcp.normalImpulse = newImpulse;

					Vector2D P = lambda * normal;
					vA -= mA * P;
					wA -= iA * MathUtils.Cross(vcp.rA, P);
					vB += mB * P;
					wB += iB * MathUtils.Cross(vcp.rB, P);
					vc.points[0] = vcp;
				}
				else
				{
					// Any point count other than one goes to the block solver.
					SolveBlock(ref vc, normal, mA, iA, mB, iB, ref vA, ref wA, ref vB, ref wB);
				}

				m_velocities[indexA].v = vA;
				m_velocities[indexA].w = wA;
				m_velocities[indexB].v = vB;
				m_velocities[indexB].w = wB;
			}
		}

		/// <summary>
		/// Solves both normal impulses together as a linear complementarity problem, trying the
		/// four cases (both active, only one, none) in turn.
		/// </summary>
		private static void SolveBlock(ref ContactVelocityConstraint vc, Vector2D normal, float mA, float iA, float mB, float iB,
			ref Vector2D vA, ref float wA, ref Vector2D vB, ref float wB)
		{
			VelocityConstraintPoint cp1 = vc.points[0];
			VelocityConstraintPoint cp2 = vc.points[1];

			Vector2D a = new Vector2D(cp1.normalImpulse, cp2.normalImpulse);

			Vector2D dv1 = vB + MathUtils.Cross(wB, cp1.rB) - vA - MathUtils.Cross(wA, cp1.rA);
			Vector2D dv2 = vB + MathUtils.Cross(wB, cp2.rB) - vA - MathUtils.Cross(wA, cp2.rA);
			float vn1 = MathUtils.Dot(dv1, normal);
			float vn2 = MathUtils.Dot(dv2, normal);

			// b is the current normal velocity minus the bias minus K times the accumulated
			// impulses. Solving K x = -b therefore yields new totals rather than increments.
			Vector2D b = new Vector2D(vn1 - cp1.velocityBias, vn2 - cp2.velocityBias);
			b -= Mat22.Mul(vc.K, a);

			Vector2D x;
			for (;;)
			{
				// Case 1: both points active.
				x = -Mat22.Mul(vc.normalMass, b);
				if (x.X >= 0.0f && x.Y >= 0.0f)
				{
					break;
				}
				// Case 2: only the first.
				x = new Vector2D(-cp1.normalMass * b.X, 0.0f);
				// This is point 2's normal velocity when only point 1 pushes. The case holds only
				// if point 2 is not approaching and point 1's impulse is non-negative.
				vn2 = vc.K.ex.Y * x.X + b.Y;
				if (x.X >= 0.0f && vn2 >= 0.0f)
				{
					break;
				}
				// Case 3: only the second.
				x = new Vector2D(0.0f, -cp2.normalMass * b.Y);
				vn1 = vc.K.ey.X * x.Y + b.X;
				if (x.Y >= 0.0f && vn1 >= 0.0f)
				{
					break;
				}
				// Case 4: neither.
				x = Vector2D.Zero;
				vn1 = b.X;
				vn2 = b.Y;
				if (vn1 >= 0.0f && vn2 >= 0.0f)
				{
					break;
				}
				// No solution: keep the impulses as they are.
				return;
			}

			// Only the difference from the old totals is applied, because the old impulses are
			// already in the velocities.
			Vector2D d = x - a;
			Vector2D P1 = d.X * normal;
			Vector2D P2 = d.Y * normal;
			vA -= mA * (P1 + P2);
			wA -= iA * (MathUtils.Cross(cp1.rA, P1) + MathUtils.Cross(cp2.rA, P2));
			vB += mB * (P1 + P2);
			wB += iB * (MathUtils.Cross(cp1.rB, P1) + MathUtils.Cross(cp2.rB, P2));

			cp1.normalImpulse = x.X;
			cp2.normalImpulse = x.Y;
			vc.points[0] = cp1;
			vc.points[1] = cp2;
		}

		/// <summary> Writes the impulses back to the manifolds for the next step's warm start. </summary>
		public void StoreImpulses()
		{
			// Only vc.pointCount points are written. A pair reduced to one point leaves its second
			// manifold point's impulses unchanged.
			for (int i = 0; i < m_count; ++i)
			{
				ref ContactVelocityConstraint vc = ref m_velocityConstraints[i];
				Contact contact = m_contacts[vc.contactIndex];
				for (int j = 0; j < vc.pointCount; ++j)
				{
					ManifoldPoint mp = contact.m_manifold.Points[j];
					mp.NormalImpulse = vc.points[j].normalImpulse;
					mp.TangentImpulse = vc.points[j].tangentImpulse;
					contact.m_manifold.Points[j] = mp;
				}
			}
		}

		/// <summary> True when the remaining overlap is within tolerance. </summary>
		public bool SolvePositionConstraints()
		{
			// The tracker starts at zero, so separated points never raise it. It ends as the
			// deepest overlap seen before each point's correction.
			float minSeparation = 0.0f;

			for (int i = 0; i < m_count; ++i)
			{
				ref ContactPositionConstraint pc = ref m_positionConstraints[i];
				int indexA = pc.indexA;
				int indexB = pc.indexB;
				Vector2D localCenterA = pc.localCenterA;
				Vector2D localCenterB = pc.localCenterB;
				float mA = pc.invMassA, iA = pc.invIA, mB = pc.invMassB, iB = pc.invIB;

				Vector2D cA = m_positions[indexA].c;
				float aA = m_positions[indexA].a;
				Vector2D cB = m_positions[indexB].c;
				float aB = m_positions[indexB].a;

				for (int j = 0; j < pc.pointCount; ++j)
				{
					// The transforms are rebuilt for every point because the previous point's
					// correction has already moved cA, aA, cB and aB.
					Transform2D xfA, xfB;
					xfA.Q = new Rotation2D(aA);
					xfB.Q = new Rotation2D(aB);
					xfA.P = cA - MathUtils.Mul(xfA.Q, localCenterA);
					xfB.P = cB - MathUtils.Mul(xfB.Q, localCenterB);

					GetPositionSolverManifold(ref pc, ref xfA, ref xfB, j, out Vector2D normal, out Vector2D point, out float separation);

					Vector2D rA = point - cA;
					Vector2D rB = point - cB;
					minSeparation = System.Math.Min(minSeparation, separation);

					// Only overlap deeper than LinearSlop gives a negative C. Positive values are
					// clamped to 0, so the solver never pulls bodies together, and each correction
					// is capped at MaxLinearCorrection. A separation of exactly -LinearSlop gives
					// C = 0.
					float C = MathUtils.Clamp(Settings.Baumgarte * (separation + Settings.LinearSlop), -Settings.MaxLinearCorrection, 0.0f);
					float rnA = MathUtils.Cross(rA, normal);
					float rnB = MathUtils.Cross(rB, normal);
					float K = mA + mB + iA * rnA * rnA + iB * rnB * rnB;
					// For an overlap, C is negative and the impulse is positive, pushing A back
					// along the normal and B forward. It changes positions directly, not
					// velocities.
					float impulse = K > 0.0f ? -C / K : 0.0f;

					Vector2D P = impulse * normal;
					cA -= mA * P;
					aA -= iA * MathUtils.Cross(rA, P);
					cB += mB * P;
					aB += iB * MathUtils.Cross(rB, P);
				}

				m_positions[indexA].c = cA;
				m_positions[indexA].a = aA;
				m_positions[indexB].c = cB;
				m_positions[indexB].a = aB;
			}

			// Returns true only if no point overlapped by more than three LinearSlop before its
			// correction in this pass.
			return minSeparation >= -3.0f * Settings.LinearSlop;
		}

		private static void GetPositionSolverManifold(ref ContactPositionConstraint pc, ref Transform2D xfA, ref Transform2D xfB, int index,
			out Vector2D normal, out Vector2D point, out float separation)
		{
			// Circles uses localPoint on A and localPoints[0] on B whatever the index, and it
			// places the point halfway between them. FaceA measures a point on B against A's face
			// plane, while the default case measures a point on A against B's face.
			switch (pc.type)
			{
				case ManifoldType.Circles:
				{
					Vector2D pointA = MathUtils.Mul(xfA, pc.localPoint);
					Vector2D pointB = MathUtils.Mul(xfB, pc.localPoints[0]);
					normal = pointB - pointA;
					MathUtils.Normalize(ref normal);
					point = 0.5f * (pointA + pointB);
					separation = MathUtils.Dot(pointB - pointA, normal) - pc.radiusA - pc.radiusB;
					break;
				}
				case ManifoldType.FaceA:
				{
					normal = MathUtils.Mul(xfA.Q, pc.localNormal);
					Vector2D planePoint = MathUtils.Mul(xfA, pc.localPoint);
					Vector2D clipPoint = MathUtils.Mul(xfB, pc.localPoints[index]);
					separation = MathUtils.Dot(clipPoint - planePoint, normal) - pc.radiusA - pc.radiusB;
					point = clipPoint;
					break;
				}
				default:
				{
					normal = MathUtils.Mul(xfB.Q, pc.localNormal);
					Vector2D planePoint = MathUtils.Mul(xfB, pc.localPoint);
					Vector2D clipPoint = MathUtils.Mul(xfA, pc.localPoints[index]);
					separation = MathUtils.Dot(clipPoint - planePoint, normal) - pc.radiusA - pc.radiusB;
					point = clipPoint;
					// Keep the normal pointing from A to B.
					normal = -normal;
					break;
				}
			}
		}
	}
}
