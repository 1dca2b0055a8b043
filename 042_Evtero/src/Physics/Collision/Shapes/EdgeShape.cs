using Evtero.Physics.Common;

namespace Evtero.Physics.Collision.Shapes
{
	/// <summary>
	/// A segment from Vertex1 to Vertex2. Vertex0 and Vertex3 are the neighbours' ends when the
	/// edge is part of a chain; they are kept for the data, the collision uses the segment itself.
	/// </summary>
	public class EdgeShape : Shape
	{
		public Vector2D Vertex1;
		public Vector2D Vertex2;
		public Vector2D Vertex0;
		public Vector2D Vertex3;
		public bool HasVertex0;
		public bool HasVertex3;

		public EdgeShape() : base(ShapeType.Edge, Settings.PolygonRadius)
		{
		}

		public void Set(Vector2D v1, Vector2D v2)
		{
			Vertex1 = v1;
			Vertex2 = v2;
			HasVertex0 = false;
			HasVertex3 = false;
		}

		public override Shape Clone()
		{
			return new EdgeShape
			{
				Radius = Radius,
				Vertex0 = Vertex0, Vertex1 = Vertex1, Vertex2 = Vertex2, Vertex3 = Vertex3,
				HasVertex0 = HasVertex0, HasVertex3 = HasVertex3
			};
		}

		public override int GetChildCount() { return 1; }

		public override void ComputeAABB(out AABB aabb, ref Transform2D xf, int childIndex)
		{
			Vector2D v1 = MathUtils.Mul(xf, Vertex1);
			Vector2D v2 = MathUtils.Mul(xf, Vertex2);
			Vector2D r = new Vector2D(Radius, Radius);
			aabb.LowerBound = MathUtils.Min(v1, v2) - r;
			aabb.UpperBound = MathUtils.Max(v1, v2) + r;
		}

		public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform2D xf, int childIndex)
		{
			return RaySegment(out output, ref input, ref xf, Vertex1, Vertex2);
		}

		/// <summary> A ray against the segment v1-v2 in the frame xf, from either side. </summary>
		internal static bool RaySegment(out RayCastOutput output, ref RayCastInput input, ref Transform2D xf, Vector2D v1, Vector2D v2)
		{
			output = default(RayCastOutput);
			Vector2D p1 = MathUtils.MulT(xf.Q, input.P1 - xf.P);
			Vector2D p2 = MathUtils.MulT(xf.Q, input.P2 - xf.P);
			Vector2D d = p2 - p1;

			Vector2D e = v2 - v1;
			Vector2D normal = new Vector2D(e.Y, -e.X);
			MathUtils.Normalize(ref normal);

			float numerator = MathUtils.Dot(normal, v1 - p1);
			float denominator = MathUtils.Dot(normal, d);
			if (denominator == 0.0f)
			{
				return false;
			}
			float t = numerator / denominator;
			if (t < 0.0f || input.MaxFraction < t)
			{
				return false;
			}
			Vector2D q = p1 + t * d;
			float rr = MathUtils.Dot(e, e);
			if (rr == 0.0f)
			{
				return false;
			}
			float s = MathUtils.Dot(q - v1, e) / rr;
			if (s < 0.0f || 1.0f < s)
			{
				return false;
			}
			output.Fraction = t;
			output.Normal = numerator > 0.0f ? -MathUtils.Mul(xf.Q, normal) : MathUtils.Mul(xf.Q, normal);
			return true;
		}

		/// <summary> Edges have no area, so no mass. </summary>
		public override void ComputeMass(out MassData massData, float density)
		{
			massData.Mass = 0.0f;
			massData.Center = 0.5f * (Vertex1 + Vertex2);
			massData.I = 0.0f;
		}
	}
}
