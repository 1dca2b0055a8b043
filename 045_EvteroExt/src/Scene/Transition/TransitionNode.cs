/*
 * Builds one shade from four quarter shade objects that share the same origin, size, angle step
 * and circle position, and keeps their circle radius in sync. The constructor only stores these
 * settings. The quarters are created and attached as children in OnInitialize, so they exist only
 * after initialization.
 */
using System.Collections.Generic;
using Evtero.Scene.V3;

namespace Evtero.Ext.Scene.Transition
{
   public class TransitionNode : ContainerNode
   {
      private readonly float _angleStepRad;
      private readonly Vector2D _origin;
      private readonly Vector2D _circlePosition;
      private readonly Size _shadeSize;
      private readonly List<AbstractQuarterShadeObject> _quarters;
      private float _circleRadius;
      public float CircleRadius
      {
         get { return _circleRadius; }
         // Setting the radius before OnInitialize only stores it, because the list is still empty.
         // The quarters then take the stored value when they are created.
         set
         {
            _circleRadius = value;
            foreach (var quarter in _quarters)
            {
               quarter.CircleRadius = _circleRadius;
            }
         }
      }

      public TransitionNode(Game game, Vector2D origin, Size shadeSize, float initCircleRadius, float angleStepRad, Vector2D? circlePosition = null)
         : base(game, 0)
      {
         _origin = origin;
         var rectangle = new RectangleF(origin.X, origin.Y, shadeSize.Width, shadeSize.Height);
         // Defaults to the centre of the shade rectangle. For example, origin (0,0) and size
         // 800x600 give (400,300).
         _circlePosition = circlePosition ?? new Vector2D(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
         _shadeSize = shadeSize;
         _circleRadius = initCircleRadius;
         _angleStepRad = angleStepRad;
         _quarters = new List<AbstractQuarterShadeObject>();
      }

      protected override void OnInitialize()
      {
         base.OnInitialize();
         // Each quarter gets a null second argument and the same geometry; only the quarter type
         // differs.
         _quarters.Add(new DownLeftQuarterShadeObject(Game, null, _origin, _shadeSize, CircleRadius, _angleStepRad, _circlePosition));
         _quarters.Add(new UpLeftQuarterShadeObject(Game, null, _origin, _shadeSize, CircleRadius, _angleStepRad, _circlePosition));
         _quarters.Add(new DownRightQuarterShadeObject(Game, null, _origin, _shadeSize, CircleRadius, _angleStepRad, _circlePosition));
         _quarters.Add(new UpRightQuarterShadeObject(Game, null, _origin, _shadeSize, CircleRadius, _angleStepRad, _circlePosition));

         foreach(var quarter in _quarters)
         {
            AddChild(quarter);
            quarter.TransformModel.Position = new Vector2D(0, 0);
         }
      }
   }
}
