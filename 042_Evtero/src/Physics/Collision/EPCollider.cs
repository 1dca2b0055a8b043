using Evtero.Physics.Collision.Shapes;
using Evtero.Physics.Common;

namespace Evtero.Physics.Collision
{
	/// <summary>
	/// Collides an edge with a polygon by treating the edge as a two-sided polygon of two
	/// vertices with its skin radius, so the polygon routine's separating axes and clipping
	/// apply. Pooled by the allocator; it keeps that polygon between uses.
	/// </summary>
	public class EPCollider
	{
		private readonly PolygonShape _edgePolygon = new PolygonShape();

		public void Collide(Allocator allocator, ref Manifold manifold, EdgeShape edgeA, ref Transform2D xfA, PolygonShape polygonB, ref Transform2D xfB)
		{
			Vector2D v1 = edgeA.Vertex1;
			Vector2D v2 = edgeA.Vertex2;
			Vector2D normal = MathUtils.Cross(v2 - v1, 1.0f);
			MathUtils.Normalize(ref normal);

			_edgePolygon.Count = 2;
			_edgePolygon.Vertices[0] = v1;
			_edgePolygon.Vertices[1] = v2;
			_edgePolygon.Normals[0] = normal;
			_edgePolygon.Normals[1] = -normal;
			_edgePolygon.Centroid = 0.5f * (v1 + v2);
			_edgePolygon.Radius = edgeA.Radius;

			Physics.CollidePolygons(allocator, ref manifold, _edgePolygon, ref xfA, polygonB, ref xfB);
		}
	}
}
