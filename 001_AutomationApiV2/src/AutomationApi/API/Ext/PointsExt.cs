/*
 * Builds the axis-aligned bounding rectangle of a point array as left, top, width and height, from
 * the smallest and largest coordinates.
 */
using Evtero;

namespace AutomationApi.API.Ext
{
    public static class PointsExt
    {
        /// <summary>
        /// The smallest axis-aligned rectangle holding all points; Empty for no points.
        /// </summary>
        public static RectangleF GetRectangleFromPoints(this Vector2D[] points)
        {
            if (points == null || points.Length == 0)
                return RectangleF.Empty;

            // Seeding from the first point means a single point gives a rectangle of zero width
            // and height at that point.
            float left = points[0].X, top = points[0].Y, right = left, bottom = top;

            for (var i = 1; i < points.Length; i++)
            {
                if (points[i].X < left) left = points[i].X;
                if (points[i].X > right) right = points[i].X;
                if (points[i].Y < top) top = points[i].Y;
                if (points[i].Y > bottom) bottom = points[i].Y;
            }

            // E.g. points (1,5) and (4,2) give left 1, right 4, top 2, bottom 5, so RectangleF(1,
            // 2, 3, 3).
            return new RectangleF(left, top, right - left, bottom - top);
        }
    }
}
