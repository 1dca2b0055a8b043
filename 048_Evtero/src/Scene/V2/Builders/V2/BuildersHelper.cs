/*
 * Walks a scene-object tree depth-first, gathering every interval action registered under one
 * name, then merges what it found into a single action. CollectParallelAction fills a fresh list
 * through CollectSingleAction and hands that list to MakeActionFromList.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;

namespace Evtero.Scene.V2.Builders.V2
{
	/// <summary>
	/// Вспомогательный класс для построителей

	/// </summary>
	public static class BuildersHelper
	{
		/// <summary>
		/// Собирает параллельное действие потомков по их названию действий  </summary> 
		public static AbstractIntervalAction CollectParallelAction(
			this SceneObject sceneObject, string actionName)
		{
			var actions = new List<AbstractIntervalAction>();
			CollectSingleAction(sceneObject, actionName, actions);
			return MakeActionFromList(actions);
		}

		/// <summary>
		/// Собирает действие в список </summary> 
		public static void CollectSingleAction(SceneObject sceneObject, string actionName, 
			IList<AbstractIntervalAction> result)
		{
			// A null node adds nothing and stops recursion on that branch.
			if (sceneObject != null)
			{
				AbstractIntervalAction action;
				// An entry under the name that is not an interval action is skipped. A node is
				// added before its children, so parents precede descendants.
				if (sceneObject.HaveActions && sceneObject.Actions.TryGetValue(actionName, out var found) && (action = found as AbstractIntervalAction) != null)
				{
					result.Add(action);
				}
				var children = sceneObject.Children;
				for (var i = 0; i < children.Count; ++i)
				{
					CollectSingleAction(children[i], actionName, result);
				}
			}
		}

		/// <summary> 
		/// Собирает действие из списка действий
		/// </summary>
		public static AbstractIntervalAction MakeActionFromList(IList<AbstractIntervalAction> actions)
		{
			if (actions == null)
			{
				return null;
			}
			// An empty tree yields a zero-length empty action rather than null.
			if (actions.Count == 0)
			{
				return new EmptyIntervalAction(0f);
			}
			if (actions.Count == 1)
			{
				// A single action is returned unwrapped. With three found actions, a
				// ParallelInterval of all three is built instead.
				return actions[0];
			}
			var actionList = new AbstractIntervalAction[actions.Count];
			for (var i = 0; i < actions.Count; ++i)
			{
				actionList[i] = actions[i];
			}
			return new ParallelInterval(actionList);
		}
	}
}
