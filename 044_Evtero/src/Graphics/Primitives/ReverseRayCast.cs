/*
 * Builds the inverse of the ray-column mesh: a triangle strip in light-map pixel space where each
 * ray is a wedge from the cast centre out to a point on the light map's border. Border points
 * follow the same perimeter order and corner rays as the RayCast mesh, scaled by LightMapSize.
 * Both vertices of ray j sample u = j / TotalRaysCount at v = 0, so the wedges read the ray
 * results back one column per ray.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics.Primitives
{
    public class ReverseRayCast : Mesh<ushort, VertexPosition2DTexture>
    {
        /// <summary>
        /// Kept so SetCastCenter can scale its fractional centre into pixels.
        /// </summary>
        private readonly Size _lightMapSize;

        public ReverseRayCast(LightGeomerty lightGeomerty)
            : base(
                PrimitiveType.TriangleStrip, IndexSize.UnsignedShort, LayoutPosition2DTexture.Description,
                new ushort[(lightGeomerty.TotalRaysCount + 1) * 2], new VertexPosition2DTexture[(lightGeomerty.TotalRaysCount + 1) * 2])
        {
            _lightMapSize = lightGeomerty.LightMapSize;

            for (ushort i = 0; i < Indices.Length; i++)
            {
                Indices[i] = i;
            }

            // Ray 0 reads u = 0 and ray TotalRaysCount reads u = 1; e.g. with 10 rays, ray 5 reads
            // u = 0.5.
            var delta = 1.0f / lightGeomerty.TotalRaysCount;

            for (int i = 0, j = 0; i < Vertices.Length; i += 2, j++)
            {
                Vertices[i].TextureCoordinates = new Vector2D(j * delta, 0);
                Vertices[i + 1].TextureCoordinates = new Vector2D(j * delta, 0);
            }

            // Edge points exclude the corners: with width 256 and 3 horizontal rays they sit at x
            // = 64, 128 and 192 on the top edge and, in reverse ray order, on the bottom.
            delta = (float)lightGeomerty.LightMapSize.Width / (lightGeomerty.HorizontalRaysCount + 1);

            for (int i = 3, j = 1, index = (2 + lightGeomerty.HorizontalRaysCount * 2 + lightGeomerty.VerticalRaysCount) * 2 + 1;
                j <= lightGeomerty.HorizontalRaysCount;
                i += 2, j++, index -= 2)
            {
                Vertices[i].Position = new Vector2D(j * delta, 0);
                Vertices[index].Position = new Vector2D(j * delta, lightGeomerty.LightMapSize.Height);
            }

            delta = (float)lightGeomerty.LightMapSize.Height / (lightGeomerty.VerticalRaysCount + 1);

            for (int i = (2 + lightGeomerty.HorizontalRaysCount) * 2 + 1, j = 1,
                index = (lightGeomerty.TotalRaysCount - 1) * 2 + 1;
                j <= lightGeomerty.VerticalRaysCount;
                i += 2, j++, index -= 2)
            {
                Vertices[i].Position = new Vector2D(lightGeomerty.LightMapSize.Width, j * delta);
                Vertices[index].Position = new Vector2D(0, j * delta);
            }

            // Corner positions in pixels, on the same ray numbers as the corners of the RayCast
            // mesh.
            Vertices[0 * 2 + 1].Position = new Vector2D(0, 0);

            Vertices[(1 + lightGeomerty.HorizontalRaysCount) * 2 + 1].Position =
                new Vector2D(lightGeomerty.LightMapSize.Width, 0);

            Vertices[(2 + lightGeomerty.HorizontalRaysCount + lightGeomerty.VerticalRaysCount) * 2 + 1].Position =
                new Vector2D(lightGeomerty.LightMapSize.Width, lightGeomerty.LightMapSize.Height);

            Vertices[(3 + lightGeomerty.HorizontalRaysCount * 2 + lightGeomerty.VerticalRaysCount) * 2 + 1].Position =
                new Vector2D(0, lightGeomerty.LightMapSize.Height);

            Vertices[(4 + lightGeomerty.HorizontalRaysCount * 2 + lightGeomerty.VerticalRaysCount * 2) * 2 + 1].Position =
                new Vector2D(0, 0);
        }

        /// <summary>
        /// center is a fraction of the light map, e.g. (0.5, 0.5) on 256 by 128 gives (128, 64);
        /// since all even vertices coincide, every other strip triangle is degenerate and the rest
        /// form the wedges.
        /// </summary>
        public void SetCastCenter(Vector2D center)
        {
            var point = new Vector2D(_lightMapSize.Width * center.X, _lightMapSize.Height * center.Y);
            for (int i = 0; i < Vertices.Length; i += 2)
            {
                Vertices[i].Position = point;
            }
        }
    }
}
