/*
 * Instance-style extension methods for the RectangleF struct; each passes the value by readonly
 * reference, avoiding a copy, to the matching static RectangleF helper and returns its result
 * unchanged.
 */
namespace Evtero
{
    public static class RectangleFExtension
    {
        public static bool IsZero(this in RectangleF rectangle)
        {
            return RectangleF.IsValueZero(rectangle);
        }

        public static bool IsEmpty(this in RectangleF rectangle)
        {
            return RectangleF.IsValueEmpty(rectangle);
        }

        public static bool IsInvalid(this in RectangleF rectangle)
        {
            return RectangleF.IsValueInvalid(rectangle);
        }

        public static float Right(this in RectangleF rectangle)
        {
            return RectangleF.GetRight(rectangle);
        }

        public static float Bottom(this in RectangleF rectangle)
        {
            return RectangleF.GetBottom(rectangle);
        }

        public static Vector2D Position(this in RectangleF rectangle)
        {
            RectangleF.GetPosition(rectangle, out var position);
            return position;
        }

        /// <summary>
        /// ToSizeF reports through an out parameter; the local receives it and is returned by
        /// value, so callers get their own SizeF copy.
        /// </summary>
        public static SizeF Size(this in RectangleF rectangle)
        {
            RectangleF.ToSizeF(rectangle, out var size);
            return size;
        }
    }
}
