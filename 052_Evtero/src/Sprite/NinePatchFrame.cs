/*
 * Splits a sprite frame's source rectangle into a three-by-three grid from a nine-patch rectangle.
 * It stores the pixel sizes of the outer columns and rows and the texture coordinates of the four
 * column edges and the four row edges.
 */
using Evtero.Graphics;

namespace Evtero.Sprite
{
    public class NinePatchFrame : SpriteFrame
    {
        public readonly Rectangle NinePatch;

        public readonly float Nu1;
        public readonly float Nv1;
        public readonly float Nu2;
        public readonly float Nv2;
        public readonly float Nu3;
        public readonly float Nv3;
        public readonly float Nu4;
        public readonly float Nv4;

        public readonly float LeftPartWidth;
        public readonly float TopPartHeight;
        public readonly float RightPartWidth;
        public readonly float BottomPartHeight;

        public NinePatchFrame(Rectangle sourceRect, Point offset, Size dimension, Rectangle ninePatchRectangle,
            float texInvWidth, float texInvHeight) : base(sourceRect, offset, dimension, texInvWidth, texInvHeight)
        {
            NinePatch = ninePatchRectangle;

            // The nine-patch rectangle is in the same space as RenderQuad, so the frame offset is
            // subtracted; the result is clamped to 0 through SourceWidth.
            LeftPartWidth = NinePatch.X - RenderQuad.X1;
            if (LeftPartWidth < 0) LeftPartWidth = 0;
            if (LeftPartWidth > SourceWidth) LeftPartWidth = SourceWidth;

            float middlePartWidth = NinePatch.Width;
            // The middle column is cut so it never runs past the source, and the right column
            // takes what remains: width 30, left 10 and middle 12 give right 8, while a middle of
            // 25 is cut to 20 and leaves right 0.
            if (middlePartWidth + LeftPartWidth > SourceWidth) middlePartWidth = SourceWidth - LeftPartWidth;

            RightPartWidth = SourceWidth - (LeftPartWidth + middlePartWidth);

            TopPartHeight = NinePatch.Y - RenderQuad.Y1;
            if (TopPartHeight < 0) TopPartHeight = 0;
            if (TopPartHeight > SourceHeight) TopPartHeight = SourceHeight;
            float middlePartHeight = NinePatch.Height;
            if (middlePartHeight + TopPartHeight > SourceHeight) middlePartHeight = SourceHeight - TopPartHeight;

            BottomPartHeight = SourceHeight - (TopPartHeight + middlePartHeight);

            // Nu4 and Nv4 always land on the source's far edge, since the three parts sum to the
            // source size.
            Nu1 = SourceX *             texInvWidth;
            Nu2 = (SourceX + LeftPartWidth) * texInvWidth;
            Nu3 = (SourceX + LeftPartWidth + middlePartWidth) * texInvWidth;
            Nu4 = (SourceX + LeftPartWidth + middlePartWidth + RightPartWidth) * texInvWidth;

            Nv1 = SourceY * texInvHeight;
            Nv2 = (SourceY + TopPartHeight) * texInvHeight;
            Nv3 = (SourceY + TopPartHeight + middlePartHeight) * texInvHeight;
            Nv4 = (SourceY + TopPartHeight + middlePartHeight + BottomPartHeight) * texInvHeight;
        }
    }
}
