/*
 * Builds a circle outline as a line list of segments vertices, with each vertex joined to the next
 * and the last joined back to the first.
 */
using MathHelper = Evtero.Utils.MathHelper;

namespace Evtero.Graphics.Primitives
{
    public class EmptyCircle : Mesh<ushort, Vector2D>
    {
        public EmptyCircle(float radius, int segments) : base(PrimitiveType.LineList, Buffers.IndexSize.UnsignedShort, VertexLayout.LayoutPosition2D.Description, new ushort[segments * 2], new Vector2D[segments])
        {
            int indicesIndex = 0;
            int i;
            for (i = 0; i < segments - 1; i++)
            {
                Indices[indicesIndex++] = (ushort)i;
                Indices[indicesIndex++] = (ushort)(i + 1);
            }
            // After the loop, i equals segments - 1, so this writes the first half of the closing
            // pair; the second half stays 0 from the array's default. Four segments give 0,1 1,2
            // 2,3 3,0. With zero segments this write is out of range.
            Indices[indicesIndex] = (ushort)i;

            SetRadius(radius);
        }

        public void SetRadius(float radius)
        {
            float angle = 6.2831855f / Vertices.Length;
            float step = 0f;
            for(int i = 0; i < Vertices.Length; i++)
            {
                MathHelper.CosSin(step, out float cos, out float sin);
                // Centers the circle at (radius, radius). Vertex 0 lands at (radius, 2*radius) and
                // a quarter turn later at (0, radius). The angle advances by repeated addition of
                // one step.
                Vertices[i].X = (-sin + 1) * radius;
                Vertices[i].Y = (cos + 1) * radius;
                step += angle;
            }
        }
    }
}
