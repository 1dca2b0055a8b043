using Evtero.Physics.Common;

namespace Evtero.Physics.Collision.Shapes
{
	/// <summary>
	/// The numbers are the order of the shape tables in scene data: circle, edge, polygon, chain.
	/// </summary>
	public enum ShapeType
	{
		Circle = 0,
		Edge = 1,
		Polygon = 2,
		Chain = 3,
		TypeCount = 4
	}

	/// <summary> Mass, centre of mass (relative to the shape's origin) and rotational inertia about the origin. </summary>
	public struct MassData
	{
		public float Mass;
		public Vector2D Center;
		public float I;
	}

	/// <summary>
	/// A collision shape. A fixture clones the shape it is given, so one shape object may serve
	/// many fixtures.
	/// </summary>
	public abstract class Shape
	{
		public readonly ShapeType Type;
		public float Radius;

		protected Shape(ShapeType type, float radius)
		{
			Type = type;
			Radius = radius;
		}

		public ShapeType GetShapeType() { return Type; }

		public abstract Shape Clone();

		/// <summary> How many children: one, except for chains, which have one a segment. </summary>
		public abstract int GetChildCount();

		public abstract void ComputeAABB(out AABB aabb, ref Transform2D xf, int childIndex);

		/// <summary> Casts a ray against one child; false when it misses or starts inside. </summary>
		public abstract bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform2D xf, int childIndex);

		public abstract void ComputeMass(out MassData massData, float density);
	}
}
