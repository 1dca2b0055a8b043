/*
 * Builds a triangle-strip mesh with one pair of vertices per ray, laid out as columns: ray j
 * occupies x = j from y = 0 up to y = RayLength. The vertex at y = 0 samples a point on the border
 * of the unit texture square, walking its perimeter once, while every vertex at y = RayLength
 * samples the cast centre set by SetCastCenter. Each column therefore reads the texture along a
 * line from the border to the centre.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics.Primitives
{
    public class RayCast : Mesh<ushort, VertexPosition2DTexture>
    {
        public RayCast(LightGeomerty lightGeomerty)
            : base(
                PrimitiveType.TriangleStrip, IndexSize.UnsignedShort, LayoutPosition2DTexture.Description,
                new ushort[(lightGeomerty.TotalRaysCount + 1) * 2], new VertexPosition2DTexture[(lightGeomerty.TotalRaysCount + 1) * 2])
        {

            // Identity indices for the strip; the ushort counter requires (TotalRaysCount + 1) * 2
            // to stay within ushort range.
            for (ushort i = 0; i < Indices.Length; i++)
            {
                Indices[i] = i;
            }

            for (int i = 0, j = 0; i < Vertices.Length; i += 2, j++)
            {
                Vertices[i].Position = new Vector2D(j, lightGeomerty.RayLength);
                Vertices[i + 1].Position = new Vector2D(j, 0);
            }

            // Top edge: with HorizontalRaysCount H, rays 1 to H get u = j / (H + 1) at v = 0,
            // excluding the corners, and the same loop fills the bottom edge backwards from ray 2
            // + 2H + V, so the bottom runs right to left.
            float delta = 1.0f / (lightGeomerty.HorizontalRaysCount + 1);

            for (int i = 3, j = 1, index = (2 + lightGeomerty.HorizontalRaysCount * 2 + lightGeomerty.VerticalRaysCount) * 2 + 1;
                j <= lightGeomerty.HorizontalRaysCount;
                i += 2, j++, index -= 2)
            {
                Vertices[i].TextureCoordinates = new Vector2D(j * delta, 0);
                Vertices[index].TextureCoordinates = new Vector2D(j * delta, 1);
            }

            // The right edge runs down from ray H + 2 and the left edge runs up, filled backwards
            // from ray TotalRaysCount - 1.
            delta = 1.0f / (lightGeomerty.VerticalRaysCount + 1);

            for (int i = (2 + lightGeomerty.HorizontalRaysCount) * 2 + 1, j = 1,
                index = (lightGeomerty.TotalRaysCount - 1) * 2 + 1;
                j <= lightGeomerty.VerticalRaysCount;
                i += 2, j++, index -= 2)
            {
                Vertices[i].TextureCoordinates = new Vector2D(1, j * delta);
                Vertices[index].TextureCoordinates = new Vector2D(0, j * delta);
            }

            // Corners close the gaps between edges: with H = 2 and V = 1 (TotalRaysCount 10) they
            // fall on rays 0, 3, 5, 8 and 10, with the top on rays 1 and 2, the right on 4, the
            // bottom on 7 then 6, and the left on 9.
            Vertices[0 * 2 + 1].TextureCoordinates = new Vector2D(0, 0);                                                                                   //#0
            Vertices[(1 + lightGeomerty.HorizontalRaysCount) * 2 + 1].TextureCoordinates =
                new Vector2D(1, 0);                                                           //#1
            Vertices[(2 + lightGeomerty.HorizontalRaysCount + lightGeomerty.VerticalRaysCount) * 2 + 1].TextureCoordinates =
                new Vector2D(1, 1);                                    //#2
            Vertices[(3 + lightGeomerty.HorizontalRaysCount * 2 + lightGeomerty.VerticalRaysCount) * 2 + 1].TextureCoordinates =
                new Vector2D(0, 1);                         //#3
            Vertices[(4 + lightGeomerty.HorizontalRaysCount * 2 + lightGeomerty.VerticalRaysCount * 2) * 2 + 1].TextureCoordinates =
                new Vector2D(0, 0);        //#4
        }

        /// <summary>
        /// Only the far-end vertices change, so the border coordinates stay fixed; the constructor
        /// never sets these, so until this is called they keep the values the vertex array started
        /// with.
        /// </summary>
        public void SetCastCenter(Vector2D center)
        {
            for (int i = 0; i < Vertices.Length; i += 2)
            {
                Vertices[i].TextureCoordinates = center;
            }
        }
    }
}
