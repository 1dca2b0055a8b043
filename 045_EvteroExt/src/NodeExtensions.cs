/*
 * Extension helpers for V3 nodes. They move children between containers by wrapping each one in a
 * new container, find or create a frame pulse, send state machine events (optionally waiting for
 * the target state's enter action), start a long-value text animation, and place an anchor
 * container at a character of a bitmap text. For anchors, X comes from horizontal alignment plus
 * glyph advances and Y from vertical alignment. Both are added to the text node's local position,
 * and the anchor is added to the text node's parent.
 */
namespace Evtero.Ext
{
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using Evtero.Events;
    using Evtero.Ext.Actions;
    using Evtero.Fsm;
    using Evtero.Renderers;
    using Evtero.Scene.V3;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public static class NodeExtensions
    {
        public static void MoveChildrenToNode(this ContainerNode fromNode, ContainerNode toNode)
        {
            // The destination receives the new wrapper containers, not the original children,
            // which stay nested one level down.
            foreach (AbstractNode node in fromNode.ExtractChildren())
            {
                toNode.AddChild(node);
            }
        }

        public static List<AbstractNode> ExtractChildren(this ContainerNode node)
        {
            // Takes a snapshot first because RemoveAllChildren changes Children. RemoveFromParent
            // detaches without disposing, so the children can be added to new wrappers.
            List<AbstractNode> children = node.Children.ToList<AbstractNode>();
            node.RemoveAllChildren(ComponentRemoveMode.RemoveFromParent);
            List<AbstractNode> wrappers = new List<AbstractNode>(children.Count);
            foreach (AbstractNode child in children)
            {
                ContainerNode wrapper = new ContainerNode(child.Game) {
                    DrawOrder = child.DrawOrder
                };
                // Copying Id and DrawOrder lets lookups by id and draw ordering on the wrapper
                // behave as they did on the child.
                wrapper.Id = child.Id;
                wrapper.AddChild(child);
                wrappers.Add(wrapper);
            }
            return wrappers;
        }

        /// <summary>
        /// A ControlNode uses its own pulse. A ContainerNode reuses or creates a child ControlNode
        /// with a fixed Id, so repeated calls share one pulse. Other node types throw.
        /// </summary>
        // A plain static method: CommonNodeExtensions holds the extension form that callers bind to.
        public static IFramePulse GetFramePulse(AbstractNode node)
        {
            if (node is ControlNode)
            {
                return ((ControlNode) node).FramePulse;
            }
            if (!(node is ContainerNode))
            {
                throw new NotSupportedException(node.GetType().ToString());
            }
            string id = "framePulseControlNode";
            ControlNode controlNode = node.FindById<ControlNode>(id);
            if (controlNode == null)
            {
                controlNode = new ControlNode(node.Game);
                // Set before AddChild, so the next call's FindById finds this node and reuses it.
                controlNode.Id = id;
                ((ContainerNode) node).AddChild(controlNode);
            }
            return controlNode.FramePulse;
        }

        // A plain static method: CommonNodeExtensions holds the extension form that callers bind to.
        public static void PostStateMachineEvent(ControlNode node, string eventId)
        {
            node.StateMachine.SendEvent(new ParamEvent<string>(eventId));
        }

        public static Task PostStateMachineEventAsync(this AbstractNode node, string eventId)
        {
            TaskCompletionSource<Unit> taskSource = new TaskCompletionSource<Unit>();
            // The node must be a ControlNode, or the cast throws. Waiting only works when a
            // state's id equals the event id.
            AbstractState state = ((ControlNode) node).StateMachine.FindStateById(eventId);
            if (state != null)
            {
                AbstractIntervalAction enterAction = state.EnterAction;
                if (enterAction != null)
                {
                    Action lambda = null;
                    // The handler unsubscribes itself on the first Done, so it completes the task
                    // once. The variable is declared null first so the delegate can refer to
                    // itself.
                    lambda = delegate {
                        enterAction.Done -= lambda;
                        taskSource.SetResult(Unit.Nothing);
                    };
                    // Subscribed before SendEvent, so an enter action that finishes during
                    // SendEvent still completes the task.
                    enterAction.Done += lambda;
                }
            }
            ((ControlNode) node).StateMachine.SendEvent(new ParamEvent<string>(eventId));
            // If there is no matching state or no enter action, the task is already complete when
            // it is returned.
            if ((state == null) || (state.EnterAction == null))
            {
                taskSource.SetResult(Unit.Nothing);
            }
            return taskSource.Task;
        }

        public static void AnimateLongValue(this AbstractNode node, long to, int duration, string template = null)
        {
            node.StartAction(node.GetAnimateLongValueAction(to, duration, template));
        }

        public static AbstractAction GetAnimateLongValueAction(this AbstractNode node, long to, int duration, string template = null)
        {
            // Animates the BitmapTextNode that FindByType returns for this node, not necessarily
            // the node itself.
            return new AnimateTextLabelLongValueActionV3(node.FindByType<BitmapTextNode>(), to, duration, template);
        }

        public static ContainerNode CreateTextAnchor(this BitmapTextNode node, int charIndex)
        {
            // Valid indexes are 0 to Length - 1, so empty text always throws.
            if ((charIndex > (node.TextLineRenderer.Text.Length - 1)) || (charIndex < 0))
            {
                throw new IndexOutOfRangeException("Char Index isn't in TextLineRenderer.Text range.");
            }
            // The offsets are in the text node's local units, so the anchor sits in the same
            // parent space at the character's centre.
            Vector2D xd = new Vector2D(node.TransformModel.Position.X + GetXCharOffset(node, charIndex), node.TransformModel.Position.Y + GetYCharOffset(node, charIndex));
            ContainerNode node2 = new ContainerNode(node.Game);
            (node.Parent as ContainerNode).AddChild(node2);
            node2.TransformModel.Position = xd;
            return node2;
        }

        /// <summary>
        /// Alignment offset, plus the advances of all earlier characters, plus half of this
        /// character's advance. Example: Center, width 200, text 120 gives 40. With advances 10,
        /// 12, 14 and charIndex 2, that is 40 + 10 + 12 + 7 = 69.
        /// </summary>
        private static float GetXCharOffset(BitmapTextNode node, int charIndex)
        {
            float offset = 0f;
            switch (node.TextLineRenderer.HorizontalAlignment)
            {
                case HAlignment.Left:
                    offset = 0f;
                    break;

                case HAlignment.Center:
                    offset = (node.TextLineRenderer.Size.Width - node.TextLineRenderer.TextBounds.Width) / 2f;
                    break;

                case HAlignment.Right:
                    offset = node.TextLineRenderer.Size.Width - node.TextLineRenderer.TextBounds.Width;
                    break;
            }
            // Glyph advances are indexed by the same charIndex as Text.
            var glyphLine = node.TextLineRenderer.GlyphLineProvider.GetGlyphLine();
            for (int i = 0; i < charIndex; i++)
            {
                offset += glyphLine.Advance[i].X;
            }
            offset += glyphLine.Advance[charIndex].X / 2f;
            return offset;
        }

        /// <summary>
        /// Vertical alignment offset plus half the text height. Example: Center, height 50, text 30
        /// gives 10+15 = 25. Top uses no offset.
        /// </summary>
        private static float GetYCharOffset(BitmapTextNode node, int charIndex)
        {
            float offset = 0f;
            switch (node.TextLineRenderer.VerticalAlignment)
            {
                case VAlignment.Top:
                    offset = 0f;
                    break;

                case VAlignment.Center:
                    offset = (node.TextLineRenderer.Size.Height - node.TextLineRenderer.TextBounds.Height) / 2f;
                    break;

                case VAlignment.Bottom:
                    offset = node.TextLineRenderer.Size.Height - node.TextLineRenderer.TextBounds.Height;
                    break;
            }
            return (offset + (node.TextLineRenderer.TextBounds.Height / 2f));
        }
    }
}
