using Evtero.Physics.Common;

namespace Evtero.Physics.Collision.Shapes
{
	/// <summary>
	/// A free-form line of segments; each segment is one child and collides as an edge. A loop
	/// repeats its first point at the end, so it closes.
	/// </summary>
	public class ChainShape : Shape
	{
		public Vector2D[] Vertices;
		public int Count;
		public Vector2D PrevVertex;
		public Vector2D NextVertex;
		public bool HasPrevVertex;
		public bool HasNextVertex;

		public ChainShape() : base(ShapeType.Chain, Settings.PolygonRadius)
		{
		}

		/// <summary> A closed chain; needs at least three points. </summary>
		public void CreateLoop(Vector2D[] vertices, int count)
		{
			if (count < 3)
			{
				throw new System.ArgumentException("A loop needs at least three vertices.", nameof(count));
			}
			Count = count + 1;
			Vertices = new Vector2D[Count];
			System.Array.Copy(vertices, Vertices, count);
			Vertices[count] = Vertices[0];
			PrevVertex = Vertices[Count - 2];
			NextVertex = Vertices[1];
			HasPrevVertex = true;
			HasNextVertex = true;
		}

		/// <summary> An open chain; needs at least two points. </summary>
		public void CreateChain(Vector2D[] vertices, int count)
		{
			if (count < 2)
			{
				throw new System.ArgumentException("A chain needs at least two vertices.", nameof(count));
			}
			Count = count;
			Vertices = new Vector2D[count];
			System.Array.Copy(vertices, Vertices, count);
			HasPrevVertex = false;
			HasNextVertex = false;
		}

		public override Shape Clone()
		{
			var clone = new ChainShape
			{
				Radius = Radius,
				Count = Count,
				Vertices = (Vector2D[])Vertices?.Clone(),
				PrevVertex = PrevVertex, NextVertex = NextVertex,
				HasPrevVertex = HasPrevVertex, HasNextVertex = HasNextVertex
			};
			return clone;
		}

		public override int GetChildCount() { return Count - 1; }

		/// <summary> Fills edge with segment index and its neighbours' ends. </summary>
		public void GetChildEdge(EdgeShape edge, int index)
		{
			edge.Radius = Radius;
			edge.Vertex1 = Vertices[index];
			edge.Vertex2 = Vertices[index + 1];

			if (index > 0)
			{
				edge.Vertex0 = Vertices[index - 1];
				edge.HasVertex0 = true;
			}
			else
			{
				edge.Vertex0 = PrevVertex;
				edge.HasVertex0 = HasPrevVertex;
			}

			if (index < Count - 2)
			{
				edge.Vertex3 = Vertices[index + 2];
				edge.HasVertex3 = true;
			}
			else
			{
				edge.Vertex3 = NextVertex;
				edge.HasVertex3 = HasNextVertex;
			}
		}

		public override void ComputeAABB(out AABB aabb, ref Transform2D xf, int childIndex)
		{
			int i2 = childIndex + 1 == Count ? 0 : childIndex + 1;
			Vector2D v1 = MathUtils.Mul(xf, Vertices[childIndex]);
			Vector2D v2 = MathUtils.Mul(xf, Vertices[i2]);
			aabb.LowerBound = MathUtils.Min(v1, v2);
			aabb.UpperBound = MathUtils.Max(v1, v2);
		}

		public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform2D xf, int childIndex)
		{
			int i2 = childIndex + 1 == Count ? 0 : childIndex + 1;
			return EdgeShape.RaySegment(out output, ref input, ref xf, Vertices[childIndex], Vertices[i2]);
		}

		public override void ComputeMass(out MassData massData, float density)
		{
			massData.Mass = 0.0f;
			massData.Center = Vector2D.Zero;
			massData.I = 0.0f;
		}
	}
}
