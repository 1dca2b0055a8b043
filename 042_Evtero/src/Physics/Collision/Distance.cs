using Evtero.Physics.Common;
using Evtero.Physics.Collision.Shapes;

namespace Evtero.Physics.Collision
{
	/// <summary>
	/// A convex shape as GJK sees it: its points and radius. Chains give the segment of one
	/// child. Pooled by the allocator, so Set overwrites everything.
	/// </summary>
	public class DistanceProxy
	{
		public readonly Vector2D[] Vertices = new Vector2D[Settings.MaxPolygonVertices];
		public int Count;
		public float Radius;

		public void Set(Shape shape, int index)
		{
			switch (shape.Type)
			{
				case ShapeType.Circle:
					Vertices[0] = ((CircleShape)shape).Position;
					Count = 1;
					break;
				case ShapeType.Polygon:
					var polygon = (PolygonShape)shape;
					System.Array.Copy(polygon.Vertices, Vertices, polygon.Count);
					Count = polygon.Count;
					break;
				case ShapeType.Chain:
					var chain = (ChainShape)shape;
					Vertices[0] = chain.Vertices[index];
					Vertices[1] = index + 1 < chain.Count ? chain.Vertices[index + 1] : chain.Vertices[0];
					Count = 2;
					break;
				case ShapeType.Edge:
					var edge = (EdgeShape)shape;
					Vertices[0] = edge.Vertex1;
					Vertices[1] = edge.Vertex2;
					Count = 2;
					break;
			}
			Radius = shape.Radius;
		}

		/// <summary> The index of the point farthest along d. </summary>
		public int GetSupport(Vector2D d)
		{
			int bestIndex = 0;
			float bestValue = MathUtils.Dot(Vertices[0], d);
			for (int i = 1; i < Count; ++i)
			{
				float value = MathUtils.Dot(Vertices[i], d);
				if (value > bestValue)
				{
					bestIndex = i;
					bestValue = value;
				}
			}
			return bestIndex;
		}
	}

	internal struct SimplexVertex
	{
		public Vector2D wA;
		public Vector2D wB;
		public Vector2D w;
		public float a;
		public int indexA;
		public int indexB;
	}

	/// <summary> Closest points of two proxies; Distance is between the surfaces once radii are applied. </summary>
	public struct DistanceOutput
	{
		public Vector2D PointA;
		public Vector2D PointB;
		public float Distance;
		public int Iterations;
	}

	/// <summary>
	/// The GJK simplex of up to three support points of the Minkowski difference B - A.
	/// Pooled by the allocator; Solve runs the whole search from scratch.
	/// </summary>
	public class Simplex
	{
		private const int MaxIterations = 20;

		private SimplexVertex _v1, _v2, _v3;
		private int _count;

		/// <summary>
		/// Closest points of the two proxies in the given poses. With useRadii the points are moved
		/// onto the rounded surfaces and the distance shrinks by both radii (zero when overlapping).
		/// </summary>
		public void Solve(DistanceProxy proxyA, ref Transform2D xfA, DistanceProxy proxyB, ref Transform2D xfB, bool useRadii, out DistanceOutput output)
		{
			_count = 1;
			_v1 = MakeVertex(proxyA, ref xfA, 0, proxyB, ref xfB, 0);

			var saveA = new int[3];
			var saveB = new int[3];
			int iter = 0;
			while (iter < MaxIterations)
			{
				int saveCount = _count;
				for (int i = 0; i < saveCount; ++i)
				{
					SimplexVertex v = Get(i);
					saveA[i] = v.indexA;
					saveB[i] = v.indexB;
				}

				if (_count == 2)
				{
					Solve2();
				}
				else if (_count == 3)
				{
					Solve3();
				}

				if (_count == 3)
				{
					// The origin is inside the triangle: the shapes overlap.
					break;
				}

				Vector2D d = GetSearchDirection();
				if (d.LengthSquared() < Settings.Epsilon * Settings.Epsilon)
				{
					break;
				}

				int indexA = proxyA.GetSupport(MathUtils.MulT(xfA.Q, -d));
				int indexB = proxyB.GetSupport(MathUtils.MulT(xfB.Q, d));
				++iter;

				bool duplicate = false;
				for (int i = 0; i < saveCount; ++i)
				{
					if (saveA[i] == indexA && saveB[i] == indexB)
					{
						duplicate = true;
						break;
					}
				}
				if (duplicate)
				{
					break;
				}

				Set(_count, MakeVertex(proxyA, ref xfA, indexA, proxyB, ref xfB, indexB));
				++_count;
			}

			GetWitnessPoints(out output.PointA, out output.PointB);
			output.Distance = Vector2D.Distance(output.PointA, output.PointB);
			output.Iterations = iter;

			if (useRadii)
			{
				float rA = proxyA.Radius;
				float rB = proxyB.Radius;
				if (output.Distance > rA + rB && output.Distance > Settings.Epsilon)
				{
					output.Distance -= rA + rB;
					Vector2D normal = output.PointB - output.PointA;
					MathUtils.Normalize(ref normal);
					output.PointA += rA * normal;
					output.PointB -= rB * normal;
				}
				else
				{
					Vector2D p = 0.5f * (output.PointA + output.PointB);
					output.PointA = p;
					output.PointB = p;
					output.Distance = 0.0f;
				}
			}
		}

		private static SimplexVertex MakeVertex(DistanceProxy proxyA, ref Transform2D xfA, int indexA, DistanceProxy proxyB, ref Transform2D xfB, int indexB)
		{
			SimplexVertex v;
			v.indexA = indexA;
			v.indexB = indexB;
			v.wA = MathUtils.Mul(xfA, proxyA.Vertices[indexA]);
			v.wB = MathUtils.Mul(xfB, proxyB.Vertices[indexB]);
			v.w = v.wB - v.wA;
			v.a = 1.0f;
			return v;
		}

		private SimplexVertex Get(int i) { return i == 0 ? _v1 : (i == 1 ? _v2 : _v3); }

		private void Set(int i, SimplexVertex v)
		{
			if (i == 0) _v1 = v; else if (i == 1) _v2 = v; else _v3 = v;
		}

		private Vector2D GetSearchDirection()
		{
			if (_count == 1)
			{
				return -_v1.w;
			}
			Vector2D e12 = _v2.w - _v1.w;
			float sgn = MathUtils.Cross(e12, -_v1.w);
			// The origin is left of e12 when sgn > 0.
			return sgn > 0.0f ? MathUtils.Cross(1.0f, e12) : MathUtils.Cross(e12, 1.0f);
		}

		private void GetWitnessPoints(out Vector2D pA, out Vector2D pB)
		{
			switch (_count)
			{
				case 1:
					pA = _v1.wA;
					pB = _v1.wB;
					break;
				case 2:
					pA = _v1.a * _v1.wA + _v2.a * _v2.wA;
					pB = _v1.a * _v1.wB + _v2.a * _v2.wB;
					break;
				default:
					pA = _v1.a * _v1.wA + _v2.a * _v2.wA + _v3.a * _v3.wA;
					pB = pA;
					break;
			}
		}

		/// <summary> Closest point of a segment to the origin, in barycentric weights. </summary>
		private void Solve2()
		{
			Vector2D w1 = _v1.w;
			Vector2D w2 = _v2.w;
			Vector2D e12 = w2 - w1;

			float d12_2 = -MathUtils.Dot(w1, e12);
			if (d12_2 <= 0.0f)
			{
				_v1.a = 1.0f;
				_count = 1;
				return;
			}
			float d12_1 = MathUtils.Dot(w2, e12);
			if (d12_1 <= 0.0f)
			{
				_v2.a = 1.0f;
				_count = 1;
				_v1 = _v2;
				return;
			}
			float inv = 1.0f / (d12_1 + d12_2);
			_v1.a = d12_1 * inv;
			_v2.a = d12_2 * inv;
			_count = 2;
		}

		/// <summary> Closest feature of a triangle to the origin, by its Voronoi regions. </summary>
		private void Solve3()
		{
			Vector2D w1 = _v1.w;
			Vector2D w2 = _v2.w;
			Vector2D w3 = _v3.w;

			Vector2D e12 = w2 - w1;
			float d12_1 = MathUtils.Dot(w2, e12);
			float d12_2 = -MathUtils.Dot(w1, e12);

			Vector2D e13 = w3 - w1;
			float d13_1 = MathUtils.Dot(w3, e13);
			float d13_2 = -MathUtils.Dot(w1, e13);

			Vector2D e23 = w3 - w2;
			float d23_1 = MathUtils.Dot(w3, e23);
			float d23_2 = -MathUtils.Dot(w2, e23);

			float n123 = MathUtils.Cross(e12, e13);
			float d123_1 = n123 * MathUtils.Cross(w2, w3);
			float d123_2 = n123 * MathUtils.Cross(w3, w1);
			float d123_3 = n123 * MathUtils.Cross(w1, w2);

			if (d12_2 <= 0.0f && d13_2 <= 0.0f)
			{
				_v1.a = 1.0f;
				_count = 1;
				return;
			}
			if (d12_1 > 0.0f && d12_2 > 0.0f && d123_3 <= 0.0f)
			{
				float inv = 1.0f / (d12_1 + d12_2);
				_v1.a = d12_1 * inv;
				_v2.a = d12_2 * inv;
				_count = 2;
				return;
			}
			if (d13_1 > 0.0f && d13_2 > 0.0f && d123_2 <= 0.0f)
			{
				float inv = 1.0f / (d13_1 + d13_2);
				_v1.a = d13_1 * inv;
				_v3.a = d13_2 * inv;
				_count = 2;
				_v2 = _v3;
				return;
			}
			if (d12_1 <= 0.0f && d23_2 <= 0.0f)
			{
				_v2.a = 1.0f;
				_count = 1;
				_v1 = _v2;
				return;
			}
			if (d13_1 <= 0.0f && d23_1 <= 0.0f)
			{
				_v3.a = 1.0f;
				_count = 1;
				_v1 = _v3;
				return;
			}
			if (d23_1 > 0.0f && d23_2 > 0.0f && d123_1 <= 0.0f)
			{
				float inv = 1.0f / (d23_1 + d23_2);
				_v2.a = d23_1 * inv;
				_v3.a = d23_2 * inv;
				_count = 2;
				_v1 = _v3;
				return;
			}
			float inv123 = 1.0f / (d123_1 + d123_2 + d123_3);
			_v1.a = d123_1 * inv123;
			_v2.a = d123_2 * inv123;
			_v3.a = d123_3 * inv123;
			_count = 3;
		}
	}
}
