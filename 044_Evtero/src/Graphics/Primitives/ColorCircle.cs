/*
 * Builds a filled circle mesh: a center vertex carries one color and every rim vertex carries
 * another. The constructor lays out the triangle indices once and then calls SetParameters.
 * SetParameters can be called again later to resize and recolor the circle without touching the
 * indices.
 */
using MathHelper = Evtero.Utils.MathHelper;

namespace Evtero.Graphics.Primitives
{
    public class ColorCircle : Mesh<ushort, VertexPosition2DColor>
    {
        /// <summary>
        /// Vertex 0 is the center and vertices 1 to segments lie on the rim. At least one segment
        /// is needed, because the closing triangle is written outside the loop and zero segments
        /// would write into an empty index array.
        /// </summary>
        public ColorCircle(float radius, int segments, Color centerColor, Color edgeColor) : base(PrimitiveType.TriangleList, Buffers.IndexSize.UnsignedShort, VertexLayout.LayoutPosition2DColor.Description, new ushort[segments * 3], new VertexPosition2DColor[segments + 1])
        {
            int indicesIndex = 0;
            for (int i = 0; i < segments - 1; i++)
            {
                Indices[indicesIndex++] = 0;
                Indices[indicesIndex++] = (ushort)(i + 1);
                Indices[indicesIndex++] = (ushort)(i + 2);
            }
            // The closing triangle joins the last rim vertex back to the first. With 4 segments
            // the indices are 0,1,2 0,2,3 0,3,4 0,4,1.
            Indices[indicesIndex++] = 0;
            Indices[indicesIndex++] = (ushort)segments;
            Indices[indicesIndex] = 1;

            SetParameters(radius, centerColor, edgeColor);
        }

        public void SetParameters(float radius, Color centerColor, Color edgeColor)
        {
            // Vertices.Length - 1 equals segments, so this is one segment's share of a full turn.
            float angle = 6.2831855f / (Vertices.Length - 1);

            // The center sits at (radius, radius), so the whole circle fits in a box from 0 to
            // 2*radius on both axes.
            Vertices[0].Position.X = radius;
            Vertices[0].Position.Y = radius;
            Vertices[0].Color = centerColor;

            for (int i = 1; i < Vertices.Length; i++)
            {
                MathHelper.CosSin(angle * (i - 1), out float cos, out float sin);
                Vertices[i].Position.X = radius + cos * radius;
                // Subtracting the sine flips Y. The first rim vertex lands at (2*radius, radius).
                Vertices[i].Position.Y = radius - sin * radius;
                Vertices[i].Color = edgeColor;
            }
        }
    }
}
