/*
 * Builds one quad of a polyline: the segment between two points is widened by half the width on
 * each side, giving four colored vertices whose texture corners span uv1 to uv2.
 */
using Evtero.Polyline;

namespace Evtero.Graphics.Primitives
{
    internal struct PolylineItem
    {
        public VertexPosition2DColorTexture Vertex0;
        public VertexPosition2DColorTexture Vertex1;
        public VertexPosition2DColorTexture Vertex2;
        public VertexPosition2DColorTexture Vertex3;

        public PolylineItem(PolylinePoint fromItem, PolylinePoint toItem, Vector2D uv1, Vector2D uv2, float width)
        {
            Matrix2D matrix2D;
            Matrix2D.CreateRotation(Vector2D.Angle(ref fromItem.Point, ref toItem.Point), out matrix2D);

            // All four vertices take the from point's color, so the to point's color is not used
            // here.
            Vertex0.Color = Vertex1.Color = Vertex2.Color = Vertex3.Color = fromItem.Color;

            Vertex0.TextureCoordinates = uv1;
            Vertex2.TextureCoordinates = uv2;
            // Vertices 1 and 3 get the mixed corners: for uv1 (0,0) and uv2 (1,1), Vertex1 gets
            // (0,1) and Vertex3 gets (1,0).
            Vertex1.TextureCoordinates.X = uv1.X;
            Vertex1.TextureCoordinates.Y = uv2.Y;
            Vertex3.TextureCoordinates.X = uv2.X;
            Vertex3.TextureCoordinates.Y = uv1.Y;

            var offset = new Vector2D(0, width * 0.5f);

            // The half-width offset (0, width/2) is turned by the angle Vector2D.Angle gives for
            // the two points, then subtracted for vertices 0 and 3 and added for 1 and 2.
            Matrix2D.Multiply(ref matrix2D, ref offset, out offset);

            Vertex0.Position.X = fromItem.Point.X - offset.X;
            Vertex0.Position.Y = fromItem.Point.Y - offset.Y;
            Vertex1.Position.X = fromItem.Point.X + offset.X;
            Vertex1.Position.Y = fromItem.Point.Y + offset.Y;
            Vertex2.Position.X = toItem.Point.X + offset.X;
            Vertex2.Position.Y = toItem.Point.Y + offset.Y;
            Vertex3.Position.X = toItem.Point.X - offset.X;
            Vertex3.Position.Y = toItem.Point.Y - offset.Y;
        }
    }
}
