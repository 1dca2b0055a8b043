/*
 * Draws a sprite frame as a nine-patch that fills Size. Corner pieces keep their pixel size and
 * the middle row and column stretch; when the corners do not fit, they shrink in proportion. Draw
 * first aligns the origin within Size and works out the space available. It then splits that space
 * into part sizes and emits nine quads in one batch from a single position, placing each piece by
 * lowering the origin. Drawing size is always Size and scale always one, because stretching takes
 * the place of scaling.
 */
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using static Evtero.Graphics.Mesh;
using static Evtero.Renderers.AbstractSpriteRenderer;

namespace Evtero.Renderers
{
    public class NinePatchRenderer : AbstractSpriteRenderer
    {
        public override void GetDrawingSize(out Size size)
        {
            size = Size;
        }

        public override void GetDrawingScale(out Vector2D scale)
        {
            scale = Vector2D.One;
        }

        public override void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color,
            IQuadBatch quadBatch)
        {
            if (SpriteFrameSheet != null)
            {
                // The cast requires the current frame to be a NinePatchFrame; any other frame type
                // throws InvalidCastException.
                var sourceFrame = (NinePatchFrame)SpriteFrameSheet.FrameArray[Frame];
                // Alignment replaces the caller's origin with an edge or the middle of Size, while
                // None keeps it; the shift halves with truncation, so a height of 101 gives 50.
                switch (VerticalAlignment)
                {
                    case VAlignment.None:
                        break;
                    case VAlignment.Top:
                        origin.Y = 0;
                        break;
                    case VAlignment.Center:
                        origin.Y = Size.Height >> 1;
                        break;
                    case VAlignment.Bottom:
                        origin.Y = Size.Height;
                        break;
                }
                switch (HorizontalAlignment)
                {
                    case HAlignment.None:
                        break;
                    case HAlignment.Left:
                        origin.X = 0;
                        break;
                    case HAlignment.Center:
                        origin.X = Size.Width >> 1;
                        break;
                    case HAlignment.Right:
                        origin.X = Size.Width;
                        break;
                }

                // Available width is Size.Width adjusted by the gap between the frame's Width and
                // SourceWidth, for example 100 - 40 + 36 = 96; zero or less draws nothing.
                int maxWidth = Size.Width - sourceFrame.Width + sourceFrame.SourceWidth;
                if (maxWidth <= 0)
                    return;
                int maxHeight = Size.Height - sourceFrame.Height + sourceFrame.SourceHeight;
                if (maxHeight <= 0)
                    return;

                // Moving the origin by the render quad's top-left corner shifts the whole patch by
                // that offset.
                origin.X -= sourceFrame.RenderQuad.X1;
                origin.Y -= sourceFrame.RenderQuad.Y1;

                float partWidth1 = sourceFrame.LeftPartWidth, partWidth3 = sourceFrame.RightPartWidth,
                    partHeight1 = sourceFrame.TopPartHeight, partHeight3 = sourceFrame.BottomPartHeight;
                float extraWidth = 0, extraHeight = 0;
                // Corners that overflow shrink together: left and right parts of 30 each with
                // maxWidth 40 give a multiplier of 40/60, parts of 20 and no middle column.
                // Otherwise the remainder stretches the middle: with maxWidth 96 and parts of 30,
                // extraWidth is 36.
                if (partWidth1 + partWidth3 > maxWidth)
                {
                    float multiplier = maxWidth / (partWidth1 + partWidth3);
                    partWidth1 *= multiplier;
                    partWidth3 *= multiplier;
                }
                else extraWidth = (float)maxWidth - partWidth1 - partWidth3;
                if (partHeight1 + partHeight3 > maxHeight)
                {
                    float multiplier = maxHeight / (partHeight1 + partHeight3);
                    partHeight1 *= multiplier;
                    partHeight3 *= multiplier;
                }
                else extraHeight = (float)maxHeight - partHeight1 - partHeight3;

                // Every piece uses this same position; only the quad's size and pixelOrigin
                // change, and subtracting an offset from the origin moves the piece right or down
                // by it, so the transform pivots all nine about one point.
                var quad = new RectangleF(position.X, position.Y, partWidth1, partHeight1);
                var pixelOrigin = origin;
                // All nine quads share the sheet texture; the piece in column c and row r samples
                // from Nu c to Nu c+1 and from Nv r to Nv r+1.
                quadBatch.BeginBatch(SpriteFrameSheet.Texture, 9);
                //Row 1
                quadBatch.AddQuad(ref quad, sourceFrame.Nu1, sourceFrame.Nv1, sourceFrame.Nu2, sourceFrame.Nv2,
                    ref pixelOrigin, ref transform, ref color);
                quad.Width = extraWidth;
                pixelOrigin.X = origin.X - partWidth1;
                quadBatch.AddQuad(ref quad, sourceFrame.Nu2, sourceFrame.Nv1, sourceFrame.Nu3, sourceFrame.Nv2,
                    ref pixelOrigin, ref transform, ref color);
                quad.Width = partWidth3;
                pixelOrigin.X = origin.X - partWidth1 - extraWidth;
                quadBatch.AddQuad(ref quad, sourceFrame.Nu3, sourceFrame.Nv1, sourceFrame.Nu4, sourceFrame.Nv2,
                    ref pixelOrigin, ref transform, ref color);

                //Row 2
                quad.Width = partWidth1; quad.Height = extraHeight;
                pixelOrigin.X = origin.X;
                // Row 2 sits below the top row; when the corners were shrunk, extraHeight is zero
                // and this row's quads have no height but are still added.
                pixelOrigin.Y = origin.Y - partHeight1;
                quadBatch.AddQuad(ref quad, sourceFrame.Nu1, sourceFrame.Nv2, sourceFrame.Nu2, sourceFrame.Nv3,
                    ref pixelOrigin, ref transform, ref color);
                quad.Width = extraWidth;
                pixelOrigin.X = origin.X - partWidth1;
                quadBatch.AddQuad(ref quad, sourceFrame.Nu2, sourceFrame.Nv2, sourceFrame.Nu3, sourceFrame.Nv3,
                    ref pixelOrigin, ref transform, ref color);
                quad.Width = partWidth3;
                pixelOrigin.X = origin.X - partWidth1 - extraWidth;
                quadBatch.AddQuad(ref quad, sourceFrame.Nu3, sourceFrame.Nv2, sourceFrame.Nu4, sourceFrame.Nv3,
                    ref pixelOrigin, ref transform, ref color);

                //Row 3
                quad.Width = partWidth1; quad.Height = partHeight3;
                pixelOrigin.X = origin.X;
                // Row 3 is offset by the top height plus the stretched middle height.
                pixelOrigin.Y = origin.Y - partHeight1 - extraHeight;
                quadBatch.AddQuad(ref quad, sourceFrame.Nu1, sourceFrame.Nv3, sourceFrame.Nu2, sourceFrame.Nv4,
                    ref pixelOrigin, ref transform, ref color);
                quad.Width = extraWidth;
                pixelOrigin.X = origin.X - partWidth1;
                quadBatch.AddQuad(ref quad, sourceFrame.Nu2, sourceFrame.Nv3, sourceFrame.Nu3, sourceFrame.Nv4,
                    ref pixelOrigin, ref transform, ref color);
                quad.Width = partWidth3;
                pixelOrigin.X = origin.X - partWidth1 - extraWidth;
                quadBatch.AddQuad(ref quad, sourceFrame.Nu3, sourceFrame.Nv3, sourceFrame.Nu4, sourceFrame.Nv4,
                    ref pixelOrigin, ref transform, ref color);
            }
        }
    }
}
