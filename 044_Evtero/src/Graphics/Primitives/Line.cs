/*
 * Builds a line-list mesh over a sequence of points, with one index pair per segment. A closed
 * line gets an extra pair from the last point back to the first.
 */
namespace Evtero.Graphics.Primitives
{
    public class Line : Mesh<ushort, Vector2D>
    {
        /// <summary>
        /// The points start at their default value.
        /// </summary>
        public Line(int pointCount, bool isClosed) : this(new Vector2D[pointCount], isClosed)
        {
        }

        /// <summary>
        /// Four points give 0,1 1,2 2,3 when open and add 3,0 when closed. Both forms need at least
        /// one point: zero points gives a negative array size when open and an out-of-range write
        /// when closed.
        /// </summary>
        public Line(Vector2D[] points, bool isClosed) : base(PrimitiveType.LineList, Buffers.IndexSize.UnsignedShort, VertexLayout.LayoutPosition2D.Description, new ushort[(points.Length - (isClosed ? 0 : 1)) * 2], points)
        {
            int indicesIndex = 0;
            // Indices.Length >> 1 is the segment count. A closed line leaves its last pair for the
            // wrap-around below.
            for (int i = 0, l = (Indices.Length >> 1) - (isClosed ? 1 : 0); i < l; i++)
            {
                Indices[indicesIndex++] = (ushort)i;
                Indices[indicesIndex++] = (ushort)(i + 1);
            }

            if (isClosed)
            {
                Indices[indicesIndex++] = (ushort)(Vertices.Length - 1);
                Indices[indicesIndex] = 0;
            }
        }
    }
}
