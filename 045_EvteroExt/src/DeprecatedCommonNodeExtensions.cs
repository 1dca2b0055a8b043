/*
 * Overloads that take any AbstractNode and forward to the typed extensions. The state-machine
 * methods check that the node is a ControlNode and throw ArgumentException otherwise. ChangeText
 * falls back step by step from the node itself to text nodes found beneath it, and the long
 * overload formats the number first.
 */
using Evtero.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace Evtero.Ext
{
    /// <summary>
    /// Old implementation of the functions
    /// Those should not be used, since they are not safe
    /// </summary>
    [Obsolete("Do not extend and do not use those extensions. Only for backward compatibility. Should be removed soon. Use concreete node extensions.")]
    public static class DeprecatedCommonNodeExtensions
    {
        [Obsolete("Try to avoid usage of this method, since abstract node does not guarantee that required action will work. If you need to post some event, use ControlNode instead.")]
        public static void PostStateMachineEvent(this AbstractNode node, string eventId)
        {
            if (node is ControlNode d)
            {
                // Resolves to the ControlNode overload in CommonNodeExtensions, which is more
                // specific, so this does not call itself.
                d.PostStateMachineEvent(eventId);
            }
            else
            {
                throw new ArgumentException("Node is not supported for posting state event");
            }
        }

        [Obsolete("Try to avoid usage of this method, since AbstractNode does not guarantee that required action will work. If you need to post some event, use ControlNode instead.")]
        public static Task PostStateMachineEventAsync(this AbstractNode node, string eventId, CancellationToken cancellationToken = default)
        {
            if (node is ControlNode d)
            {
                // Passes the token on, so the returned task follows the enter-action wait of the
                // ControlNode version.
                return d.PostStateMachineEventAsync(eventId, cancellationToken);
            }

            throw new ArgumentException("Node is not supported for posting state event");
        }

        [Obsolete("Try to avoid usage of this method, since AbstractNode does not guarantee that required action will work. If you need het some action, use ControlNode instead.")]
        public static AbstractIntervalAction GetStateMachineAction(this AbstractNode node, string eventId)
        {
            if (node is ControlNode d)
            {
                // Null when the state or its enter action is missing, as in the ControlNode
                // version.
                return d.GetStateMachineAction(eventId);
            }

            throw new ArgumentException("Node does not have state machine and cant be used");
        }

        [Obsolete("Try to avoid usage of this method, since AbstractNode does not guarantee that required action will work. If you need to get active state id, use ControlNode instead.")]
        public static string GetCurrentStateId(this AbstractNode node)
        {
            if (node is ControlNode d)
            {
                // Reads the first active state only.
                return d.GetCurrentStateId();
            }

            throw new ArgumentException("Node does not have state machine and cant be used");
        }

        [Obsolete("Try to avoid usage of this method, since AbstractNode does not guarantee that that node is actually a text node. If you need to work with node text, use concreete node instead.")]
        public static void ChangeText(this AbstractNode node, string value)
        {
            // The order is: the node itself as BitmapTextNode, then as MultilineBitmapTextNode,
            // then all BitmapTextNode results from FindByType, and only if there are none, all
            // MultilineBitmapTextNode results. The first hit sets the text and stops; if nothing
            // matches, the call does nothing.
            if (node is BitmapTextNode v2BitmapTextNode)
            {
                v2BitmapTextNode.ChangeText(value);
                return;
            }

            if (node is MultilineBitmapTextNode multilineBitmapTextNode)
            {
                multilineBitmapTextNode.ChangeText(value);
                return;
            }

            var bitmapTexts = node.FindByType<BitmapTextNode>();
            // When both kinds exist below the node, only the BitmapTextNode ones change.
            if (bitmapTexts.Any())
            {
                bitmapTexts.ChangeText(value);
                return;
            }

            var multilineBitmapTexts = node.FindByType<MultilineBitmapTextNode>();
            if (multilineBitmapTexts.Any())
            {
                multilineBitmapTexts.ChangeText(value);
            }
        }

        [Obsolete("Try to avoid usage of this method, since AbstractNode does not guarantee that that node is actually a text node. If you need to work with node text, use concreete node instead.")]
        public static void ChangeText(this AbstractNode node, long value)
        {
            // Formats the value with ToCommaSeparatedString, then runs the same lookup as the
            // string overload.
            node.ChangeText(value.ToCommaSeparatedString());
        }
    }
}
