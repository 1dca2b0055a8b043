/*
 * Measures and draws the current frame of a sprite sheet inside the Size box, following the
 * stretch mode, stretch direction and both alignments. GetDrawingSize and GetDrawingScale get the
 * scale from Stretch.CalculateScale. Draw works out its own scale for each mode, shifts the origin
 * to align the scaled frame, divides the origin by that scale and folds the scale into the
 * transform before adding one quad. With no sheet the results are an empty size and a unit scale,
 * and nothing is drawn.
 */
using Evtero.Graphics.Batching;
using Evtero.Sprite;
using System.Diagnostics;

namespace Evtero.Renderers
{
    public class SpriteRenderer : AbstractSpriteRenderer
    {
        public StretchMode StretchMode;
        public StretchDirection StretchDirection;

        public override void GetDrawingSize(out Size size)
        {
            size = Size.Empty;
            if (SpriteFrameSheet != null)
            {
                SpriteFrame frame = SpriteFrameSheet.FrameArray[Frame];
                size.Width = frame.Width;
                size.Height = frame.Height;
                Vector2D scale;
                Stretch.CalculateScale(StretchMode, StretchDirection, Size, size, out scale);
                // Adding 0.5 before truncating rounds to the nearest pixel for positive sizes. A
                // width of 33 at scale 1.5 is 49.5, which becomes 50.
                size.Width = (int)(size.Width * scale.X + 0.5f);
                size.Height = (int)(size.Height * scale.Y + 0.5f);
            }
        }
        public override void GetDrawingScale(out Vector2D scale)
        {
            scale = Vector2D.One;
            if (SpriteFrameSheet != null)
            {
                SpriteFrame frame = SpriteFrameSheet.FrameArray[Frame];
                Size size;
                size.Width = frame.Width;
                size.Height = frame.Height;
                Stretch.CalculateScale(StretchMode, StretchDirection, Size, size, out scale);
            }
        }

        public override void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, IQuadBatch quadBatch)
        {
            if (SpriteFrameSheet != null)
            {
                SpriteFrame frame = SpriteFrameSheet.FrameArray[Frame];
                switch (StretchMode)
                {
                    case StretchMode.None:
                    {
                        switch (VerticalAlignment)
                        {
                            // Subtracting half the free space from the origin centres the frame. A
                            // box 100 high with a frame 60 high gives origin.Y -= 20, and a frame
                            // taller than the box gives a negative shift.
                            case VAlignment.Center: origin.Y -= (Size.Height - frame.Height) >> 1; break;
                            case VAlignment.Bottom: origin.Y -= (Size.Height - frame.Height); break;
                        }
                        switch (HorizontalAlignment)
                        {
                            case HAlignment.Center: origin.X -= (Size.Width - frame.Width) >> 1; break;
                            case HAlignment.Right: origin.X -= (Size.Width - frame.Width); break;
                        }
                        break;
                    }
                    case StretchMode.BestFit:
                    case StretchMode.BestFill:
                    {
                        float widthRatio = Size.Width * frame.InverseWidth;
                        float heightRatio = Size.Height * frame.InverseHeight;
                        // BestFit takes the smaller ratio so the whole frame fits, and BestFill
                        // takes the larger so the box is covered. For a 200x100 box and a 100x100
                        // frame the ratios are 2 and 1, so BestFit uses 1 and BestFill uses 2.
                        float scaleFactor = StretchMode == StretchMode.BestFit
                            ? widthRatio < heightRatio ? widthRatio : heightRatio
                            : widthRatio > heightRatio ? widthRatio : heightRatio;

                        // DownOnly caps the factor at 1 and UpOnly raises it to at least 1. Other
                        // directions leave it as computed.
                        switch (StretchDirection)
                        {
                            case StretchDirection.DownOnly:
                                if (scaleFactor > 1.0f) scaleFactor = 1.0f;
                                break;
                            case StretchDirection.UpOnly:
                                if (scaleFactor < 1.0f) scaleFactor = 1.0f;
                                break;
                        }

                        switch (HorizontalAlignment)
                        {
                            // The scaled frame width is truncated to whole pixels before the free
                            // space is halved.
                            case HAlignment.Center: origin.X -= (Size.Width - (int)(frame.Width * scaleFactor)) >> 1; break;
                            case HAlignment.Right: origin.X -= (Size.Width - (int)(frame.Width * scaleFactor)); break;
                        }
                        switch (VerticalAlignment)
                        {
                            case VAlignment.Center: origin.Y -= (Size.Height - (int)(frame.Height * scaleFactor)) >> 1; break;
                            case VAlignment.Bottom: origin.Y -= (Size.Height - (int)(frame.Height * scaleFactor)); break;
                        }

                        // The origin moves into the unscaled frame space that the scaled transform
                        // expects. An alignment offset of -50 with factor 2 becomes -25.
                        float t = 1 / scaleFactor;
                        origin.X *= t;
                        origin.Y *= t;
                        Matrix2D.Scale(ref transform, scaleFactor, scaleFactor, out transform);
                        break;
                    }
                    case StretchMode.Fill:
                    {
                        // Fill scales each axis on its own, so the frame's aspect ratio can
                        // change.
                        float sx = (float)Size.Width * frame.InverseWidth;
                        float sy = (float)Size.Height * frame.InverseHeight;
                        switch (StretchDirection)
                        {
                            case StretchDirection.DownOnly:
                                if (sx > 1.0f) sx = 1.0f;
                                if (sy > 1.0f) sy = 1.0f;
                                break;
                            case StretchDirection.UpOnly:
                                if (sx < 1.0f) sx = 1.0f;
                                if (sy < 1.0f) sy = 1.0f;
                                break;
                        }

                        switch (HorizontalAlignment)
                        {
                            case HAlignment.Center: origin.X -= (Size.Width - (int)(frame.Width * sx)) >> 1; break;
                            case HAlignment.Right: origin.X -= (Size.Width - (int)(frame.Width * sx)); break;
                        }
                        switch (VerticalAlignment)
                        {
                            case VAlignment.Center: origin.Y -= (Size.Height - (int)(frame.Height * sy)) >> 1; break;
                            case VAlignment.Bottom: origin.Y -= (Size.Height - (int)(frame.Height * sy)); break;
                        }

                        // As in the best-fit case, the origin is divided by the scale, here
                        // separately for each axis.
                        origin.X /= sx;
                        origin.Y /= sy;
                        Matrix2D.Scale(ref transform, sx, sy, out transform);
                        break;
                    }
                }
                // A stretch mode not matched above leaves the origin and transform as they were,
                // so the frame is drawn at its own size.
                quadBatch.BeginBatch(SpriteFrameSheet.Texture);
                quadBatch.AddQuad(ref frame.RenderQuad, ref position, ref origin, ref transform, ref color);
            }
        }

        /// <summary>
        /// Compiled into calls only in DEBUG builds. It marks a transformed sprite's bounds with an
        /// untextured quad in the debug colour.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckTransform(Vector2D position, Vector2D origin, Matrix2D transform, Size bounds, IQuadBatch quadBatch)
        {
            if (Dev.DebugOptions.MarkTransformedSprites && !Matrix2D.Equals(transform, Matrix2D.Identity))
            {
                RectangleF quad = new RectangleF(position.X, position.Y, bounds.Width, bounds.Height);
                quadBatch.BeginBatch(null);
                var markColor = Dev.DebugOptions.DefaultTransformedSpritesColor;
                quadBatch.AddQuad(ref quad, 0, 0, 0, 0, ref origin, ref transform, ref markColor);
            }
        }
    }
}
