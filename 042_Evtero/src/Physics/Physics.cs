/*
 * Builds contact manifolds for pairs of convex shapes at given poses, plus a plain overlap test.
 * The Collide routines defined here first set PointCount to 0, so a pair that does not touch
 * leaves an empty manifold. Contact data is kept in body-local frames: the manifold's point and
 * normal are in the first shape's frame, and each contact point is in the second shape's frame.
 * CollidePolygons chains the private helpers: FindMaxSeparation runs once per polygon, then
 * FindIncidentEdge runs, then ClipSegmentToLine runs twice. The edge–polygon case and TestOverlap
 * borrow pooled working objects from the Allocator and hand them back before returning.
 */
using Evtero.Physics.Collision;
using Evtero.Physics.Collision.Shapes;
using Evtero.Physics.Common;

namespace Evtero.Physics
{
	/// <summary>
	/// The narrow phase: each Collide routine fills a manifold for one pair of shapes in their
	/// poses, with no points when they do not touch.
	/// </summary>
	public static class Physics
	{
		public static void CollideCircles(ref Manifold manifold, CircleShape circleA, ref Transform2D xfA, CircleShape circleB, ref Transform2D xfB)
		{
			manifold.PointCount = 0;

			Vector2D pA = MathUtils.Mul(xfA, circleA.Position);
			Vector2D pB = MathUtils.Mul(xfB, circleB.Position);
			Vector2D d = pB - pA;
			float radius = circleA.Radius + circleB.Radius;
			// Comparing squared lengths avoids a square root. For example, radii 1 and 2 with
			// centres 3.5 apart give 12.25 > 9, so there is no contact.
			if (MathUtils.Dot(d, d) > radius * radius)
			{
				return;
			}

			// For the Circles type, only the two local centres are stored and the normal is left
			// zero.
			manifold.Type = ManifoldType.Circles;
			manifold.LocalPoint = circleA.Position;
			manifold.LocalNormal = Vector2D.Zero;
			manifold.PointCount = 1;
			ManifoldPoint mp = default(ManifoldPoint);
			mp.LocalPoint = circleB.Position;
			manifold.Points[0] = mp;
		}

		public static void CollidePolygonAndCircle(ref Manifold manifold, PolygonShape polygonA, ref Transform2D xfA, CircleShape circleB, ref Transform2D xfB)
		{
			manifold.PointCount = 0;

			// The circle's centre in the polygon's frame.
			Vector2D c = MathUtils.Mul(xfB, circleB.Position);
			// MulT applies the inverse of xfA, so the polygon's local vertices and normals can be
			// used without transforming them.
			Vector2D cLocal = MathUtils.MulT(xfA, c);

			int normalIndex = 0;
			float separation = float.MinValue;
			float radius = polygonA.Radius + circleB.Radius;
			int vertexCount = polygonA.Count;
			Vector2D[] vertices = polygonA.Vertices;
			Vector2D[] normals = polygonA.Normals;

			// This finds the face whose plane the centre is farthest in front of. Any face farther
			// than the combined radius is a separating axis, so the method returns early.
			for (int i = 0; i < vertexCount; ++i)
			{
				float s = MathUtils.Dot(normals[i], cLocal - vertices[i]);
				if (s > radius)
				{
					return;
				}
				if (s > separation)
				{
					separation = s;
					normalIndex = i;
				}
			}

			int vertIndex1 = normalIndex;
			// The edge's second vertex wraps to the first vertex. With 4 vertices, edge 3 runs
			// from vertex 3 to vertex 0.
			int vertIndex2 = vertIndex1 + 1 < vertexCount ? vertIndex1 + 1 : 0;
			Vector2D v1 = vertices[vertIndex1];
			Vector2D v2 = vertices[vertIndex2];

			ManifoldPoint mp = default(ManifoldPoint);
			mp.LocalPoint = circleB.Position;

			// A separation below epsilon means the centre is on or behind every face plane. The
			// best face's normal and midpoint are used directly.
			if (separation < Settings.Epsilon)
			{
				// The centre is inside the polygon.
				manifold.PointCount = 1;
				manifold.Type = ManifoldType.FaceA;
				manifold.LocalNormal = normals[normalIndex];
				manifold.LocalPoint = 0.5f * (v1 + v2);
				manifold.Points[0] = mp;
				return;
			}

			// u1 and u2 project the centre onto the edge from each end. If u1 <= 0, the centre
			// lies beyond v1, so the nearest feature is vertex v1 and the normal points from v1
			// toward the centre.
			float u1 = MathUtils.Dot(cLocal - v1, v2 - v1);
			float u2 = MathUtils.Dot(cLocal - v2, v1 - v2);
			if (u1 <= 0.0f)
			{
				if (Vector2D.DistanceSquared(cLocal, v1) > radius * radius)
				{
					return;
				}
				manifold.PointCount = 1;
				manifold.Type = ManifoldType.FaceA;
				Vector2D n = cLocal - v1;
				MathUtils.Normalize(ref n);
				manifold.LocalNormal = n;
				manifold.LocalPoint = v1;
			}
			else if (u2 <= 0.0f)
			{
				if (Vector2D.DistanceSquared(cLocal, v2) > radius * radius)
				{
					return;
				}
				manifold.PointCount = 1;
				manifold.Type = ManifoldType.FaceA;
				Vector2D n = cLocal - v2;
				MathUtils.Normalize(ref n);
				manifold.LocalNormal = n;
				manifold.LocalPoint = v2;
			}
			else
			{
				// Here the centre projects inside the edge, so the depth is measured along the
				// face normal from the face midpoint.
				Vector2D faceCenter = 0.5f * (v1 + v2);
				float s = MathUtils.Dot(cLocal - faceCenter, normals[vertIndex1]);
				if (s > radius)
				{
					return;
				}
				manifold.PointCount = 1;
				manifold.Type = ManifoldType.FaceA;
				manifold.LocalNormal = normals[vertIndex1];
				manifold.LocalPoint = faceCenter;
			}
			// Each branch that falls through stores the same point: the circle's centre in its own
			// frame.
			manifold.Points[0] = mp;
		}

		/// <summary>
		/// Separating-axis test over both polygons' normals, then the incident edge is clipped
		/// against the reference face's side planes.
		/// </summary>
		public static void CollidePolygons(Allocator allocator, ref Manifold manifold, PolygonShape polyA, ref Transform2D xfA, PolygonShape polyB, ref Transform2D xfB)
		{
			manifold.PointCount = 0;
			float totalRadius = polyA.Radius + polyB.Radius;

			// This is a separating-axis test on A's normals and then on B's. B's test only runs
			// when A's did not already separate the polygons.
			float separationA = FindMaxSeparation(out int edgeA, polyA, ref xfA, polyB, ref xfB);
			if (separationA > totalRadius)
			{
				return;
			}
			float separationB = FindMaxSeparation(out int edgeB, polyB, ref xfB, polyA, ref xfA);
			if (separationB > totalRadius)
			{
				return;
			}

			PolygonShape poly1, poly2;
			Transform2D xf1, xf2;
			int edge1;
			bool flip;
			const float tol = 0.1f * Settings.LinearSlop;

			// The tolerance favours A as the reference polygon. B is chosen only when its
			// separation beats A's by more than 0.1 × LinearSlop.
			if (separationB > separationA + tol)
			{
				poly1 = polyB;
				poly2 = polyA;
				xf1 = xfB;
				xf2 = xfA;
				edge1 = edgeB;
				manifold.Type = ManifoldType.FaceB;
				flip = true;
			}
			else
			{
				poly1 = polyA;
				poly2 = polyB;
				xf1 = xfA;
				xf2 = xfB;
				edge1 = edgeA;
				manifold.Type = ManifoldType.FaceA;
				flip = false;
			}

			FindIncidentEdge(out ClipVertex incident0, out ClipVertex incident1, poly1, ref xf1, edge1, poly2, ref xf2);

			int count1 = poly1.Count;
			int iv1 = edge1;
			int iv2 = edge1 + 1 < count1 ? edge1 + 1 : 0;
			Vector2D v11 = poly1.Vertices[iv1];
			Vector2D v12 = poly1.Vertices[iv2];

			Vector2D localTangent = v12 - v11;
			MathUtils.Normalize(ref localTangent);
			Vector2D localNormal = MathUtils.Cross(localTangent, 1.0f);
			Vector2D planePoint = 0.5f * (v11 + v12);

			Vector2D tangent = MathUtils.Mul(xf1.Q, localTangent);
			Vector2D normal = MathUtils.Cross(tangent, 1.0f);

			v11 = MathUtils.Mul(xf1, v11);
			v12 = MathUtils.Mul(xf1, v12);

			// frontOffset places the reference face plane. The two side offsets place planes
			// through the edge's ends, facing out along ∓tangent and widened by the total radius.
			float frontOffset = MathUtils.Dot(normal, v11);
			float sideOffset1 = -MathUtils.Dot(tangent, v11) + totalRadius;
			float sideOffset2 = MathUtils.Dot(tangent, v12) + totalRadius;

			// The incident edge is clipped to the reference edge's extent. If fewer than two
			// points survive either clip, no manifold is written.
			if (ClipSegmentToLine(out ClipVertex clip0, out ClipVertex clip1, incident0, incident1, -tangent, sideOffset1, iv1) < 2)
			{
				return;
			}
			if (ClipSegmentToLine(out ClipVertex clipPoint0, out ClipVertex clipPoint1, clip0, clip1, tangent, sideOffset2, iv2) < 2)
			{
				return;
			}

			manifold.LocalNormal = localNormal;
			manifold.LocalPoint = planePoint;

			int pointCount = 0;
			// Only clipped points within totalRadius of the reference face are kept. Each is
			// stored in poly2's frame through MulT(xf2).
			for (int i = 0; i < Settings.MaxManifoldPoints; ++i)
			{
				ClipVertex cv = i == 0 ? clipPoint0 : clipPoint1;
				float separation = MathUtils.Dot(normal, cv.V) - frontOffset;
				if (separation <= totalRadius)
				{
					ManifoldPoint cp = default(ManifoldPoint);
					cp.LocalPoint = MathUtils.MulT(xf2, cv.V);
					cp.Id = cv.Id;
					if (flip)
					{
						// When B was the reference polygon, the feature pair is swapped so the Id
						// still reads A first, then B.
						cp.Id.Swap();
					}
					manifold.Points[pointCount] = cp;
					++pointCount;
				}
			}
			manifold.PointCount = pointCount;
		}

		/// <summary>
		/// An edge against a circle: the closest point of the segment decides whether the circle
		/// touches one of its ends (a circles manifold) or its face.
		/// </summary>
		public static void CollideEdgeAndCircle(ref Manifold manifold, EdgeShape edgeA, ref Transform2D xfA, CircleShape circleB, ref Transform2D xfB)
		{
			manifold.PointCount = 0;

			Vector2D q = MathUtils.MulT(xfA, MathUtils.Mul(xfB, circleB.Position));
			Vector2D a = edgeA.Vertex1;
			Vector2D b = edgeA.Vertex2;
			Vector2D e = b - a;

			// u and v are the unnormalised weights of the closest point. For a=(0,0), b=(2,0),
			// q=(3,1): e=(2,0), u=-2 and v=6, so u <= 0 selects end b.
			float u = MathUtils.Dot(e, b - q);
			float v = MathUtils.Dot(e, q - a);
			float radius = edgeA.Radius + circleB.Radius;

			ContactFeature cf = default(ContactFeature);
			cf.IndexB = 0;
			cf.TypeB = (byte)ContactFeatureType.Vertex;

			ManifoldPoint mp = default(ManifoldPoint);
			mp.LocalPoint = circleB.Position;

			if (v <= 0.0f || u <= 0.0f)
			{
				// Region A or region B: one of the ends.
				Vector2D p = v <= 0.0f ? a : b;
				Vector2D d = q - p;
				if (MathUtils.Dot(d, d) > radius * radius)
				{
					return;
				}
				cf.IndexA = (byte)(v <= 0.0f ? 0 : 1);
				cf.TypeA = (byte)ContactFeatureType.Vertex;
				manifold.PointCount = 1;
				manifold.Type = ManifoldType.Circles;
				manifold.LocalNormal = Vector2D.Zero;
				manifold.LocalPoint = p;
				mp.Id = cf;
				manifold.Points[0] = mp;
				return;
			}

			// Region AB: the face.
			float den = MathUtils.Dot(e, e);
			// Since u+v=|e|², dividing by den gives the projection onto the segment. For q=(1,1),
			// u=2, v=2 and den=4, so pFace=(1,0).
			Vector2D pFace = (1.0f / den) * (u * a + v * b);
			Vector2D dFace = q - pFace;
			if (MathUtils.Dot(dFace, dFace) > radius * radius)
			{
				return;
			}

			// The normal is perpendicular to the edge and flipped toward the circle's side, so the
			// single face type works on both sides of the edge.
			Vector2D n = new Vector2D(-e.Y, e.X);
			if (MathUtils.Dot(n, q - a) < 0.0f)
			{
				n = -n;
			}
			MathUtils.Normalize(ref n);

			cf.IndexA = 0;
			cf.TypeA = (byte)ContactFeatureType.Face;
			manifold.PointCount = 1;
			manifold.Type = ManifoldType.FaceA;
			manifold.LocalNormal = n;
			manifold.LocalPoint = a;
			mp.Id = cf;
			manifold.Points[0] = mp;
		}

		public static void CollideEdgeAndPolygon(Allocator allocator, ref Manifold manifold, EdgeShape edgeA, ref Transform2D xfA, PolygonShape polygonB, ref Transform2D xfB)
		{
			// The collider comes from a pool and is returned after use, so it carries no state
			// between calls.
			EPCollider collider = allocator.EPColliderObjects.GetObject();
			collider.Collide(allocator, ref manifold, edgeA, ref xfA, polygonB, ref xfB);
			allocator.EPColliderObjects.ReleaseObject(collider);
		}

		/// <summary>
		/// Whether two shape children overlap, by the distance of their cores against their radii.
		/// </summary>
		public static bool TestOverlap(Allocator allocator, Shape shapeA, int indexA, Shape shapeB, int indexB, ref Transform2D xfA, ref Transform2D xfB)
		{
			// The pooled objects are returned in reverse order of acquisition. A distance below 10
			// × epsilon counts as overlap.
			DistanceProxy proxyA = allocator.DistanceProxyObjects.GetObject();
			DistanceProxy proxyB = allocator.DistanceProxyObjects.GetObject();
			Simplex simplex = allocator.SimplexObjects.GetObject();
			proxyA.Set(shapeA, indexA);
			proxyB.Set(shapeB, indexB);
			simplex.Solve(proxyA, ref xfA, proxyB, ref xfB, true, out DistanceOutput output);
			allocator.SimplexObjects.ReleaseObject(simplex);
			allocator.DistanceProxyObjects.ReleaseObject(proxyB);
			allocator.DistanceProxyObjects.ReleaseObject(proxyA);
			return output.Distance < 10.0f * Settings.Epsilon;
		}

		/// <summary> The largest separation of poly2 along poly1's normals, and the edge that gives it. </summary>
		private static float FindMaxSeparation(out int edgeIndex, PolygonShape poly1, ref Transform2D xf1, PolygonShape poly2, ref Transform2D xf2)
		{
			int count1 = poly1.Count;
			int count2 = poly2.Count;
			Vector2D[] n1s = poly1.Normals;
			Vector2D[] v1s = poly1.Vertices;
			Vector2D[] v2s = poly2.Vertices;
			// xf maps poly1's local frame into poly2's, so poly2's vertices are used untransformed
			// in the inner loop.
			Transform2D.MultiplyT(ref xf2, ref xf1, out Transform2D xf);

			int bestIndex = 0;
			float maxSeparation = float.MinValue;
			for (int i = 0; i < count1; ++i)
			{
				Vector2D n = MathUtils.Mul(xf.Q, n1s[i]);
				Vector2D v1 = MathUtils.Mul(xf, v1s[i]);

				// For each normal, poly2's deepest vertex gives that axis's separation. The
				// largest over all normals is the best axis, and a positive value means the
				// polygons are apart.
				float si = float.MaxValue;
				for (int j = 0; j < count2; ++j)
				{
					float sij = MathUtils.Dot(n, v2s[j] - v1);
					if (sij < si)
					{
						si = sij;
					}
				}
				if (si > maxSeparation)
				{
					maxSeparation = si;
					bestIndex = i;
				}
			}
			edgeIndex = bestIndex;
			return maxSeparation;
		}

		/// <summary> The edge of poly2 most anti-parallel to poly1's reference normal. </summary>
		private static void FindIncidentEdge(out ClipVertex c0, out ClipVertex c1, PolygonShape poly1, ref Transform2D xf1, int edge1, PolygonShape poly2, ref Transform2D xf2)
		{
			// The reference normal is rotated into world space, then into poly2's frame to match
			// poly2's local normals.
			Vector2D normal1 = MathUtils.MulT(xf2.Q, MathUtils.Mul(xf1.Q, poly1.Normals[edge1]));

			int index = 0;
			float minDot = float.MaxValue;
			for (int i = 0; i < poly2.Count; ++i)
			{
				// The most negative dot product picks poly2's face that points most against the
				// reference normal.
				float dot = MathUtils.Dot(normal1, poly2.Normals[i]);
				if (dot < minDot)
				{
					minDot = dot;
					index = i;
				}
			}

			int i1 = index;
			int i2 = i1 + 1 < poly2.Count ? i1 + 1 : 0;

			c0.V = MathUtils.Mul(xf2, poly2.Vertices[i1]);
			// Each vertex's feature pairs the reference face on side A with the incident vertex on
			// side B.
			c0.Id = new ContactFeature { IndexA = (byte)edge1, IndexB = (byte)i1, TypeA = (byte)ContactFeatureType.Face, TypeB = (byte)ContactFeatureType.Vertex };
			c1.V = MathUtils.Mul(xf2, poly2.Vertices[i2]);
			c1.Id = new ContactFeature { IndexA = (byte)edge1, IndexB = (byte)i2, TypeA = (byte)ContactFeatureType.Face, TypeB = (byte)ContactFeatureType.Vertex };
		}

		/// <summary> Sutherland-Hodgman clipping of a segment against the half plane normal·x &lt;= offset. </summary>
		internal static int ClipSegmentToLine(out ClipVertex out0, out ClipVertex out1, ClipVertex in0, ClipVertex in1, Vector2D normal, float offset, int vertexIndexA)
		{
			out0 = default(ClipVertex);
			out1 = default(ClipVertex);
			int numOut = 0;

			// Points with distance <= 0 lie inside the half plane and are kept.
			float distance0 = MathUtils.Dot(normal, in0.V) - offset;
			float distance1 = MathUtils.Dot(normal, in1.V) - offset;

			if (distance0 <= 0.0f)
			{
				out0 = in0;
				++numOut;
			}
			if (distance1 <= 0.0f)
			{
				if (numOut == 0) out0 = in1; else out1 = in1;
				++numOut;
			}

			// A negative product means the endpoints straddle the plane strictly. For distances -1
			// and 3, interp is 0.25. The new point is tagged as the clip plane's vertex against
			// the incident face.
			if (distance0 * distance1 < 0.0f)
			{
				float interp = distance0 / (distance0 - distance1);
				ClipVertex cv;
				cv.V = in0.V + interp * (in1.V - in0.V);
				cv.Id = new ContactFeature
				{
					IndexA = (byte)vertexIndexA,
					IndexB = in0.Id.IndexB,
					TypeA = (byte)ContactFeatureType.Vertex,
					TypeB = (byte)ContactFeatureType.Face
				};
				if (numOut == 0) out0 = cv; else out1 = cv;
				++numOut;
			}
			// The result is at most 2. A crossing is added only when exactly one endpoint was
			// kept.
			return numOut;
		}
	}
}
