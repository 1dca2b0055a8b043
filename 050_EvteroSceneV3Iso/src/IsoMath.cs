/*
 * Converts between flat 2D map coordinates and isometric screen coordinates, and picks a compass
 * direction between two points. ToIso maps (x, y) to (x − y, (x + y) / 2) and FromIso inverts it:
 * (10, 4) becomes (6, 7) and back.
 */
using Evtero.Utils;

namespace Evtero.Scene.V3.Iso
{
    public static class IsoMath
    {
        public static void ToIso(in Vector2D position, out Vector2D isoPosition)
        {
            // The result goes into a local first, so the method still works when both arguments
            // are the same variable.
            float isoX = position.X - position.Y;
            isoPosition.Y = (position.X + position.Y) * .5f;
            isoPosition.X = isoX;
        }

        public static void FromIso(in Vector2D isoPosition, out Vector2D position)
        {
            float x = (2 * isoPosition.Y + isoPosition.X) * .5f;
            position.Y = (2 * isoPosition.Y - isoPosition.X) * .5f;
            position.X = x;
        }

        public static IsoDirection GetDirection(in Vector2D position2DFirst, in Vector2D position2DSecond)
        {
            float angle = MathHelper.ToDegrees(Vector2D.Angle(position2DFirst, position2DSecond)) + 180;
            // Adding 22.5 before dividing by 45 centres each direction on its sector: 350 wraps to
            // 12.5 and gives East.
            angle = (angle + 22.5f) % 360;

            return (IsoDirection)(int)(angle / 45f);
        }
    }
}
