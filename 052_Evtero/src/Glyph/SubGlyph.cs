/*
 * Immutable texture region for one extra layer of a glyph, with UVs derived from a source
 * rectangle and inverse texture size the same way Glyph does. The Glyph-based constructor copies
 * that glyph's offset, source size and UVs, but not its id or display size. EmptySubGlyph uses
 * zero inverses, so its UVs are 0.
 */
namespace Evtero.Glyph
{
    public class SubGlyph
    {
        public static readonly SubGlyph EmptySubGlyph = new SubGlyph(Rectangle.Empty, Point.Zero, 0, 0);
        public readonly Point Offset;
        public readonly int SourceWidth;
        public readonly int SourceHeight;
        public readonly float U1;
        public readonly float V1;
        public readonly float U2;
        public readonly float V2;

        public SubGlyph(Glyph glyph)
        {
            Offset = glyph.Offset;
            SourceWidth = glyph.SourceWidth;
            SourceHeight = glyph.SourceHeight;
            U1 = glyph.U1;
            V1 = glyph.V1;
            U2 = glyph.U2;
            V2 = glyph.V2;
        }

        public SubGlyph(Rectangle sourceRect, Point offset, float invTexWidth, float invTexHeight)
        {
            Offset = offset;
            SourceWidth = sourceRect.Width;
            SourceHeight = sourceRect.Height;
            U1 = sourceRect.X * invTexWidth;
            V1 = sourceRect.Y * invTexHeight;
            U2 = (sourceRect.X + SourceWidth) * invTexWidth;
            V2 = (sourceRect.Y + SourceHeight) * invTexHeight;
        }
    }
}
