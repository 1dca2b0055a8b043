/*
 * Places a rectangle or a point inside a container from a horizontal and a vertical alignment
 * choice, and writes the result into a position the caller supplies. AlignBounds gives the
 * top-left offset at which an inner size sits within an outer size measured from the origin.
 * AlignVector picks an anchor point on the edges or centre of an area that already has a position.
 * Each axis is set by its own switch, and an enum value that no case matches leaves that
 * coordinate as the caller passed it.
 */
namespace Evtero.Renderers
{
    public static class Alignment
    {
        /// <summary>
        /// Offsets are measured from the outer size's origin, so Left and Top always give 0
        /// whatever the sizes are. A bounds larger than size gives negative offsets for Center,
        /// Right and Bottom.
        /// </summary>
        public static void AlignBounds(HAlignment hAlignment, VAlignment vAlignment, in SizeF size, in SizeF bounds, ref Vector2D position)
        {
            switch (hAlignment)
            {
                case HAlignment.Left: 
                    position.X = 0; 
                    break;
                case HAlignment.Center: 
                    // Centring splits the spare room evenly: a size width of 100 with a bounds
                    // width of 40 gives (100 - 40) * 0.5 = 30.
                    position.X = (size.Width - bounds.Width) * 0.5f;
                    break;
                case HAlignment.Right:
                    position.X = size.Width - bounds.Width;
                    break;
            }
            switch (vAlignment)
            {
                case VAlignment.Top:
                    position.Y = 0;
                    break;
                case VAlignment.Center:
                    position.Y = (size.Height - bounds.Height) * 0.5f;
                    break;
                case VAlignment.Bottom:
                    position.Y = size.Height - bounds.Height;
                    break;
            }
        }

        /// <summary>
        /// No inner size is subtracted here, and the area's own X and Y are added, so the result is
        /// a point on the area: area (10, 20, 100, 50) centred on both axes gives (60, 45).
        /// </summary>
        public static void AlignVector(HAlignment hAlignment, VAlignment vAlignment, in RectangleF area, ref Vector2D position)
        {
            switch (vAlignment)
            {
                case VAlignment.Top:
                    position.Y = area.Y;
                    break;
                case VAlignment.Center:
                    position.Y = area.Y + area.Height * 0.5f;
                    break;
                case VAlignment.Bottom:
                    position.Y = area.Y + area.Height;
                    break;
            }
            switch (hAlignment)
            {
                case HAlignment.Left:
                    position.X = area.X;
                    break;
                case HAlignment.Center:
                    position.X = area.X + area.Width * 0.5f;
                    break;
                case HAlignment.Right:
                    position.X = area.X + area.Width;
                    break;
            }
        }
    }
}
