/*
 * Instance-style extension methods for the Rectangle struct; each passes the value by readonly
 * reference, avoiding a copy, to the matching static Rectangle helper and returns its result
 * unchanged.
 */
namespace Evtero
{
    public static class RectangleExtension
    {
        public static bool IsZero(this in Rectangle rectangle)
        {
            return Rectangle.IsValueZero(rectangle);
        }

        public static bool IsEmpty(this in Rectangle rectangle)
        {
            return Rectangle.IsValueEmpty(rectangle);
        }

        public static bool IsInvalid(this in Rectangle rectangle)
        {
            return Rectangle.IsValueInvalid(rectangle);
        }

        public static int Right(this in Rectangle rectangle)
        {
            return Rectangle.GetRight(rectangle);
        }

        public static int Bottom(this in Rectangle rectangle)
        {
            return Rectangle.GetBottom(rectangle);
        }

        /// <summary>
        /// GetPosition reports through an out parameter; the local receives it and is returned by
        /// value, so callers get their own copy.
        /// </summary>
        public static Vector2D Position(this in Rectangle rectangle)
        {
            Rectangle.GetPosition(rectangle, out var position);
            return position;
        }

        public static Size Size(this in Rectangle rectangle)
        {
            Rectangle.ToSize(rectangle, out var size);
            return size;
        }
    }
}
