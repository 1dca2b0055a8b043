/*
 * Builds one quad per row for a map Height rows tall, all placed on the same band from (0, 0) to
 * (Width, 1), each textured with a different horizontal row: quad j spans v from j / Height to (j
 * + 1) / Height.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics.Primitives
{
    public class ScanLine : Mesh<ushort, VertexPosition2DTexture>
    {
        public ScanLine(Size size)
            : base(
                PrimitiveType.TriangleList, IndexSize.UnsignedShort, LayoutPosition2DTexture.Description,
                new ushort[size.Height * 6], new VertexPosition2DTexture[size.Height * 4])
        {
            // Two triangles per quad, (0, 1, 2) and (2, 1, 3) relative to its first vertex; the
            // ushort counters need Height * 6 to fit in ushort.
            for (ushort i = 0, j = 0; i < Indices.Length; i += 6, j += 4)
            {
                Indices[i] = j;
                Indices[i + 1] = (ushort)(j + 1);
                Indices[i + 2] = (ushort)(j + 2);
                Indices[i + 3] = (ushort)(j + 2);
                Indices[i + 4] = (ushort)(j + 1);
                Indices[i + 5] = (ushort)(j + 3);
            }

            // For Height 4, quad 2 maps y = 0 to v = 0.5 and y = 1 to v = 0.75.
            var y = 1.0f / size.Height;
            for (int i = 0, j = 0; i < Vertices.Length; i += 4, j++)
            {
                Vertices[i].Position = new Vector2D(0, 1);
                Vertices[i].TextureCoordinates = new Vector2D(0, (j + 1) * y);

                Vertices[i + 1].Position = new Vector2D(0, 0);
                Vertices[i + 1].TextureCoordinates = new Vector2D(0, j * y);

                Vertices[i + 2].Position = new Vector2D(size.Width, 1);
                Vertices[i + 2].TextureCoordinates = new Vector2D(1, (j + 1) * y);

                Vertices[i + 3].Position = new Vector2D(size.Width, 0);
                Vertices[i + 3].TextureCoordinates = new Vector2D(1, j * y);
            }
        }
    }
}
