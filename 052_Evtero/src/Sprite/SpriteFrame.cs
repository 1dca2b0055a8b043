/*
 * Describes one frame inside a texture: its full logical size, the source rectangle it samples,
 * and a render quad placed at an offset within the logical area, with texture coordinates for that
 * source.
 */
using Evtero.Graphics;

namespace Evtero.Sprite
{
    public class SpriteFrame
    {
        public RenderQuad RenderQuad;

        public readonly int Width;
        public readonly int Height;
        public readonly float InverseWidth;
        public readonly float InverseHeight;

        public readonly int SourceX;
        public readonly int SourceY;
        public readonly int SourceWidth;
        public readonly int SourceHeight;

        /// <summary>
        /// A frame covering a whole width-by-height texture, so its UVs run from 0 to 1.
        /// </summary>
        public static SpriteFrame Create(int width, int height) => new SpriteFrame(new Rectangle(0, 0, width, height), Point.Zero,
            new Size(width, height), 1F / width, 1F / height);

        public SpriteFrame(Rectangle sourceRect, Point offset, Size dimension
            , float texInvWidth, float texInvHeight)
        {
            Width = dimension.Width;
            Height = dimension.Height;
            InverseWidth = 1F / Width;
            InverseHeight = 1F / Height;

            SourceWidth = sourceRect.Width;
            SourceHeight = sourceRect.Height;
            SourceX = sourceRect.X;
            SourceY = sourceRect.Y;

            // The quad has the source size and is placed at the offset, so it can be smaller than
            // Width by Height.
            RenderQuad.X1 = offset.X;
            RenderQuad.Y1 = offset.Y;
            RenderQuad.X2 = offset.X + SourceWidth;
            RenderQuad.Y2 = offset.Y + SourceHeight;

            // Pixel coordinates times the inverse texture size give UVs: source X 64 and width 32
            // on a 256-wide texture give U1 0.25 and U2 0.375.
            RenderQuad.U1 = SourceX * texInvWidth;
            RenderQuad.V1 = SourceY * texInvHeight;
            RenderQuad.U2 = (SourceX + SourceWidth) * texInvWidth;
            RenderQuad.V2 = (SourceY + SourceHeight) * texInvHeight;
        }

        public Rectangle SourceRectangle => new Rectangle(SourceX, SourceY, SourceWidth, SourceHeight);

        public Size Dimension => new Size(Width, Height);
    }
}
