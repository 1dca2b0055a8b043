/*
 * Moves a V3 node along a cubic Bézier curve from p0 to p3, sampled at t = elapsed / duration, so
 * 250 ms into a 1000 ms move evaluates t = 0.25.
 */
using Evtero.Actions;
using Evtero.Scene.V3;

namespace Evtero.Ext.Actions
{
   public class CubicBezierMoveActionV3 : AbstractBezierMoveActionV3
   {
      public CubicBezierMoveActionV3(AbstractNode objToMove, int duration, Vector2D p0, Vector2D p1, Vector2D p2, Vector2D p3) : base(objToMove, duration, new[] { p0, p1, p2, p3 })
      {
      }


      protected override Vector2D GetNewValue(float elapsedtime)
      {
         return BezierInterpolations.Cubic.CalculateBezierPoint(elapsedtime / DurationInMilliseconds, Points[0], Points[1], Points[2], Points[3]);
      }
   }
}
