using Evtero.Scene;
using Evtero.Scene.V2;

namespace Evtero.Ext.Actions
{
    public class QuadraticBezierMoveAction : AbstractBezierMoveAction
    {
        public QuadraticBezierMoveAction(SceneObject objToMove, float duration, Vector2D p0, Vector2D p1, Vector2D p2)
            : base(objToMove, duration, p0, p1, p2)
        {
        }

        protected override Vector2D GetNewValue(float elapsedtime)
        {
            // Normalized time from 0 to 1 across DurationInMilliseconds drives the curve through the three
            // control points.
            return BezierInterpolations.Quadratic.CalculateBezierPoint(elapsedtime/DurationInMilliseconds, Points[0], Points[1], Points[2]);
        }
    }
}
