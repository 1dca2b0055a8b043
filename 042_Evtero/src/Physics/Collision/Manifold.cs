using Evtero.Physics.Common;

namespace Evtero.Physics.Collision
{
	public enum ContactFeatureType : byte
	{
		Vertex = 0,
		Face = 1
	}

	/// <summary>
	/// Names the features that meet at a contact point, so the point can be matched from one step
	/// to the next and its impulses reused.
	/// </summary>
	public struct ContactFeature
	{
		public byte IndexA;
		public byte IndexB;
		public byte TypeA;
		public byte TypeB;

		/// <summary> The four bytes as one key. </summary>
		public uint Key
		{
			get { return (uint)(IndexA | (IndexB << 8) | (TypeA << 16) | (TypeB << 24)); }
		}

		public void Swap()
		{
			byte index = IndexA;
			IndexA = IndexB;
			IndexB = index;
			byte type = TypeA;
			TypeA = TypeB;
			TypeB = type;
		}
	}

	/// <summary>
	/// A contact point in the local frame of the manifold's reference, with the impulses it
	/// carried last step (used for warm starting).
	/// </summary>
	public struct ManifoldPoint
	{
		public Vector2D LocalPoint;
		public float NormalImpulse;
		public float TangentImpulse;
		public ContactFeature Id;
	}

	public enum ManifoldType
	{
		Circles,
		FaceA,
		FaceB
	}

	/// <summary>
	/// The touching points of two shapes. For Circles, LocalPoint is the centre of circle A; for
	/// FaceA it is on A's reference face with LocalNormal A's face normal; FaceB is the same on B.
	/// </summary>
	public struct Manifold
	{
		public Array2OfManifoldPoint Points;
		public Vector2D LocalNormal;
		public Vector2D LocalPoint;
		public ManifoldType Type;
		public int PointCount;
	}

	/// <summary>
	/// A manifold in world coordinates: the normal from A to B, the contact points halfway
	/// between the two surfaces, and how far they overlap (negative) or stand apart.
	/// </summary>
	internal struct WorldManifold
	{
		public Vector2D Normal;
		public Array2<Vector2D> Points;
		public Array2<float> Separations;

		public void Initialize(ref Manifold manifold, ref Transform2D xfA, float radiusA, ref Transform2D xfB, float radiusB)
		{
			if (manifold.PointCount == 0)
			{
				return;
			}

			switch (manifold.Type)
			{
				case ManifoldType.Circles:
				{
					Normal = new Vector2D(1.0f, 0.0f);
					Vector2D pointA = MathUtils.Mul(xfA, manifold.LocalPoint);
					Vector2D pointB = MathUtils.Mul(xfB, manifold.Points.Item0.LocalPoint);
					if (Vector2D.DistanceSquared(pointA, pointB) > Settings.Epsilon * Settings.Epsilon)
					{
						Normal = pointB - pointA;
						MathUtils.Normalize(ref Normal);
					}
					Vector2D cA = pointA + radiusA * Normal;
					Vector2D cB = pointB - radiusB * Normal;
					Points[0] = 0.5f * (cA + cB);
					Separations[0] = MathUtils.Dot(cB - cA, Normal);
					break;
				}
				case ManifoldType.FaceA:
				{
					Normal = MathUtils.Mul(xfA.Q, manifold.LocalNormal);
					Vector2D planePoint = MathUtils.Mul(xfA, manifold.LocalPoint);
					for (int i = 0; i < manifold.PointCount; ++i)
					{
						Vector2D clipPoint = MathUtils.Mul(xfB, manifold.Points[i].LocalPoint);
						Vector2D cA = clipPoint + (radiusA - MathUtils.Dot(clipPoint - planePoint, Normal)) * Normal;
						Vector2D cB = clipPoint - radiusB * Normal;
						Points[i] = 0.5f * (cA + cB);
						Separations[i] = MathUtils.Dot(cB - cA, Normal);
					}
					break;
				}
				case ManifoldType.FaceB:
				{
					Normal = MathUtils.Mul(xfB.Q, manifold.LocalNormal);
					Vector2D planePoint = MathUtils.Mul(xfB, manifold.LocalPoint);
					for (int i = 0; i < manifold.PointCount; ++i)
					{
						Vector2D clipPoint = MathUtils.Mul(xfA, manifold.Points[i].LocalPoint);
						Vector2D cB = clipPoint + (radiusB - MathUtils.Dot(clipPoint - planePoint, Normal)) * Normal;
						Vector2D cA = clipPoint - radiusA * Normal;
						Points[i] = 0.5f * (cA + cB);
						Separations[i] = MathUtils.Dot(cA - cB, Normal);
					}
					// Keep the normal pointing from A to B.
					Normal = -Normal;
					break;
				}
			}
		}
	}

	/// <summary> A point of a clipped segment, with the features it came from. </summary>
	public struct ClipVertex
	{
		public Vector2D V;
		public ContactFeature Id;
	}

	/// <summary> A ray from P1 towards P2, up to MaxFraction of the way. </summary>
	public struct RayCastInput
	{
		public Vector2D P1;
		public Vector2D P2;
		public float MaxFraction;
	}

	/// <summary> Where a ray hit: P1 + Fraction * (P2 - P1), with the surface normal there. </summary>
	public struct RayCastOutput
	{
		public Vector2D Normal;
		public float Fraction;
	}

	/// <summary> An axis-aligned bounding box. </summary>
	public struct AABB
	{
		public Vector2D LowerBound;
		public Vector2D UpperBound;

		public Vector2D GetCenter() { return 0.5f * (LowerBound + UpperBound); }

		public Vector2D GetExtents() { return 0.5f * (UpperBound - LowerBound); }

		public float GetPerimeter()
		{
			return 2.0f * ((UpperBound.X - LowerBound.X) + (UpperBound.Y - LowerBound.Y));
		}

		public void Combine(ref AABB a, ref AABB b)
		{
			LowerBound = MathUtils.Min(a.LowerBound, b.LowerBound);
			UpperBound = MathUtils.Max(a.UpperBound, b.UpperBound);
		}

		public bool Contains(ref AABB aabb)
		{
			return LowerBound.X <= aabb.LowerBound.X && LowerBound.Y <= aabb.LowerBound.Y
				&& aabb.UpperBound.X <= UpperBound.X && aabb.UpperBound.Y <= UpperBound.Y;
		}

		public static bool TestOverlap(ref AABB a, ref AABB b)
		{
			if (b.LowerBound.X - a.UpperBound.X > 0.0f || b.LowerBound.Y - a.UpperBound.Y > 0.0f)
			{
				return false;
			}
			if (a.LowerBound.X - b.UpperBound.X > 0.0f || a.LowerBound.Y - b.UpperBound.Y > 0.0f)
			{
				return false;
			}
			return true;
		}
	}
}
