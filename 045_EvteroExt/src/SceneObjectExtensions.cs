/*
 * Extension helpers for V2 scene objects. They map points to world space, swallow touches, find
 * and re-parent children, and post state-machine events, optionally waiting on the entered state's
 * action. They also trim text to fit, recompute parents' world transforms and build actions that
 * animate numbers in text labels. The helpers do not depend on each other, except that the
 * state-machine ones all look states up through FindStateById.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Ext.Actions;
using Evtero.Ext.Scene;
using Evtero.Scene;
using ActionHelpers = Evtero.Ext.ActionHelpers;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using Evtero.Components;
using Evtero.Fsm;

namespace Evtero.Ext
{
    public static class SceneObjectExtensions
    {
        /// <summary>
        /// Трансформирует локальную точку объекта в мировую, используя матрицы его предка
        /// </summary>
        /// <param name="so">SceneObject, который нужно трансформировать</param>
        /// <returns>Возвращает трансформированное значение локальной точки</returns>
        /// <remarks>Не использовать для объекта, являющегося корнем для своего дерева объектов</remarks>
        public static Vector2D TransformLocalToWorld(this SceneObject so, Vector2D localPos)
        {
            var model = so.SceneParent.Model;

            // The point is taken relative to the parent's origin, then passed through the parent's
            // world transform, then moved by its world position.
            localPos = Vector2D.Subtract(localPos, model.Origin);
            localPos = Matrix2D.Multiply(model.WorldTransform.Transform, localPos);
            localPos = Vector2D.Add(localPos, model.WorldPosition);
            return localPos;
        }

        /// <summary>
        /// Указывает, что текущий объект объявляет, что обрабатывает любое TouchEvent,  
        /// И поэтому события из него дальше не идут
        /// </summary>
        /// <param name="sceneObject">Текущий объект, который обработал TouchEvent</param>
        public static void AcceptAllTouchEvent(this SceneObject sceneObject)
        {
            // The handler accepts only events not yet accepted, so a second subscription changes
            // nothing.
            sceneObject.TouchEvent += OnTouchEvent;
        }

        private static void OnTouchEvent(SceneObject sender, AbstractTouchEvent touchEvent)
        {
            if (!touchEvent.IsAccepted)
                touchEvent.Accept();
        }

        public static T GetFirstChild<T>(this SceneObject sceneObject) where T : GameComponent
        {
            // First throws when there are no children, and the cast throws when the first child is
            // not a T.
            return (T) (GameComponent) sceneObject.Children.First();
        }

        /// <summary>The objects named by the pattern with consecutive indices from startIndex, as GetAllChildByPattern finds them.</summary>
        public static IList<SceneObject> FindAllByPattern(this SceneObject sceneObject, string pattern, int startIndex = 0)
        {
            return sceneObject.GetAllChildByPattern<SceneObject>(pattern, startIndex);
        }

        public static IList<T> GetAllChildByPattern<T>(this SceneObject sceneObject, string pattern, int startIndex = 0)
            where T : GameComponent
        {
            int index = startIndex;
            var result = new List<T>();
            T current = null;
            do
            {
				// With pattern "item{0}" and startIndex 0, this looks up item0, item1 and so on,
				// and stops at the first id not found, so a gap ends the search.
				current = sceneObject.FindById<T>(string.Format(pattern, index));
                if (current != null)
                {
                    result.Add(current);
                    index++;
                }
            } while (current != null);

            return result;
        }

        public static List<SceneObject> WrapChilds(this SceneObject sceneObject)
        {
            // The children are copied first because RemoveAllChildren empties the collection being
            // read.
            var childs = sceneObject.Children.ToList();

            sceneObject.RemoveAllChildren();

            var result = new List<SceneObject>(childs.Count);

            foreach (var child in childs)
            {
                // Each wrapper takes over the child's DrawOrder and Id. The wrappers are only
                // returned, not added back to sceneObject.
                var wrapper = new SceneObject(child.Game, child.ContentManager) {DrawOrder = child.DrawOrder, Id = child.Id};
                wrapper.AddChild(child);
                result.Add(wrapper);
            }
            return result;

        }

        /// <summary>
        /// The V2 twin of CommonNodeExtensions.SetSingleChild: the child, placed at pos, takes the place of
        /// all the object's children and is in its world place at once.
        /// </summary>
        public static void SetSingleChild(this SceneObject sceneObject, SceneObject child, ComponentRemoveMode mode = ComponentRemoveMode.NoDisposeNoUnload, Vector2D pos = default)
        {
            child.TransformModel.Position = pos;
            sceneObject.RemoveAllChildren(mode);
            sceneObject.AddChild(child);
            // World parameters are worked out at once, so the child sits at pos in world space
            // before any later update.
            child.TransformModel.CalculateWorldParams(sceneObject.TransformModel);
        }

        public static void PostStateMachineEvent(this SceneObject sceneObject, string eventId)
        {
            sceneObject.PostToStateMachine(new ParamEvent<string>(eventId));
        }
        public static float FindStateDuration(this SceneObject sceneObject, string eventId)
        {
            // Throws when the state or its EnterAction is missing; GetStateMachineAction returns
            // null for a missing state instead.
            return sceneObject.StateMachine.FindStateById(eventId).EnterAction.DurationInMilliseconds;
        }
        public static AbstractIntervalAction GetStateMachineAction (this SceneObject sceneObject, string eventId)
        {
            var state = sceneObject.StateMachine.FindStateById(eventId);
            return state != null  ? state.EnterAction : null;
        }

        public static Task PostStateMachineEventAsync(this SceneObject sceneObject, string eventId)
        {
            var taskSource = new TaskCompletionSource<Unit>();
            var state = sceneObject.StateMachine.FindStateById(eventId);
            if (state != null)
            {
                var action = state.EnterAction;
            
                if (action != null)
                {
                    Action lambda = null;
                    // The handler unsubscribes itself before completing the task, so it completes
                    // it only once.
                    lambda = () =>
                    {
                        action.Done -= lambda;
                        taskSource.SetResult(Unit.Nothing);
                    };
                    // The handler is subscribed before the event is posted, in case the action
                    // finishes during the post.
                    action.Done += lambda;
                }
            }
            sceneObject.PostToStateMachine(new ParamEvent<string>(eventId));
            // With no enter action to wait for, the task completes right away.
            if (state == null || state.EnterAction == null)
            {
                taskSource.SetResult(Unit.Nothing);
            }
            return taskSource.Task;
        }

        public static void SetTrimmedText(this TextRendererSceneObject scene, string text, int margin = 0)
        {
            scene.Text = text;
            if (string.IsNullOrEmpty(text)) return;
            var width = scene.Size.Width - margin;
            // Drops one character at a time and adds "...", so a too-wide "Hello" becomes
            // "Hell...", then "Hel...", until the text fits the width less the margin or no
            // characters are left.
            while (width < scene.TextLineRenderer.TextBounds.Width && text.Length > 0)
            {
                text = text.Remove(text.Length-1);
                scene.Text = text + "...";
            }
        }

        public static void UpdateModelsForAllParents(this SceneObject so)
        {
            var parents = EnumerableExt.CreateFromNode(so, n =>
            {
                // The walk goes up while the node's model is dirty and its parent is a
                // SceneObject. For so, then P, then G, where G's model is not dirty, the list is
                // so, P, G.
                if (!(n.Parent is SceneObject) || n.Model.Dirty <= 0) return null;
                return n.SceneParent;
            }).Reverse().Skip(1).ToArray();

            foreach (var parent in parents)
            {
                parent.Model.CalculateWorldParams(parent.SceneParent.Model);
            }
        }

        public static SceneObject GetParentWithRequiredState(this SceneObject so, string stateName)
        {
            var i = 0;
            var parentSceneObject = so.Parent as SceneObject;
            // No more than three ancestors are checked; the search gives null once it reaches an
            // ancestor that is not a SceneObject.
            while (i < 3)
            {
                if (parentSceneObject == null)
                    return null;
                if (parentSceneObject.StateMachine != null
                    && parentSceneObject.StateMachine.FindStateById(stateName) != null)
                    return parentSceneObject;
                parentSceneObject = parentSceneObject.Parent as SceneObject;
                i++;
            }
            return null;
        }
        public static Task AnimateDoubleValueAsync(this SceneObject sceneObject, double to, float duration)
        {
            return ActionHelpers.StartActionAsync(sceneObject, GetAnimateDoubleValueAction(sceneObject, to, duration));
        }
        public static AbstractAction GetAnimateDoubleValueAction(this SceneObject sceneObject, double to, float duration)
        {
            // Every text renderer that FindByType returns from this object is animated toward the
            // same value.
            var texts = sceneObject.FindByType<TextRendererSceneObject>();
            var result = new AnimateTextLabelDoubleValueAction(texts, to, duration);
            return result;
        }

        public static AbstractAction GetAnimateDoubleValueAction(this IEnumerable<TextRendererSceneObject> objs, double to, float duration)
        {
            var result = new AnimateTextLabelDoubleValueAction(objs, to, duration);
            return result;
        }

        public static AbstractAction GetAnimateLongValueAction(this IEnumerable<TextRendererSceneObject> objs, long to, float duration)
        {
            var result = new AnimateTextLabelLongValueAction(objs, to, duration);
            return result;
        }
    }
}
