/*
 * Extension helpers for scene nodes. Most work with a ControlNode's state machine, where event ids
 * double as state ids: posting an event, awaiting the enter action of the state it names, and
 * reading durations and active states. Others find the frame pulse that drives actions, collect
 * nodes or states whose ids follow a numbered format pattern, trim text to fit its renderer, and
 * reparent or replace children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace Evtero.Ext
{
    public static class CommonNodeExtensions
    {
        public static void PostStateMachineEvent(this ControlNode node, string eventId)
        {
            node.StateMachine.SendEvent(new ParamEvent<string>(eventId));
        }

        /// <summary>
        /// This is a safe version of 
        /// For some reason fsm invokes DispatchCurrentEvent it self and trigger an exception while one event is already in progress (and it's makes it's stopped)
        /// </summary>
        public static Task PostStateMachineEventSafeAsync(this ControlNode node, string eventId, CancellationToken token = default)
        {
            // Skips posting and returns a completed task in two cases: the state named by the
            // event id is already current, or the node is outside the update-render loop.
            if (node.GetCurrentStateId() == eventId || !node.InUpdateRenderLoop)
            {
                return Task.CompletedTask;
            }

            return node.PostStateMachineEventAsync(eventId, token);
        }

        public static Task PostStateMachineEventAsync(this ControlNode node, string eventId, CancellationToken cancellationToken = default)
        {
            var taskSource = new TaskCompletionSource<Unit>();

            // The event id is also used as the id of the state it leads to, and that state's enter
            // action is what the task waits for.
            var state = node.StateMachine.FindStateById(eventId);
            if (state != null)
            {
                var action = state.EnterAction;
                if (action != null)
                {
                    Action lambda = null;
                    IDisposable tokenRegistration = null;
                    // Completes the task on Done or on cancellation and detaches from both.
                    // Cancellation only ends the wait; the enter action is not stopped.
                    lambda = () =>
                    {
                        action.Done -= lambda;
                        tokenRegistration?.Dispose();
                        taskSource.TrySetResult(Unit.Nothing);
                    };

                    // A token that is already cancelled completes the task straight away; the event
                    // is still posted, as it is when the token is cancelled later.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        node.PostStateMachineEvent(eventId);
                        taskSource.TrySetResult(Unit.Nothing);
                        return taskSource.Task;
                    }

                    // If the token is cancelled after the check above, Register runs the lambda at
                    // once while tokenRegistration is still null. The null-conditional Dispose
                    // handles that case.
                    tokenRegistration = cancellationToken.Register(lambda);

                    // Subscribed before posting, so an enter action that finishes during the post
                    // is not missed.
                    action.Done += lambda;
                }
            }

            node.PostStateMachineEvent(eventId);

            // Without a state or an enter action nothing would ever signal completion, so the task
            // completes right after the post.
            if (state == null || state.EnterAction == null)
            {
                taskSource.TrySetResult(Unit.Nothing);
            }

            return taskSource.Task;
        }

        public static IFramePulse GetFramePulse(this AbstractNode node)
        {
            // A ControlNode uses its own pulse. Any ContainerNode, or a node whose parent is one,
            // gets a shared helper pulse node, and anything else throws with the node's type name.
            if (node is ControlNode controlNode)
            {
                return (controlNode).FramePulse;
            }

            if (node is ContainerNode container)
            {
                // Resolves to the private ContainerNode overload, which is more specific, not to
                // this method again.
                return container.GetFramePulse();
            }

            if (node.Parent != null)
            {
                if (node.Parent is ContainerNode containerNode)
                {
                    return containerNode.GetFramePulse();
                }
            }

            throw new NotSupportedException(node.GetType().ToString());
        }

        private static IFramePulse GetFramePulse(this ContainerNode node)
        {
            // The fixed id lets later calls find and reuse the helper node instead of adding
            // another.
            const string framePulseId = "framePulseControlNode";

            var framePulseNode = node.FindById<ControlNode>(framePulseId);
            if (framePulseNode == null)
            {
                framePulseNode = new ControlNode(node.Game);
                framePulseNode.Id = framePulseId;

                // The helper is added to the container before Initialize is called on it.
                node.AddChild(framePulseNode);

                framePulseNode.Initialize();
            }

            return framePulseNode.FramePulse;
        }

        public static AbstractIntervalAction GetStateMachineAction(this ControlNode node, string eventId)
        {
            var state = node.StateMachine.FindStateById(eventId);

            // Null when no state has this id or the state has no enter action.
            return state?.EnterAction;
        }

        public static string GetCurrentStateId(this ControlNode node)
        {
            // Reads only the first active state, whereas IsInState below checks all of them.
            return node.StateMachine.GetActiveStates()[0].Id;
        }

        public static float GetStateActionDuration(this ControlNode node, string eventId)
        {
            // Expects both the state and its enter action to exist.
            return node.StateMachine.FindStateById(eventId).EnterAction.DurationInMilliseconds;
        }

        public static AbstractIntervalAction CollectParallelAction(this ControlNode node, string actionName)
        {
            var parallelActions = new List<AbstractIntervalAction>();
            NodeBuildersHelpers.CollectSingleAction(node, actionName, parallelActions);
            return NodeBuildersHelpers.MakeActionFromList(parallelActions);
        }

        public static void AcceptAllTouchEvent(this WidgetNode node)
        {
            // The handler accepts every touch event that another handler has not accepted yet.
            node.TouchEvent += OnTouchEvent;
        }

        private static void OnTouchEvent(WidgetNode w, AbstractTouchEvent touchEvent)
        {
            if (!touchEvent.IsAccepted)
            {
                touchEvent.Accept();
            }
        }

        /// <summary>
        /// Cuts text from the end until it fits the renderer width minus margin, adding the postfix
        /// once anything is cut. For example, a too-wide "Hello world" becomes "Hello worl...",
        /// then "Hello wor...", and so on. Trailing spaces left by a cut are dropped by TrimEnd,
        /// and null or empty text is assigned unchanged.
        /// </summary>
        public static void SetTrimmedText(this TextRendererNode node, string text, int margin = 0, string requiredPostfix = "...")
        {
            if (string.IsNullOrEmpty(text))
            {
                node.TextRenderer.Text = text;
                return;
            }

            node.TextRenderer.Text = text = text.Trim();
            var maxWidth = node.TextRenderer.Size.Width - margin;

            // TextBounds is measured after each assignment, so the postfix counts toward the
            // width. If every character is cut, the loop stops with only the postfix shown.
            while (maxWidth < node.TextRenderer.TextBounds.Width)
            {
                if (text.Length == 0)
                {
                    break;
                }

                text = text.Remove(text.Length - 1).TrimEnd();

                node.TextRenderer.Text = text + requiredPostfix;
            }
        }

        public static T GetFirstChild<T>(this ContainerNode sceneObject) where T : AbstractNode
        {
            var children = sceneObject.Children;
            // Throws when there are no children or when the first child is not a T.
            var first = children.First();

            return (T)first;
        }

        /// <summary>
        /// pattern is a format string filled with consecutive indexes. For example, "item{0}" from
        /// 0 finds item0, item1 and so on, and stops at the first missing id, so item3 is skipped
        /// if item2 is absent.
        /// </summary>
        public static IList<T> GetAllChildByPattern<T>(this AbstractNode node, string pattern, int startIndex = 0) where T :GameComponent
        {
            var index = startIndex;
            var results = new List<T>();

            T result;
            do
            {
                result = node.FindById<T>(string.Format(pattern, index));

                if (result != null)
                {
                    results.Add(result);
                    index++;
                }
            } while (result != null);

            return results;
        }

        public static bool IsInState(this ControlNode scene, string stateId)
        {
            if (scene.StateMachine == null)
            {
                return false;
            }

            foreach (var activeState in scene.StateMachine.GetActiveStates())
            {
                if (activeState.Id == stateId)
                {
                    return true;
                }
            }

            return false;
        }

        public static void SetSingleChild(this ContainerNode node, AbstractNode child, ComponentRemoveMode mode = ComponentRemoveMode.NoDisposeNoUnload, Vector2D pos = default)
        {
            child.TransformModel.Position = pos;

            // Children are removed with the given mode, by default neither disposed nor unloaded.
            node.RemoveAllChildren(mode);

            node.AddChild(child);

            // Computes the child's world parameters against the new parent right away rather than
            // waiting for a later update.
            child.TransformModel.CalculateWorldParams(node.TransformModel);
        }

        public static void AddChildWithRemoveParent(this ContainerNode container, AbstractNode child)
        {
            (child?.Parent as ContainerNode)?.RemoveChild(child, ComponentRemoveMode.NoDisposeNoUnload);

            container.AddChild(child);
        }

        public static string GetActiveStateId(this ControlNode scene)
        {
            return scene.StateMachine.GetActiveStates()[0].Id;
        }

        public static AbstractIntervalAction PostStateMachineEventAndWait(this ControlNode node, string actionName, float duration = 0.0f)
        {
            var state = node.StateMachine.FindStateById(actionName);
            if (state != null)
            {
                // A sequence that posts the event, then waits. The wait is duration rounded, if
                // that is above zero, else the enter action's duration, else zero: 0.4 rounds to 0
                // and falls back to the enter action, while 250.6 gives 251. Returns null if no
                // state has this id.
                return new SequenceInterval(new FuncIntervalAction(() => node.PostStateMachineEvent(actionName), true),
                                            new EmptyIntervalAction(0)
                                            {
                                                DurationInMilliseconds = (int)Math.Round(duration) > 0 ? (int)Math.Round(duration) : state.EnterAction?.DurationInMilliseconds ?? 0
                                            });
            }

            return null;
        }

        public static AbstractIntervalAction GetAnimation(this ControlNode scene, string state)
        {
            if ((scene?.StateMachine) == null)
            {
                return new EmptyIntervalAction(0);
            }

            var sceneState = scene.StateMachine.FindStateById(state);
            if (sceneState == null)
            {
                return new EmptyIntervalAction(0);
            }

            // May be null when the state exists but has no enter action. A missing machine or
            // state gives an empty zero-length action instead.
            return sceneState.EnterAction;
        }

        public static List<AbstractNode> FindAllByPattern(this AbstractNode scene, string pattern, int startIndex = 0)
        {
            return scene.FindAllByPattern<AbstractNode>(pattern, startIndex);
        }

        /// <summary>
        /// Same numbered-id search as GetAllChildByPattern, stopping at the first gap.
        /// </summary>
        public static List<TNode> FindAllByPattern<TNode>(this AbstractNode scene, string pattern, int startIndex = 0) where TNode : AbstractNode
        {
            var nodes = new List<TNode>();

            var counter = startIndex;
            while (true)
            {
                var node = scene.FindById<TNode>(string.Format(pattern, counter));
                if (node == null)
                {
                    break;
                }

                nodes.Add(node);

                counter++;
            }

            return nodes;
        }

        public static List<AbstractState> FindAllStatesByPattern(this ControlNode node, string pattern, int startIndex = 0)
        {
            var states = new List<AbstractState>();

            var counter = startIndex;

            while (true)
            {
                // Same scheme for state ids, stopping at the first index with no state.
                var state = node.StateMachine.FindStateById(string.Format(pattern, counter));
                if (state == null)
                {
                    break;
                }

                states.Add(state);

                counter++;
            }

            return states;
        }

        /// <summary>
        /// Sum of the widths of the columns before the given one. With widths 50, 80 and 30, column
        /// 2 starts at 130 and column 0 at 0.
        /// </summary>
        public static int GetColumnPosition(this TableNode table, int column)
        {
            var pos = 0;
            for (var i = 0; i < column; i++)
            {
                pos += table.ColumnWidth(i);
            }

            return pos;
        }
    }
}
