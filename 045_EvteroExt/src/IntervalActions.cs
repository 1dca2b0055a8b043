/*
 * Supplies interval actions for V3 scenes: a move that ends at another node's center, a
 * zero-duration action that polls a predicate until it reports done, the shared base for Bézier
 * moves, and a wrapper that builds a fresh inner action on each Begin. Each hooks into the base
 * Begin, Update and End lifecycle, and their state is set up in Begin, so Begin has to run before
 * Update.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using System;
using System.Linq;


namespace Evtero.Ext
{
   public class MoveToObjectCenterV3 : MoveToObjectV3
   {
      private readonly AbstractNode _source;
      private readonly AbstractNode _dest;

      public MoveToObjectCenterV3(AbstractNode source, AbstractNode dest) : base(source, dest)
      {
         _source = source;
         _dest = dest;
      }

      /// <summary>
      /// The target is the center of dest's bounding rect. Bounds are refreshed first. The local
      /// center, for example (100, 50) for a 200×100 rect, is mapped to world space and then back
      /// into the source parent's space, which is the space of the source's Position. The source
      /// must have a parent.
      /// </summary>
      protected override void SetEndValue()
      {
         _dest.CalculateBounds(BoundsCalculateOption.None);
         var worldCoordinates = _dest.CalculateLocalToWorld(new Vector2D(_dest.BoundingRect.Width * 0.5f, _dest.BoundingRect.Height * 0.5f));
         EndValue = _source.Parent.TransformModel.InvertTransformVector(worldCoordinates);
      }
   }
}

namespace Evtero.Ext.Actions
{
   public class ConditionalFuncAction : AbstractIntervalAction
   {
      private readonly Func<float, float, bool> _func;
      private bool _finished;

      public ConditionalFuncAction(Func<float, float, bool> func)
      {
         _func = func;
         // Zero duration. Update returns the predicate's result, and once that result is true the
         // predicate is not called again until Begin clears the flag.
         DurationInMilliseconds = 0;
      }
      protected override bool Update(float elapsedtime, float lastupdatetime)
      {
         if (!_finished)
         {
            var value = _func(elapsedtime, lastupdatetime);
            _finished = value;
         }
         return _finished;
      }

      public override void Begin()
      {
         base.Begin();
         _finished = false;
      }

      /// <summary>
      /// End marks the action finished, so any Update after End returns true without calling the
      /// predicate.
      /// </summary>
      public override void End()
      {
         base.End();
         if (!_finished)
         {
            _finished = true;
         }
      }
   }

   public abstract class AbstractBezierMoveActionV3 : AnimatePropertyAction<Vector2D>
   {
      private readonly AbstractNode _objToMove;
      protected readonly Vector2D[] Points;

      protected AbstractBezierMoveActionV3(AbstractNode objToMove, int duration, params Vector2D[] points)
      {
         _objToMove = objToMove;
         DurationInMilliseconds = duration;
         Points = points;
      }

      /// <summary>
      /// Start and end are the first and last points, and the node is moved onto the start before
      /// base.Begin runs.
      /// </summary>
      public override void Begin()
      {
         StartValue = Points.First();
         EndValue = Points.Last();
         SetValue(StartValue);
         base.Begin();
      }

      protected override void SetValue(Vector2D value)
      {
         _objToMove.TransformModel.Position = value;
      }

      /// <summary>
      /// Only reports equal (0) or unequal (-1); it defines no ordering.
      /// </summary>
      protected override int Compare(Vector2D v1, Vector2D v2)
      {
         if (!v1.Equals(v2))
            return -1;
         return 0;
      }
   }

   public class QuadraticBezierMoveActionV3 : AbstractBezierMoveActionV3
   {
      public QuadraticBezierMoveActionV3(AbstractNode objToMove, int duration, Vector2D p0, Vector2D p1, Vector2D p2) : base(objToMove, duration, new[] { p0, p1, p2 })
      {
      }

      protected override Vector2D GetNewValue(float elapsedtime)
      {
         // Same sampling as the cubic move, with p1 as the single control point.
         return BezierInterpolations.Quadratic.CalculateBezierPoint(elapsedtime / DurationInMilliseconds, Points[0], Points[1], Points[2]);
      }
   }

   public class MultipleFactoredLazyAction : AbstractIntervalAction, ISkippableAction
   {
      private readonly Func<AbstractIntervalAction> _actionFactory;
      private AbstractIntervalAction _action;

      public MultipleFactoredLazyAction(Func<AbstractIntervalAction> actionFactory)
      {
         _actionFactory = actionFactory;
      }

      /// <summary>
      /// Each Begin calls the factory again, so every run uses a newly built inner action.
      /// </summary>
      public override void Begin()
      {
         base.Begin();
         _action = _actionFactory();
         _action.Begin();
      }

      public override void End()
      {
         // Null-conditional because End can be reached, for example through Skip, before any Begin
         // has created the inner action.
         _action?.End();
         base.End();
      }

      protected override bool Update(float elapsedtime, float lastupdatetime)
      {
         // The inner action is stepped with lastupdatetime, and this action finishes when the
         // inner one reports IsDone.
         _action.Step(lastupdatetime);
         return _action.IsDone;
      }

      public void Skip()
      {
         End();
      }
   }
}
