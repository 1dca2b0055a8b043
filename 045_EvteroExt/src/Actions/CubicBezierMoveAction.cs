using Evtero.Scene.V2;

namespace Evtero.Ext.Actions
{
    /// <summary>
    /// Action to move an object smoothly from point P0 to point P3 in a specific time, determined by parameter duration
    /// </summary>
    public class CubicBezierMoveAction : AbstractBezierMoveAction
    {
        /// <summary>
        /// P1 and P2 are control points; the object starts at P0 and ends at P3.
        /// </summary>
        public CubicBezierMoveAction(SceneObject objToMove, int duration, Vector2D p0, Vector2D p1, Vector2D p2, Vector2D p3)
            : base(objToMove, duration, new[] { p0, p1, p2, p3 })
        {
        }

        protected override Vector2D GetNewValue(float elapsedtime)
        {
            // Elapsed time divided by the duration gives the curve parameter, 0 at the start and 1
            // at the end.
            return BezierInterpolations.Cubic.CalculateBezierPoint(elapsedtime / DurationInMilliseconds, Points[0], Points[1], Points[2], Points[3]);
        }
    }
}
