/*
 * Fills a box of Size by repeating one sprite frame instead of stretching it. On each axis, Draw
 * splits the box into a leading partial tile, a run of whole tiles and a trailing partial tile.
 * The split is chosen by alignment or, for other alignments, by Offset used as a scroll amount.
 * Corner, edge and inner quads then go into one batch. Frames are treated as cells of frame.Width
 * × frame.Height whose pixels start at RenderQuad.X1/Y1 and span SourceWidth × SourceHeight, so
 * each partial slice is trimmed against those pixels. Every quad keeps position and is placed by
 * subtracting cell offsets from origin.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public class TileRenderer : AbstractSpriteRenderer
    {
        public Vector2D Offset;

        /// <summary>
        /// Reports Size unchanged, because tiling fills the box at the frame's own scale.
        /// </summary>
        public override void GetDrawingSize(out Size size)
        {
            size = Size;
        }

        /// <summary>
        /// Always One, for the same reason.
        /// </summary>
        public override void GetDrawingScale(out Vector2D scale)
        {
            scale = Vector2D.One;
        }

        public override void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, IQuadBatch quadBatch)
        {
            if (SpriteFrameSheet != null)
            {
                var frame = SpriteFrameSheet.FrameArray[Frame];

                // On the vertical axis, startY is how far into the frame cell the first slice
                // begins, trimTopHeight is the height of that leading slice, tileTopCount is the
                // number of whole tiles, and trimBottomHeight is the trailing slice. The X names
                // mirror these.
                int startX;
                int startY;
                int tileTopCount;
                int trimTopHeight;
                int trimBottomHeight;

                int tileLeftCount;
                int trimLeftWidth;
                int trimRightWidth;

                switch (VerticalAlignment)
                {
                    case VAlignment.Center:
                        // Subtraction binds before |, so this is (Size.Height / frame.Height − 1)
                        // | 1, an odd count that keeps one whole tile on the centre line. For
                        // example, quotients 1, 3 and 4 give 1, 3 and 3.
                        tileTopCount = Size.Height / frame.Height - 1 | 1;

                        // Happens only when the box is shorter than one frame, because a quotient
                        // of 0 gives −1 | 1 = −1.
                        if (tileTopCount < 0)
                        {
                            tileTopCount = 0;
                            trimTopHeight = Size.Height;
                            trimBottomHeight = 0;
                            // Shows the middle part of a single tile. For example, a box of 60 and
                            // a frame of 100 give startY 20, so rows 20 to 80 of the frame are
                            // shown.
                            startY = (frame.Height - trimTopHeight) >> 1;
                        }
                        else
                        {
                            // Splits the leftover evenly above and below. For example, a box of
                            // 250 and a frame of 100 give one tile, 75 above, 75 below and startY
                            // 25.
                            trimTopHeight = (Size.Height - (tileTopCount * frame.Height)) >> 1;
                            trimBottomHeight = trimTopHeight;
                            startY = frame.Height - trimTopHeight;
                        }
                        break;
                    case VAlignment.Bottom:
                        // Whole tiles sit against the bottom edge, and the leftover at the top
                        // shows the lower end of a frame.
                        tileTopCount = Size.Height / frame.Height;
                        trimTopHeight = Size.Height - (frame.Height * tileTopCount);
                        startY = frame.Height - trimTopHeight;
                        trimBottomHeight = 0;
                        break;
                    case VAlignment.Top:
                        startY = 0;
                        trimTopHeight = 0;
                        // Whole tiles start at the top edge, and the leftover becomes the trailing
                        // slice.
                        tileTopCount = Size.Height / frame.Height;
                        trimBottomHeight = Size.Height - (frame.Height * tileTopCount);
                        break;
                    default:
                        // C# % keeps the sign of the left operand, so a negative remainder is
                        // wrapped into 0..frame.Height−1. For example, Offset.Y −30 with a frame
                        // of 100 gives 70.
                        startY = (int)Offset.Y % frame.Height;

                        if (startY < 0)
                        {
                            startY = frame.Height + startY;
                        }

                        // With startY 70, a box of 250 and a frame of 100, this gives a leading
                        // slice of 30, two whole tiles and a trailing slice of 20.
                        trimTopHeight = frame.Height - startY;
                        tileTopCount = (Size.Height - trimTopHeight) / frame.Height;
                        trimBottomHeight = Size.Height - trimTopHeight - (frame.Height * tileTopCount);
                        break;
                }

                switch (HorizontalAlignment)
                {
                    case HAlignment.Center:
                        // Uses the same odd-count centring as the vertical case, applied to the
                        // width.
                        tileLeftCount = Size.Width / frame.Width - 1 | 1;

                        if (tileLeftCount < 0)
                        {
                            tileLeftCount = 0;
                            trimLeftWidth = Size.Width;
                            trimRightWidth = 0;
                            startX = (frame.Width - trimLeftWidth) >> 1;
                        }
                        else
                        {
                            trimLeftWidth = (Size.Width - (tileLeftCount * frame.Width)) >> 1;
                            trimRightWidth = trimLeftWidth;
                            startX = frame.Width - trimLeftWidth;
                        }
                        break;
                    case HAlignment.Left:
                        startX = 0;
                        trimLeftWidth = 0;
                        tileLeftCount = Size.Width / frame.Width;
                        trimRightWidth = Size.Width - (frame.Width * tileLeftCount);
                        break;
                    case HAlignment.Right:
                        tileLeftCount = Size.Width / frame.Width;
                        trimLeftWidth = Size.Width - (frame.Width * tileLeftCount);
                        startX = frame.Width - trimLeftWidth;
                        trimRightWidth = 0;
                        break;
                    default:
                        // Scrolls horizontally by Offset.X, wrapped the same way as the vertical
                        // offset.
                        startX = (int)Offset.X % frame.Width;

                        if (startX < 0)
                        {
                            startX = frame.Width + startX;
                        }

                        trimLeftWidth = frame.Width - startX;
                        tileLeftCount = (Size.Width - trimLeftWidth) / frame.Width;
                        trimRightWidth = Size.Width - trimLeftWidth - (frame.Width * tileLeftCount);
                        break;
                }

                // The scroll branch can make the leading slice wider than a box that is narrower
                // than one frame; the slice is cut back to the box.
                if (trimLeftWidth > Size.Width)
                {
                    trimLeftWidth = Size.Width;
                }

                if (trimTopHeight > Size.Height)
                {
                    trimTopHeight = Size.Height;
                }

                // Calculate the sizes of sprite

                float middleWidth = frame.SourceWidth;
                // middleWidth and middleX describe the part of the sprite's pixels that falls in
                // the leading slice: its width, and how far into the source it starts.
                float middleX = 0;

                // Gives where the pixels begin relative to the start of the leading slice; a
                // negative value means the slice cuts into them.
                float posX = frame.RenderQuad.X1 - startX;

                if (posX < 0)
                {
                    // For example, with a cell of 100, pixels at X1 10 with SourceWidth 80, and
                    // startX 25, posX is −15. So 65 pixels are drawn, starting 15 into the source.
                    middleWidth += posX;
                    middleX = -posX;
                    posX = 0;
                }

                // The trailing slice shows the cell from its left edge, so its visible pixel width
                // is trimRightWidth minus X1, capped at SourceWidth. In the example above, a
                // trailing slice of 75 gives 65. Values of zero or less are skipped by the > 0
                // checks below.
                float rightWidth = trimRightWidth - frame.RenderQuad.X1;

                if (rightWidth > frame.SourceWidth)
                {
                    rightWidth = frame.SourceWidth;
                }

                float middleHeight = frame.SourceHeight;
                float middleY = 0;

                float posY = frame.RenderQuad.Y1 - startY;
                if (posY < 0)
                {
                    middleHeight += posY;
                    middleY = -posY;
                    posY = 0;
                }

                // Computes the bottom slice the same way, measured from the top of the cell.
                float bottomHeight = trimBottomHeight - frame.RenderQuad.Y1;

                if (bottomHeight > frame.SourceHeight)
                {
                    bottomHeight = frame.SourceHeight;
                }

                // Keeps the leading pixels from spilling past the end of the leading slice.
                if (middleWidth + posX > trimLeftWidth)
                {
                    middleWidth = trimLeftWidth - posX;
                }

                if (middleHeight + posY > trimTopHeight)
                {
                    middleHeight = trimTopHeight - posY;
                }

                // Calculate the UV

                var texture = SpriteFrameSheet.Texture;
                Vector2D localOrigin = new Vector2D();

                // The first quad is the top-left corner. Later pieces reuse drawingRect and change
                // only its width, its height and the UVs.
                RectangleF drawingRect = new RectangleF(position.X, position.Y, middleWidth, middleHeight);
                // u, v, s and t are the 0–1 texture coordinates of the piece's left, top, right
                // and bottom edges.
                float u = (frame.SourceX + middleX) * texture.InverseWidth;
                float v = (frame.SourceY + middleY) * texture.InverseHeight;
                float s = u + middleWidth * texture.InverseWidth;
                float t = v + middleHeight * texture.InverseHeight;

                // An upper bound on the quads added: two corners plus a row of tiles on the top
                // and bottom, a column on each side, and the inner grid. Pieces of zero size are
                // skipped, so fewer quads may be added.
                quadBatch.BeginBatch(texture, tileTopCount * 2 + tileLeftCount * 2 + tileTopCount * tileLeftCount + 4);

                // The top row is drawn only if the leading vertical slice holds any sprite pixels.
                if (middleHeight > 0)
                {
                    localOrigin.X = origin.X - posX;
                    localOrigin.Y = origin.Y - posY;

                    // Top-left
                    if (middleWidth > 0f)
                    {
                        quadBatch.AddQuad(ref drawingRect, u, v, s, t, ref localOrigin, ref transform, ref color);
                    }

                    // Whole-width edge tiles start past the leading slice, are offset by X1 to
                    // reach the pixels, and step one cell per tile.
                    localOrigin.X = origin.X - (trimLeftWidth + frame.RenderQuad.X1);
                    drawingRect.Width = frame.SourceWidth;

                    // Top
                    u = frame.SourceX * texture.InverseWidth;
                    s = u + frame.SourceWidth * texture.InverseWidth;

                    for (int i = 0; i < tileLeftCount; i++)
                    {
                        quadBatch.AddQuad(ref drawingRect, u, v, s, t, ref localOrigin, ref transform, ref color);

                        localOrigin.X -= frame.Width;
                    }

                    // Top-right
                    if (rightWidth > 0f)
                    {
                        // localOrigin is where the loop left it, one cell past the last tile. The
                        // trailing slice uses the left part of the source pixels, so u starts at
                        // SourceX.
                        drawingRect.Width = rightWidth;

                        u = frame.SourceX * texture.InverseWidth;
                        s = u + rightWidth * texture.InverseWidth;

                        quadBatch.AddQuad(ref drawingRect, u, v, s, t, ref localOrigin, ref transform, ref color);
                    }
                }

                // The left and right edge columns use full-height source rows.
                if (tileTopCount > 0)
                {
                    drawingRect.Height = frame.SourceHeight;

                    v = frame.SourceY * texture.InverseHeight;
                    t = v + frame.SourceHeight * texture.InverseHeight;

                    if (middleWidth > 0f)
                    {
                        localOrigin.X = origin.X - posX;
                        localOrigin.Y = origin.Y - (trimTopHeight + frame.RenderQuad.Y1);
                        drawingRect.Width = middleWidth;

                        u = (frame.SourceX + middleX) * texture.InverseWidth;
                        s = u + middleWidth * texture.InverseWidth;

                        // Left
                        for (int i = 0; i < tileTopCount; i++)
                        {
                            quadBatch.AddQuad(ref drawingRect, u, v, s, t, ref localOrigin, ref transform, ref color);

                            localOrigin.Y -= frame.Height;
                        }
                    }

                    if (rightWidth > 0f)
                    {
                        // The right column sits after the leading slice and all whole tiles.
                        localOrigin.X = origin.X - (trimLeftWidth + frame.RenderQuad.X1 + frame.Width * tileLeftCount);
                        localOrigin.Y = origin.Y - (trimTopHeight + frame.RenderQuad.Y1);
                        drawingRect.Width = rightWidth;

                        u = frame.SourceX * texture.InverseWidth;
                        s = u + rightWidth * texture.InverseWidth;

                        // Right
                        for (int i = 0; i < tileTopCount; i++)
                        {
                            quadBatch.AddQuad(ref drawingRect, u, v, s, t, ref localOrigin, ref transform, ref color);

                            localOrigin.Y -= frame.Height;
                        }
                    }
                }

                // The bottom row mirrors the top row, using the first bottomHeight rows of the
                // source.
                if (bottomHeight > 0f)
                {
                    drawingRect.Height = bottomHeight;

                    v = frame.SourceY * texture.InverseHeight;
                    t = v + bottomHeight * texture.InverseHeight;

                    localOrigin.X = origin.X - posX;
                    // Places the bottom row below the leading slice and all whole rows.
                    localOrigin.Y = origin.Y - (trimTopHeight + frame.RenderQuad.Y1 + (frame.Height * tileTopCount));

                    // Bottom-left
                    if (middleWidth > 0f)
                    {
                        drawingRect.Width = middleWidth;

                        u = (frame.SourceX + middleX) * texture.InverseWidth;
                        s = u + middleWidth * texture.InverseWidth;

                        quadBatch.AddQuad(ref drawingRect, u, v, s, t, ref localOrigin, ref transform, ref color);
                    }

                    localOrigin.X = origin.X - (trimLeftWidth + frame.RenderQuad.X1);
                    drawingRect.Width = frame.SourceWidth;

                    // Bottom
                    u = frame.SourceX * texture.InverseWidth;
                    s = u + frame.SourceWidth * texture.InverseWidth;

                    for (int i = 0; i < tileLeftCount; i++)
                    {
                        quadBatch.AddQuad(ref drawingRect, u, v, s, t, ref localOrigin, ref transform, ref color);

                        localOrigin.X -= frame.Width;
                    }

                    // Bottom-right
                    if (rightWidth > 0f)
                    {
                        drawingRect.Width = rightWidth;

                        u = frame.SourceX * texture.InverseWidth;
                        s = u + rightWidth * texture.InverseWidth;

                        quadBatch.AddQuad(ref drawingRect, u, v, s, t, ref localOrigin, ref transform, ref color);
                    }
                }

                if (tileLeftCount > 0 && tileTopCount > 0)
                {
                    // Only the slice offsets are subtracted here, not RenderQuad.X1/Y1, because
                    // this overload is given the whole RenderQuad.
                    localOrigin.Y = origin.Y - trimTopHeight;

                    for (int i = 0; i < tileTopCount; i++)
                    {
                        localOrigin.X = origin.X - trimLeftWidth;

                        for (int j = 0; j < tileLeftCount; j++)
                        {
                            // Uses the frame's RenderQuad as it is, drawn at position.
                            quadBatch.AddQuad(ref frame.RenderQuad, ref position, ref localOrigin, ref transform, ref color);

                            localOrigin.X -= frame.Width;
                        }

                        localOrigin.Y -= frame.Height;
                    }
                }
            }
        }
    }
}
