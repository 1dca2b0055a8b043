/*
 * Moves a node's X position linearly from a start value to an end value over a duration in
 * milliseconds, writing each computed value into the node's transform.
 */
using System.Collections.Generic;
using Evtero.Scene.V3;

namespace Evtero.Ext.Actions
{
   public class AnimateHorizontalMoveValueAction : AnimatePropertyAction<float>
   {
      private readonly AbstractNode _node;

      /// <summary>
      /// The start value is the node's X at construction time, not its X when the animation later
      /// runs.
      /// </summary>
      public AnimateHorizontalMoveValueAction(AbstractNode node, float end, int duration)
         : this(node, node.TransformModel.PositionX, end, duration)
      {
      }

      public AnimateHorizontalMoveValueAction(AbstractNode node, float start, float end, int duration)
      {
         _node = node;

         StartValue = start;
         EndValue = end;
         Delta = EndValue - StartValue;
         IsDecrementing = Delta < 0f;
         DurationInMilliseconds = duration;
      }

      protected override float GetNewValue(float elapsedtime)
      {
         // E.g. start 10, end 110, duration 1000 and elapsed 250 give 10 + 100 * 250 / 1000 = 35.
         return StartValue + Delta * elapsedtime / DurationInMilliseconds;
      }

      protected override int Compare(float v1, float v2)
      {
         return Comparer<float>.Default.Compare(v1, v2);
      }

      protected override void SetValue(float value)
      {
         _node.TransformModel.PositionX = value;
      }
   }
}
