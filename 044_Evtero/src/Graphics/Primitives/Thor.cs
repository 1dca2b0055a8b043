/*
 * Builds a ring as a triangle list of segments quads, each joining the outer and inner vertex at
 * one angle with the pair at the next angle; the last quad wraps back to vertices 0 and 1.
 * SetParameters computes the vertex positions and can reshape the ring later without touching the
 * indices.
 */
using System;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.VertexLayout;
using Evtero.Utils;

namespace Evtero.Graphics.Primitives
{
    public class Thor : Mesh<ushort, Vector2D>
    {
        public Thor(float radius, float width, int segments) : base(
            PrimitiveType.TriangleList, IndexSize.UnsignedShort, LayoutPosition2D.Description,
            new ushort[segments * 6], new Vector2D[segments * 2])
        {
            var i = 0;
            var j = 0;
            for (; j < segments - 1; j++)
            {
                Indices[i++] = (ushort)(j * 2);
                Indices[i++] = (ushort)(j * 2 + 1);
                Indices[i++] = (ushort)(j * 2 + 2);
                Indices[i++] = (ushort)(j * 2 + 1);
                Indices[i++] = (ushort)(j * 2 + 2);
                Indices[i++] = (ushort)(j * 2 + 3);
            }
            Indices[i++] = (ushort)(j * 2);
            Indices[i++] = (ushort)(j * 2 + 1);
            Indices[i++] = 0;
            Indices[i++] = (ushort)(j * 2 + 1);
            Indices[i++] = 0;
            Indices[i] = 1;

            SetParameters(radius, width);
        }

        public void SetParameters(float radius, float width)
        {
            // Vertices.Length >> 1 is the segment count, so the angle step divides a full turn
            // evenly.
            var delta = 2 * (float)Math.PI / (Vertices.Length >> 1);
            var angle = 0f;
            var innerRadius = radius - width;
            // Outer points lie on a circle of radius centred at (radius, radius), and inner
            // points, written as (r - c) * innerRadius, lie on a circle of innerRadius about the
            // same centre; e.g. radius 10 and width 4 give an inner radius of 6. When innerRadius
            // is 0 the inner points collapse onto that centre instead of dividing by zero.
            var r = innerRadius != 0 ? radius / innerRadius : 0;

            var i = 0;
            for (var index = 0; index < Vertices.Length >> 1; index++)
            {
                MathHelper.CosSin(angle, out var s, out var c);

                Vertices[i].X = (-c + 1) * radius;
                Vertices[i++].Y = (s + 1) * radius;
                Vertices[i].X = innerRadius != 0 ? (-c + r) * innerRadius : radius;
                Vertices[i++].Y = innerRadius != 0 ? (s + r) * innerRadius : radius;

                angle += delta;
            }
        }
    }
}
