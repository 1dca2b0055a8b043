/*
 * Lets callers treat V2 scene objects and V3 nodes through one GameComponent type. Most methods
 * test for a V2 SceneObject first, then for a V3 node or control node, and forward to that model's
 * members or extension classes. A component of neither kind gets a null, a zero, an exception or a
 * cast failure, depending on the method.
 */
using System;
using System.Linq;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext.Actions;
using Evtero.Fsm;
using Evtero.Models;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;

namespace Evtero.Ext
{
   public static class GameComponentExtensions
   {
      /// <summary>
      /// A component that fails the predicate counts 0 and hides its whole subtree. Only V2 objects
      /// are recursed into, so any other type counts 1. Example: a matching root with a failing
      /// child and a matching child that has a matching grandchild gives 3.
      /// </summary>
      public static int CountChildren(this GameComponent gameComponent, Func<GameComponent, bool> predicate)
      {
         if (!predicate(gameComponent))
            return 0;
         var v2 = gameComponent as SceneObject;
         if (v2 != null)
            return v2.Children.Sum(x => x.CountChildren(predicate)) + 1;
         return 1;
      }

      public static void PostStateMachineEvent(this GameComponent gameComponent, string eventId)
      {
         // A V2 object posts to its own state machine; anything else must be a control node.
         if (gameComponent is SceneObject v2)
            SceneObjectExtensions.PostStateMachineEvent(v2, eventId);
         else
            CommonNodeExtensions.PostStateMachineEvent((ControlNode) gameComponent, eventId);
      }

      /// <summary>
      /// Checks at most three ancestors (depth 0, 1 and 2) and returns the first whose state
      /// machine has a state with this id, or null when the parents run out. V3 ancestors that are
      /// not control nodes are skipped but still use up one of the three steps.
      /// </summary>
      public static GameComponent GetParentWithRequiredState(this GameComponent gameComponent, string stateName)
      {
         var v2 = gameComponent as SceneObject;
         if (v2 != null)
         {
            int depth = 0;
            var current = v2.Parent;
            while (depth++ < 3)
            {
               if (current == null)
                  return null;
               if (current.StateMachine != null)
               {
                  if (current.StateMachine.FindStateById(stateName) != null)
                  {
                     return current;
                  }
               }

               current = current.Parent;
            }
         }

         var v3 = gameComponent as AbstractNode;

         if (v3 != null)
         {
            int depth = 0;
            var current = v3.Parent;
            while (depth++ < 3)
            {
               if (current == null)
                  return null;
               if (current is ControlNode cNode)
               {

                  if (cNode.StateMachine != null)
                  {
                     if (cNode.StateMachine.FindStateById(stateName) != null)
                     {
                        return current;
                     }
                  }
               }
               current = current.Parent;
            }
         }

         return null;
      }

      /// <summary>
      /// A component that is not a SceneObject must be an AbstractNode; otherwise the as-cast
      /// yields null and reading Parent throws.
      /// </summary>
      public static GameComponent GetParent(this GameComponent gameComponent)
      {
         var v2 = gameComponent as SceneObject;
         if (v2 != null)
            return v2.Parent;
         var v3 = gameComponent as AbstractNode;
         return v3.Parent;
      }

      /// <summary>
      /// Expects a state machine with at least one active state and returns the first one's id;
      /// other component types give null.
      /// </summary>
      public static string GetCurrentStateId(this GameComponent gameComponent)
      {
         var v2 = gameComponent as SceneObject;

         if (v2 != null)
         {
            return v2.StateMachine.GetActiveStates()[0].Id;
         }

         var v3 = gameComponent as ControlNode;

         if (v3 != null)
         {
            return v3.StateMachine.GetActiveStates()[0].Id;
         }

         return null;
      }

      /// <summary>
      /// Looks eventId up as a state id and returns that state's enter action duration; components
      /// of neither kind give 0.
      /// </summary>
      public static float FindStateDuration(this GameComponent gameComponent, string eventId)
      {
         var v2 = gameComponent as SceneObject;
         if (v2 != null)
         {
            var state = v2.StateMachine.FindStateById(eventId);
            return state.EnterAction.DurationInMilliseconds;
         }

         var v3 = gameComponent as ControlNode;

         if (v3 != null)
         {
            var state = v3.StateMachine.FindStateById(eventId);
            return state.EnterAction.DurationInMilliseconds;
         }

         return 0;
      }

      /// <summary>
      /// Any non-V2 component goes to the V3 helper through an as-cast, so a node that is not a
      /// control node arrives there as null.
      /// </summary>
      public static AbstractIntervalAction CollectParallelAction(this GameComponent gameComponent, string actionName = "")
      {
         var v2 = gameComponent as SceneObject;

         if (v2 != null)
         {
            return BuildersHelper.CollectParallelAction(v2, actionName);
         }

         return CommonNodeExtensions.CollectParallelAction(gameComponent as ControlNode, actionName);
      }

      public static TransformModel GetTransformModel(this GameComponent gameComponent)
      {
         var v2 = gameComponent as SceneObject;
         if (v2 != null)
            return v2.TransformModel;
         var v3 = gameComponent as AbstractNode;
         if (v3 != null)
            return v3.TransformModel;
         throw new ArgumentException($"Can not cast.{gameComponent} in \'GetTransformModel\'");
      }
   }
}
