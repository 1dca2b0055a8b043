/*
 * Places a texture region inside a box of Size using a stretch mode, a stretch direction and
 * alignments. GetDrawingSize and GetDrawingScale report the stretched size and scale through
 * Stretch.CalculateScale. Draw does its own scaling: it moves the origin for alignment, folds the
 * scale into the transform, and adds one quad whose rectangle keeps the unscaled frame size. In
 * Draw, an all-zero SourceFrame means the whole texture.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Graphics.Primitives;
using Evtero.Graphics.States;

namespace Evtero.Renderers
{
    public class TextureRenderer
    {
        public Texture2D Texture;

        public VAlignment VerticalAlignment;
        public HAlignment HorizontalAlignment;
        public StretchMode StretchMode;
        public StretchDirection StretchDirection;

        public Size Size;
        public Rectangle SourceFrame;

        public Vector2D SourceOffset
        {
            get { return new Vector2D(SourceFrame.X, SourceFrame.Y); }
            set
            {
                SourceFrame.X = (int)value.X;
                SourceFrame.Y = (int)value.Y;
            }
        }

        public Size SourceDimension
        {
            get { return new Size(SourceFrame.Width, SourceFrame.Height); }
            set
            {
                SourceFrame.Width = value.Width;
                SourceFrame.Height = value.Height;
            }
        }

        /// <summary>
        /// Takes the base size from SourceFrame, then Texture, then zero, scales it to Size, and
        /// rounds each side to the nearest int. For example, 64×32 with a scale of 1.5 gives 96×48.
        /// </summary>
        public void GetDrawingSize(out Size size)
        {
            if (!Rectangle.IsValueEmpty(ref SourceFrame))
            {
                size.Width = SourceFrame.Width;
                size.Height = SourceFrame.Height;
            }
            else if (Texture != null)
            {
                size.Width = Texture.Width;
                size.Height = Texture.Height;
            }
            else
            {
                size = Size.Empty;
            }

            Vector2D scale;
            Stretch.CalculateScale(StretchMode, StretchDirection, ref Size, ref size, out scale);

            // Adding 0.5 before the int cast rounds halves up for positive sizes.
            size.Width = (int)(size.Width * scale.X + 0.5f);
            size.Height = (int)(size.Height * scale.Y + 0.5f);
        }

        /// <summary>
        /// Chooses the base size the same way as GetDrawingSize but returns the unrounded scale.
        /// </summary>
        public void GetDrawingScale(out Vector2D scale)
        {
            Size size;

            if (!Rectangle.IsValueEmpty(ref SourceFrame))
            {
                size.Width = SourceFrame.Width;
                size.Height = SourceFrame.Height;
            }
            else if (Texture != null)
            {
                size.Width = Texture.Width;
                size.Height = Texture.Height;
            }
            else
            {
                size = Size.Empty;
            }

            Stretch.CalculateScale(StretchMode, StretchDirection, ref Size, ref size, out scale);
        }

        public void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, IQuadBatch quadBatch)
        {
            if (Texture != null)
            {
                var sourceFrame = SourceFrame;

                if (Rectangle.IsValueZero(ref sourceFrame))
                {
                    sourceFrame.X = 0;
                    sourceFrame.Y = 0;
                    sourceFrame.Width = Texture.Width;
                    sourceFrame.Height = Texture.Height;
                }

                RectangleF rect;
                float scale;

                // The default mode applies no scaling; the frame keeps its pixel size and only the
                // alignment shifts origin.
                switch (StretchMode)
                {
                    default:
                        switch (VerticalAlignment)
                        {
                            case VAlignment.Center:
                                // Offsets origin by the spare space, with >> 1 halving it. For
                                // example, a box height of 100 and a frame height of 60 move
                                // origin.Y by 20 for Center and 40 for Bottom; Top leaves it
                                // unchanged.
                                origin.Y -= (Size.Height - sourceFrame.Height) >> 1;
                                break;
                            case VAlignment.Bottom:
                                origin.Y -= (Size.Height - sourceFrame.Height);
                                break;
                        }

                        switch (HorizontalAlignment)
                        {
                            case HAlignment.Center:
                                origin.X -= (Size.Width - sourceFrame.Width) >> 1;
                                break;
                            case HAlignment.Right:
                                origin.X -= (Size.Width - sourceFrame.Width);
                                break;
                        }
                        break;
                    case StretchMode.Zoom:
                    case StretchMode.Uniform:
                        float multiX = (float)Size.Width / sourceFrame.Width;
                        float multiY = (float)Size.Height / sourceFrame.Height;

                        // Zoom takes the smaller ratio so the whole frame fits inside Size;
                        // Uniform takes the larger so the frame covers Size. For example, a
                        // 200×100 box and a 100×100 frame give ratios 2 and 1, so Zoom uses 1 and
                        // Uniform uses 2.
                        scale = StretchMode == StretchMode.Zoom
                            ? multiX < multiY ? multiX : multiY
                            : multiX > multiY ? multiX : multiY;

                        // DownOnly caps the scale at 1 and UpOnly keeps it at least 1; other
                        // directions leave it unchanged.
                        switch (StretchDirection)
                        {
                            case StretchDirection.DownOnly:
                                if (scale > 1f)
                                    scale = 1f;
                                break;
                            case StretchDirection.UpOnly:
                                if (scale < 1f)
                                    scale = 1f;
                                break;
                        }

                        switch (HorizontalAlignment)
                        {
                            case HAlignment.Center:
                                // Spare space is measured against the scaled frame width,
                                // truncated to int.
                                origin.X -= (Size.Width - (int)(sourceFrame.Width * scale)) >> 1;
                                break;
                            case HAlignment.Right:
                                origin.X -= (Size.Width - (int)(sourceFrame.Width * scale));
                                break;
                        }
                        switch (VerticalAlignment)
                        {
                            case VAlignment.Center:
                                origin.Y -= (Size.Height - (int)(sourceFrame.Height * scale)) >> 1;
                                break;
                            case VAlignment.Bottom:
                                origin.Y -= (Size.Height - (int)(sourceFrame.Height * scale));
                                break;
                        }

                        // The offsets above are in box pixels, but the quad keeps the frame size
                        // and grows through the scaled transform. Origin is therefore divided by
                        // the same scale.
                        float inverse = 1f / scale;
                        origin.X *= inverse;
                        origin.Y *= inverse;
                        Matrix2D.Scale(ref transform, scale, scale, out transform);
                        break;
                    case StretchMode.Fill:
                        // Width and height scale independently, so the aspect ratio may change.
                        float scaleX = (float)Size.Width / sourceFrame.Width;
                        float scaleY = (float)Size.Height / sourceFrame.Height;

                        switch (StretchDirection)
                        {
                            case StretchDirection.DownOnly:
                                if (scaleX > 1f) scaleX = 1f;
                                if (scaleY > 1f) scaleY = 1f;
                                break;
                            case StretchDirection.UpOnly:
                                if (scaleX < 1f) scaleX = 1f;
                                if (scaleY < 1f) scaleY = 1f;
                                break;
                        }

                        switch (HorizontalAlignment)
                        {
                            case HAlignment.Center:
                                origin.X -= (Size.Width - (int)(sourceFrame.Width * scaleX)) >> 1;
                                break;
                            case HAlignment.Right:
                                origin.X -= (Size.Width - (int)(sourceFrame.Width * scaleX));
                                break;
                        }

                        switch (VerticalAlignment)
                        {
                            case VAlignment.Center:
                                origin.Y -= (Size.Height - (int)(sourceFrame.Height * scaleY)) >> 1;
                                break;
                            case VAlignment.Bottom:
                                origin.Y -= (Size.Height - (int)(sourceFrame.Height * scaleY));
                                break;
                        }

                        // Converts the box-pixel offsets into unscaled quad space the same way,
                        // per axis.
                        origin.X /= scaleX;
                        origin.Y /= scaleY;
                        Matrix2D.Scale(ref transform, scaleX, scaleY, out transform);
                        break;
                }

                // The quad is always frame-sized at position; the transform carries all the
                // stretching.
                rect.X = position.X;
                rect.Y = position.Y;
                rect.Width = sourceFrame.Width;
                rect.Height = sourceFrame.Height;

                quadBatch.BeginBatch(Texture, 1);

                // Converts texel coordinates to 0–1 texture coordinates. For example, x 32 and
                // width 64 on a 256-wide texture give 0.125 to 0.375.
                float left = sourceFrame.X * Texture.InverseWidth;
                float top = sourceFrame.Y * Texture.InverseHeight;
                float right = (sourceFrame.X + sourceFrame.Width) * Texture.InverseWidth;
                float bottom = (sourceFrame.Y + sourceFrame.Height) * Texture.InverseHeight;

                quadBatch.AddQuad(ref rect, left, top, right, bottom, ref origin, ref transform, ref color);
            }
        }
    }
}
