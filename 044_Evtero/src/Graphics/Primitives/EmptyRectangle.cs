/*
 * Builds a rectangle outline as a line list of four edges around corners placed from the origin.
 */
namespace Evtero.Graphics.Primitives
{
    public class EmptyRectangle : Mesh<ushort, Vector2D>
    {
        /// <summary>
        /// The index pairs 0-1, 1-2, 2-3 and 3-0 close the loop only because SetSize places the
        /// corners in order around the rectangle.
        /// </summary>
        public EmptyRectangle(float width, float height) : base(PrimitiveType.LineList, Buffers.IndexSize.UnsignedShort, VertexLayout.LayoutPosition2D.Description, new ushort[]{0, 1, 1, 2, 2, 3, 3, 0 }, new Vector2D[4])
        {
            SetSize(width, height);
        }

        public void SetSize(float width, float height)
        {
            // Unlike the filled rectangles, corner 0 here is the origin.
            Vertices[0] = Vector2D.Zero;
            Vertices[1] = new Vector2D(width, 0);
            Vertices[2] = new Vector2D(width, height);
            Vertices[3] = new Vector2D(0, height);
        }
    }
}
