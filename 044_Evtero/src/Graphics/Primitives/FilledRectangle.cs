/*
 * Builds a solid rectangle mesh from four corners and generated quad indices. Width and Height
 * move only the corners on the edges at x = width and y = height, so the corner at the origin
 * stays put.
 */
namespace Evtero.Graphics.Primitives
{
    public class FilledRectangle : Mesh<ushort, Vector2D>
    {
        public float Width
        {
            get => Vertices[3].X;
            set
            {
                Vertices[2].X = value;
                Vertices[3].X = value;
            }
        }

        public float Height
        {
            get => Vertices[3].Y;
            set
            {
                Vertices[0].Y = value;
                Vertices[3].Y = value;
            }
        }

        /// <summary>
        /// Indices are generated first, and the vertices are set only by SetSize.
        /// </summary>
        public FilledRectangle(float width, float height) : base(PrimitiveType.TriangleList, Buffers.IndexSize.UnsignedShort, VertexLayout.LayoutPosition2D.Description, new ushort[6], new Vector2D[4])
        {
            Buffers.QuadIndicesGenerator.Generate(Indices);
            SetSize(width, height);
        }

        public void SetSize(float width, float height)
        {
            // Uses the same corner order as ColorRectangle: (0,height), the origin, (width,0),
            // (width,height). Width and Height read their values from vertex 3.
            Vertices[0] = new Vector2D(0, height);
            Vertices[1] = new Vector2D(0, 0);
            Vertices[2] = new Vector2D(width, 0);
            Vertices[3] = new Vector2D(width, height);
        }
    }
}
