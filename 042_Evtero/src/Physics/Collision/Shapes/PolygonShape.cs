/*
 * Builds and queries a convex polygon. Set welds near points, wraps their hull counter-clockwise
 * from the right-most point and derives the edge normals and the centroid. SetAsBox fills the same
 * arrays directly. ComputeAABB, RayCast and ComputeMass read only the first Count entries of
 * Vertices and Normals, so those arrays and Count must stay in step. Fewer than three input,
 * welded or hull points fall back to a 2-by-2 box.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Collision.Shapes
{
	/// <summary>
	/// A convex polygon of at most Settings.MaxPolygonVertices points, counter-clockwise, with
	/// the outward normal of each edge. Set computes the convex hull of the points it is given.
	/// </summary>
	public class PolygonShape : Shape
	{
		public Vector2D Centroid;
		/// <summary>
		/// Fixed at MaxPolygonVertices; entries past Count hold whatever an earlier Set or SetAsBox
		/// left there.
		/// </summary>
		public readonly Vector2D[] Vertices = new Vector2D[Settings.MaxPolygonVertices];
		public readonly Vector2D[] Normals = new Vector2D[Settings.MaxPolygonVertices];
		public int Count;

		public PolygonShape() : base(ShapeType.Polygon, Settings.PolygonRadius)
		{
		}

		public override Shape Clone()
		{
			var clone = new PolygonShape { Radius = Radius, Centroid = Centroid, Count = Count };
			// Only the first Count entries are copied into the fresh arrays.
			System.Array.Copy(Vertices, clone.Vertices, Count);
			System.Array.Copy(Normals, clone.Normals, Count);
			return clone;
		}

		public override int GetChildCount() { return 1; }

		/// <summary> A box of the given half sizes around the origin. </summary>
		public void SetAsBox(float hx, float hy)
		{
			Count = 4;
			Vertices[0] = new Vector2D(-hx, -hy);
			Vertices[1] = new Vector2D(hx, -hy);
			Vertices[2] = new Vector2D(hx, hy);
			Vertices[3] = new Vector2D(-hx, hy);
			Normals[0] = new Vector2D(0.0f, -1.0f);
			Normals[1] = new Vector2D(1.0f, 0.0f);
			Normals[2] = new Vector2D(0.0f, 1.0f);
			Normals[3] = new Vector2D(-1.0f, 0.0f);
			Centroid = Vector2D.Zero;
		}

		/// <summary>
		/// Takes the convex hull of the first count points (3 to MaxPolygonVertices). Points closer
		/// than half a linear slop are merged; a degenerate set falls back to a box.
		/// </summary>
		public void Set(Vector2D[] vertices, int count)
		{
			if (count < 3)
			{
				SetAsBox(1.0f, 1.0f);
				return;
			}
			// Points beyond MaxPolygonVertices are dropped before welding and never reach the
			// hull.
			int n = System.Math.Min(count, Settings.MaxPolygonVertices);

			// Weld close points.
			var ps = new Vector2D[Settings.MaxPolygonVertices];
			int tempCount = 0;
			for (int i = 0; i < n; ++i)
			{
				Vector2D v = vertices[i];
				bool unique = true;
				for (int j = 0; j < tempCount; ++j)
				{
					// Squared distances are compared, so the threshold is (half LinearSlop)
					// squared; a point this close to one already kept is discarded.
					if (Vector2D.DistanceSquared(v, ps[j]) < (0.5f * Settings.LinearSlop) * (0.5f * Settings.LinearSlop))
					{
						unique = false;
						break;
					}
				}
				if (unique)
				{
					ps[tempCount++] = v;
				}
			}
			n = tempCount;
			if (n < 3)
			{
				SetAsBox(1.0f, 1.0f);
				return;
			}

			// Gift wrapping, from the right-most (then lowest) point.
			int i0 = 0;
			float x0 = ps[0].X;
			for (int i = 1; i < n; ++i)
			{
				float x = ps[i].X;
				// Ties on X take the lower Y, so the start is unique and always a hull point.
				if (x > x0 || (x == x0 && ps[i].Y < ps[i0].Y))
				{
					i0 = i;
					x0 = x;
				}
			}

			var hull = new int[Settings.MaxPolygonVertices];
			int m = 0;
			int ih = i0;
			for (;;)
			{
				hull[m] = ih;
				int ie = 0;
				for (int j = 1; j < n; ++j)
				{
					// The candidate starts at index 0 and is moved off the current hull point at
					// the first chance, so an edge never points from a point to itself.
					if (ie == ih)
					{
						ie = j;
						continue;
					}
					Vector2D r = ps[ie] - ps[hull[m]];
					Vector2D v = ps[j] - ps[hull[m]];
					// A negative cross means ps[j] is right of the candidate edge, so it becomes
					// the new candidate. From (1,0) with candidate (0,-1), the point (0,1) gives a
					// cross of -2 and wins, so the wrap turns counter-clockwise.
					float c = MathUtils.Cross(r, v);
					if (c < 0.0f)
					{
						ie = j;
					}
					// Collinear: take the farther point.
					if (c == 0.0f && v.LengthSquared() > r.LengthSquared())
					{
						ie = j;
					}
				}
				++m;
				ih = ie;
				// The wrap stops on returning to the start or when the hull reaches
				// MaxPolygonVertices points.
				if (ie == i0 || m == Settings.MaxPolygonVertices)
				{
					break;
				}
			}

			if (m < 3)
			{
				SetAsBox(1.0f, 1.0f);
				return;
			}

			Count = m;
			for (int i = 0; i < m; ++i)
			{
				Vertices[i] = ps[hull[i]];
			}
			for (int i = 0; i < m; ++i)
			{
				int i2 = i + 1 < m ? i + 1 : 0;
				Vector2D edge = Vertices[i2] - Vertices[i];
				// Rotating a counter-clockwise edge this way gives the outward normal. Edge (1,0)
				// gives (0,-1), as in SetAsBox.
				Vector2D normal = MathUtils.Cross(edge, 1.0f);
				MathUtils.Normalize(ref normal);
				Normals[i] = normal;
			}
			Centroid = ComputeCentroid(Vertices, m);
		}

		private static Vector2D ComputeCentroid(Vector2D[] vs, int count)
		{
			Vector2D c = Vector2D.Zero;
			float area = 0.0f;
			Vector2D pRef = vs[0];
			const float inv3 = 1.0f / 3.0f;
			for (int i = 0; i < count; ++i)
			{
				// Triangles are fanned from vs[0] and measured relative to it. p1 is therefore
				// zero, and the first and last triangles have zero area.
				Vector2D p1 = vs[0] - pRef;
				Vector2D p2 = vs[i] - pRef;
				Vector2D p3 = (i + 1 < count ? vs[i + 1] : vs[0]) - pRef;
				float triangleArea = 0.5f * MathUtils.Cross(p2 - p1, p3 - p1);
				area += triangleArea;
				c += triangleArea * inv3 * (p1 + p2 + p3);
			}
			// Area-weighted mean of the triangle centroids, shifted back by pRef.
			return c * (1.0f / area) + pRef;
		}

		public override void ComputeAABB(out AABB aabb, ref Transform2D xf, int childIndex)
		{
			Vector2D lower = MathUtils.Mul(xf, Vertices[0]);
			Vector2D upper = lower;
			for (int i = 1; i < Count; ++i)
			{
				Vector2D v = MathUtils.Mul(xf, Vertices[i]);
				lower = MathUtils.Min(lower, v);
				upper = MathUtils.Max(upper, v);
			}
			Vector2D r = new Vector2D(Radius, Radius);
			aabb.LowerBound = lower - r;
			aabb.UpperBound = upper + r;
		}

		public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform2D xf, int childIndex)
		{
			output = default(RayCastOutput);
			Vector2D p1 = MathUtils.MulT(xf.Q, input.P1 - xf.P);
			Vector2D p2 = MathUtils.MulT(xf.Q, input.P2 - xf.P);
			Vector2D d = p2 - p1;

			// [lower, upper] is the range of fractions lying inside every face's half-plane so
			// far. index remembers the face that last raised lower, which is the entry face.
			float lower = 0.0f, upper = input.MaxFraction;
			int index = -1;
			for (int i = 0; i < Count; ++i)
			{
				// p = p1 + a * d; dot(normal, p - v) = 0
				float numerator = MathUtils.Dot(Normals[i], Vertices[i] - p1);
				float denominator = MathUtils.Dot(Normals[i], d);
				if (denominator == 0.0f)
				{
					// A ray parallel to a face and outside it can never enter.
					if (numerator < 0.0f)
					{
						return false;
					}
				}
				else if (denominator < 0.0f && numerator < lower * denominator)
				{
					// A negative denominator means the ray enters this half-plane. The test
					// multiplies, because dividing by a negative value would flip the inequality.
					lower = numerator / denominator;
					index = i;
				}
				else if (denominator > 0.0f && numerator < upper * denominator)
				{
					upper = numerator / denominator;
				}
				if (upper < lower)
				{
					return false;
				}
			}
			// index stays -1 when P1 starts inside every face, and then no hit is reported.
			if (index >= 0)
			{
				output.Fraction = lower;
				output.Normal = MathUtils.Mul(xf.Q, Normals[index]);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sums the triangles fanned from a reference point inside the polygon; the skin radius
		/// is left out of the mass.
		/// </summary>
		public override void ComputeMass(out MassData massData, float density)
		{
			Vector2D center = Vector2D.Zero;
			float area = 0.0f;
			float I = 0.0f;
			Vector2D s = Vector2D.Zero;
			for (int i = 0; i < Count; ++i)
			{
				s += Vertices[i];
			}
			// The vertex average lies inside a convex polygon, so it serves as the apex of the
			// triangle fan.
			s *= 1.0f / Count;

			const float kInv3 = 1.0f / 3.0f;
			for (int i = 0; i < Count; ++i)
			{
				Vector2D e1 = Vertices[i] - s;
				Vector2D e2 = (i + 1 < Count ? Vertices[i + 1] : Vertices[0]) - s;
				float D = MathUtils.Cross(e1, e2);
				float triangleArea = 0.5f * D;
				area += triangleArea;
				center += triangleArea * kInv3 * (e1 + e2);
				// Sums of squared and cross coordinate products for the triangle s, e1, e2; with
				// D/12 they give its second moment about s.
				float intx2 = e1.X * e1.X + e2.X * e1.X + e2.X * e2.X;
				float inty2 = e1.Y * e1.Y + e2.Y * e1.Y + e2.Y * e2.Y;
				I += (0.25f * kInv3 * D) * (intx2 + inty2);
			}

			massData.Mass = density * area;
			center *= 1.0f / area;
			// center was measured from s, so s is added back to give the local centroid.
			massData.Center = center + s;
			// Inertia about the centroid, then moved to the origin.
			massData.I = density * I + massData.Mass * (MathUtils.Dot(massData.Center, massData.Center) - MathUtils.Dot(center, center));
		}
	}
}
