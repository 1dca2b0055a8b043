/*
 * Evaluates quadratic and cubic Bezier curves at parameter t from their Bernstein weights: t = 0
 * gives p0, t = 1 gives the last point, and values in between blend all the control points.
 */
namespace Evtero.Ext
{
    
    public static class BezierInterpolations
    {
        public static class Quadratic
        {
            public static Vector2D CalculateBezierPoint(float t, Vector2D p0, Vector2D p1, Vector2D p2)
            {
                // At t = 0.5 the weights are 0.25, 0.5 and 0.25.
                float u = 1 - t;
                float tt = t * t;
                float uu = u * u;

                var p = p0 * uu;
                p += p1 * 2 * u * t;
                p += p2 * tt;

                return p;
            }
        }

        public static class Cubic
        {
            public static Vector2D CalculateBezierPoint(float t, Vector2D p0, Vector2D p1, Vector2D p2, Vector2D p3)
            {
                // The cubic Bezier: (1-t)³·p0 + 3(1-t)²t·p1 + 3(1-t)t²·p2 + t³·p3.
                float u = 1 - t;
                // At t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125.
                var p = p0 * (u * u * u);
                p += p1 * (3 * u * u * t);
                p += p2 * (3 * u * t * t);
                p += p3 * (t * t * t);

                return p;
            }
        }
    }
}
