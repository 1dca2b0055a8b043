/*
 * Immutable glyph description whose texture coordinates are the source rectangle scaled by the
 * inverse texture size. For example, an X of 32 and width 16 on a 256-wide texture (inverse 1/256)
 * give U1 0.125 and U2 0.1875. Width and Height come from a separate dimension and can differ from
 * the source size. The two shared instances use zero inverses, so all their UVs are 0.
 */
namespace Evtero.Glyph
{
    public class Glyph
    {
        public static readonly Glyph EmptyGlyph = new Glyph(EmptyId, Rectangle.Empty, Point.Zero, Size.Empty, 0, 0);
        public static readonly Glyph ReturnCarretGlyph = new Glyph(ReturnCarretId, Rectangle.Empty, Point.Zero, Size.Empty, 0, 0);

        public const int EmptyId = 0;
        public const int ReturnCarretId = 13;
        public const int SpaceId = 32;

        public readonly int Id;
        public readonly Point Offset;
        public readonly int Width;
        public readonly int Height;
        public readonly int SourceWidth;
        public readonly int SourceHeight;
        public readonly float U1;
        public readonly float V1;
        public readonly float U2;
        public readonly float V2;

        public Glyph(int id, Rectangle sourceRect, Point offset, Size dimension, float invTexWidth, float invTexHeight)
        {
            Id = id;
            Offset = offset;
            Width = dimension.Width;
            Height = dimension.Height;
            SourceWidth = sourceRect.Width;
            SourceHeight = sourceRect.Height;
            U1 = sourceRect.X * invTexWidth;
            V1 = sourceRect.Y * invTexHeight;
            U2 = (sourceRect.X + SourceWidth) * invTexWidth;
            V2 = (sourceRect.Y + SourceHeight) * invTexHeight;
        }
    }
}
