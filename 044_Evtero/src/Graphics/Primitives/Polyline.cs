/*
 * Builds a triangle-list mesh that draws a polyline of a given width as one quad per segment
 * between consecutive points. SetVertices places each quad around its segment by offsetting both
 * endpoints half the width to either side. Correct then moves the shared corners of neighbouring
 * quads to where their side edges intersect, so adjoining sides meet at one point. Both the
 * constructor and SetData go through Update, which rebuilds every quad before correcting any
 * joint.
 */
using System.Collections.Generic;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics.Primitives
{
    public class Polyline : Mesh<ushort, VertexPosition2DColorTexture>
    {
        public Polyline(float lineWidth, bool isClosed = false, params Evtero.Polyline.PolylinePoint[] dataItems)
            : this(dataItems, lineWidth, isClosed)
        {
        }

        public Polyline(IReadOnlyList<Evtero.Polyline.PolylinePoint> data, float lineWidth, bool isClosed = false)
            : this(data, Vector2D.Zero, Vector2D.One, lineWidth, isClosed)
        {
        }

        /// <summary>
        /// The arrays are sized once from the point count: n points give n - 1 quads, 4(n - 1)
        /// vertices and 6(n - 1) indices, so 5 points give 16 vertices and 24 indices; zero points
        /// gives a negative length and fails.
        /// </summary>
        public Polyline(IReadOnlyList<Evtero.Polyline.PolylinePoint> data, Vector2D uv1, Vector2D uv2, float lineWidth, bool isClosed)
            : base(
                PrimitiveType.TriangleList, IndexSize.UnsignedShort, LayoutPosition2DColorTexture.Description,
                new ushort[(data.Count - 1) * 6], new VertexPosition2DColorTexture[(data.Count - 1) * 4])
        {
            Width = lineWidth;

            // Indices are generated only here and SetData rewrites vertices alone, so later point
            // lists need the same count: more points run past the vertex array and fewer leave
            // earlier quads in place.
            QuadIndicesGenerator.Generate(Indices);

            Update(data, uv1, uv2, isClosed);
        }

        public float Width { get; private set; }

        public void SetData(IReadOnlyList<Evtero.Polyline.PolylinePoint> data, float lineWidth, bool isClosed)
        {
            SetData(data, Vector2D.Zero, Vector2D.One, lineWidth, isClosed);
        }

        public void SetData(IReadOnlyList<Evtero.Polyline.PolylinePoint> data, in Vector2D uv1, in Vector2D uv2, float lineWidth, bool isClosed)
        {
            Width = lineWidth;

            Update(data, uv1, uv2, isClosed);
        }

        private void Update(IReadOnlyList<Evtero.Polyline.PolylinePoint> data, in Vector2D uv1, in Vector2D uv2, bool isClosed)
        {
            var length = data.Count - 1;

            for (var i = 0; i < length; i++)
            {
                SetVertices(data[i], data[i + 1], uv1, uv2, Width, i * 4);
            }

            // Joints are corrected only after every quad exists, because Correct reads and moves
            // vertices of two neighbouring quads; segment i is joined to segment i + 1.
            for (var i = 0; i < length - 1; i++)
            {
                Correct(i * 4, (i + 1) * 4);
            }

            // Closing joins the last quad to the first, e.g. with 5 points it corrects quads 3 and
            // 0; with a single point length is 0 and this reads before the start of the array, so
            // a closed polyline needs at least two points.
            if (isClosed)
                Correct((length - 1) * 4, 0);
        }

        /// <summary>
        /// Vertices 1 and 2 lie on a quad's plus-offset side and 0 and 3 on its minus-offset side,
        /// so each side edge of the first quad is intersected with the same side of the second.
        /// </summary>
        private void Correct(int firstIndex, int secondIndex)
        {
            Vector2D point0;

            if (Vector2D.Intersection(
                in Vertices[firstIndex + 1].Position,
                in Vertices[firstIndex + 2].Position,
                in Vertices[secondIndex + 1].Position,
                in Vertices[secondIndex + 2].Position,
                out point0))
            {
                ref var firstPart1 = ref Vertices[firstIndex + 2];
                ref var firstPart2 = ref Vertices[secondIndex + 1];

                // The first quad's end and the second quad's start move to the same point; it lies
                // on both edge lines, so a later Correct involving the second quad still
                // intersects the same line.
                firstPart1.Position = firstPart2.Position = point0;

                // The other side is tried only when the first side intersected; when Intersection
                // reports no point, both quads keep their original corners on that side.
                if (Vector2D.Intersection(
                    in Vertices[firstIndex].Position,
                    in Vertices[firstIndex + 3].Position,
                    in Vertices[secondIndex].Position,
                    in Vertices[secondIndex + 3].Position,
                    out point0))
                {
                    ref var secondPart1 = ref Vertices[firstIndex + 3];
                    ref var secondPart2 = ref Vertices[secondIndex];

                    secondPart1.Position = secondPart2.Position = point0;
                }
            }
        }

        /// <summary>
        /// index is the quad's first vertex, 4 per segment.
        /// </summary>
        private void SetVertices(Evtero.Polyline.PolylinePoint fromPoint, Evtero.Polyline.PolylinePoint toPoint, in Vector2D uv1, in Vector2D uv2, float width, int index)
        {
            Matrix2D rotation;
            // Rotating by the angle between the two points turns the fixed (0, width / 2) offset
            // to follow the segment's direction.
            Matrix2D.CreateRotation(Vector2D.Angle(fromPoint.Point, toPoint.Point), out rotation);

            ref var v0 = ref Vertices[index];
            ref var v1 = ref Vertices[index + 1];
            ref var v2 = ref Vertices[index + 2];
            ref var v3 = ref Vertices[index + 3];

            // The whole quad takes fromPoint's colour; toPoint's colour appears only in the next
            // segment's quad.
            v0.Color = v1.Color = v2.Color = v3.Color = fromPoint.Color;

            // uv1 and uv2 are opposite corners of the texture rectangle: vertex 0 gets uv1, vertex
            // 2 gets uv2, and vertices 1 and 3 mix their components.
            Vertices[index].TextureCoordinates = uv1;
            Vertices[index + 2].TextureCoordinates = uv2;
            Vertices[index + 1].TextureCoordinates.X = uv1.X;
            Vertices[index + 1].TextureCoordinates.Y = uv2.Y;
            Vertices[index + 3].TextureCoordinates.X = uv2.X;
            Vertices[index + 3].TextureCoordinates.Y = uv1.Y;

            Vector2D displacement = new Vector2D(0, width * 0.5f);
            Matrix2D.Multiply(in rotation, in displacement, out displacement);

            // For example, if the angle is 0 the offset stays (0, 1) for width 2, and the segment
            // (0,0) to (10,0) gets corners (0,-1), (0,1), (10,1) and (10,-1).
            Vertices[index].Position.X = fromPoint.Point.X - displacement.X;
            Vertices[index].Position.Y = fromPoint.Point.Y - displacement.Y;

            Vertices[index + 1].Position.X = fromPoint.Point.X + displacement.X;
            Vertices[index + 1].Position.Y = fromPoint.Point.Y + displacement.Y;

            Vertices[index + 2].Position.X = toPoint.Point.X + displacement.X;
            Vertices[index + 2].Position.Y = toPoint.Point.Y + displacement.Y;

            Vertices[index + 3].Position.X = toPoint.Point.X - displacement.X;
            Vertices[index + 3].Position.Y = toPoint.Point.Y - displacement.Y;
        }
    }
}
