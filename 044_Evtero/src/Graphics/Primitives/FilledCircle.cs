/*
 * Builds a solid circle as a fan of triangles that all share the first rim vertex. Vertex
 * positions are placed the same way as in EmptyCircle.
 */
using MathHelper = Evtero.Utils.MathHelper;

namespace Evtero.Graphics.Primitives
{
    public class FilledCircle : Mesh<ushort, Vector2D>
    {
        /// <summary>
        /// At least three segments are needed: two give no triangles, and fewer give a negative
        /// index count. Five segments give 0,1,2 0,2,3 0,3,4. No center vertex is used, which
        /// covers the shape because the polygon is convex.
        /// </summary>
        public FilledCircle(float radius, int segments) : base(PrimitiveType.TriangleList, Buffers.IndexSize.UnsignedShort, VertexLayout.LayoutPosition2D.Description, new ushort[(segments - 2) * 3], new Vector2D[segments])
        {
            int indicesIndex = 0;
            for (int i = 0; i < segments - 2; i++)
            {
                Indices[indicesIndex++] = 0;
                Indices[indicesIndex++] = (ushort)(i + 1);
                Indices[indicesIndex++] = (ushort)(i + 2);
            }

            SetRadius(radius);
        }

        public void SetRadius(float radius)
        {
            float angle = 6.2831855f / Vertices.Length;
            float step = 0f;
            // Vertex 0 sits at (radius, 2*radius) and the circle is centered at (radius, radius).
            for(int i = 0; i < Vertices.Length; i++)
            {
                MathHelper.CosSin(step, out float cos, out float sin);
                Vertices[i].X = (-sin + 1) * radius;
                Vertices[i].Y = (cos + 1) * radius;
                step += angle;
            }
        }
    }
}
