/*
 * Gathers the actions registered under one name across a ControlNode tree and merges them into a
 * single interval action.
 */
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using System.Collections.Generic;

namespace Evtero.Ext
{
   public static class NodeBuildersHelpers
   {
      /// <summary>
      /// Walks depth-first in pre-order, so a node's own action comes before its children's.
      /// Children that are not ControlNodes become null and are skipped together with their
      /// subtrees. Actions that are not interval actions are ignored.
      /// </summary>
      public static void CollectSingleAction(ControlNode node, string actionName, IList<AbstractIntervalAction> result)
      {
         if (node != null)
         {
            if (node.Actions != null)
               if (node.Actions.TryGetValue(actionName, out var action))
                  if (action is AbstractIntervalAction intervalAction)
                     result.Add(intervalAction);

            var children = node.Children;
            for (int i = 0; i < children.Count; i++)
               CollectSingleAction(children[i] as ControlNode, actionName, result);
         }
      }

      /// <summary>
      /// Null gives null, an empty list gives a zero-length EmptyIntervalAction, a single item is
      /// returned as is, and two or more items give a ParallelInterval over a copy of the list.
      /// </summary>
      public static AbstractIntervalAction MakeActionFromList(IList<AbstractIntervalAction> actions)
      {
         if (actions == null)
            return null;
         if (actions.Count == 0)
            return new EmptyIntervalAction(0);
         if (actions.Count == 1)
            return actions[0];
         var result = new AbstractIntervalAction[actions.Count];
         for (int i = 0; i < actions.Count; i++)
            result[i] = actions[i];
         return new ParallelInterval(result);
      }
   }
}
