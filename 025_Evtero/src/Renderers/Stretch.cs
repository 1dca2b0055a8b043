/*
 * Computes per-axis scale factors as size divided by bounds, shapes them by a stretch mode, and
 * limits them by a stretch direction. The integer Size overloads convert to SizeF, and every path
 * ends in the float out-parameter method, which holds the logic; the returning overloads just wrap
 * it.
 */
using Evtero.Renderers;

namespace Evtero.Renderers
{
    public static class Stretch
    {
        public static Vector2D CalculateScale(StretchMode stretchMode, StretchDirection stretchDirection, in SizeF size, in SizeF bounds)
        {
            CalculateScale(stretchMode, stretchDirection, in size, in bounds, out var scale);
            return scale;
        }

        public static Vector2D CalculateScale(StretchMode stretchMode, StretchDirection stretchDirection, in Size size, in Size bounds)
        {
            CalculateScale(stretchMode, stretchDirection, in size, in bounds, out var scale);
            return scale;
        }

        /// <summary>
        /// Ratios are size over bounds per axis, e.g. size 200x100 in bounds 100x100 gives 2 and 1.
        /// A zero bounds side yields infinity or NaN under float division.
        /// </summary>
        public static void CalculateScale(StretchMode stretchMode, StretchDirection stretchDirection, in SizeF size, in SizeF bounds, out Vector2D scale)
        {
            switch (stretchMode)
            {
                // Fill keeps both ratios, so the axes can scale differently: the example gives (2,
                // 1).
                case StretchMode.Fill:
                {
                    float scaleX = size.Width / bounds.Width;
                    float scaleY = size.Height / bounds.Height;
                      // DownOnly caps each axis at 1 and UpOnly raises each to at least 1, so the
                      // example becomes (1, 1) or stays (2, 1); any other direction leaves the
                      // ratios as computed.
                      switch (stretchDirection)
                    {
                        case StretchDirection.DownOnly:
                        {
                            if (scaleX > 1)
                                scaleX = 1;
                              if (scaleY > 1)
                                scaleY = 1;
                            break;
                        }

                        case StretchDirection.UpOnly:
                        {
                            if (scaleX < 1)
                                scaleX = 1;
                              if (scaleY < 1)
                                scaleY = 1;
                            break;
                        }
                    }

                    scale.X = scaleX;
                    scale.Y = scaleY;
                    return;
                }

                case StretchMode.Fit:
                case StretchMode.Outside:
                {
                    float scaleX = size.Width / bounds.Width;
                    float scaleY = size.Height / bounds.Height;
                    float fScale;
                    // Fit takes the smaller ratio and Outside the larger, giving one uniform
                    // factor: the example gives 1 for Fit and 2 for Outside.
                    if (stretchMode == StretchMode.Fit)
                        fScale = scaleX < scaleY ? scaleX : scaleY;
                    else
                        fScale = scaleX > scaleY ? scaleX : scaleY;
                    switch (stretchDirection)
                    {
                        case StretchDirection.DownOnly:
                        {
                            if (fScale > 1)
                                fScale = 1;
                            break;
                        }

                        case StretchDirection.UpOnly:
                        {
                            if (fScale < 1)
                                fScale = 1;
                            break;
                        }
                    }

                    scale.X = fScale;
                    scale.Y = fScale;
                    return;
                }

                // Any other mode returns a scale of one on both axes, whatever the direction.
                default:
                {
                    scale = Vector2D.One;
                    return;
                }
            }
        }

        public static void CalculateScale(StretchMode stretchMode, StretchDirection stretchDirection, in Size size, in Size bounds, out Vector2D scale)
            => CalculateScale(stretchMode, stretchDirection, new SizeF(size.Width, size.Height), new SizeF(bounds.Width, bounds.Height), out scale);
    }
}
