/*
 * Sets the text of bitmap text nodes by writing TextRenderer.Text, either for a single node or for
 * each node of a sequence in turn; an empty sequence changes nothing. The long overloads format
 * the value with ToCommaSeparatedString and forward to the matching string overload.
 */
using Evtero.Utils;
using System.Collections.Generic;
using Evtero.Scene.V3;

namespace Evtero.Ext
{
    public static class TextNodeExtensions
    {
        public static void ChangeText(this BitmapTextNode node, string value)
        {
            node.TextRenderer.Text = value;
        }

        public static void ChangeText(this MultilineBitmapTextNode node, string value)
        {
            node.TextRenderer.Text = value;
        }

        public static void ChangeText(this IEnumerable<BitmapTextNode> nodes, string value)
        {
            // Each node gets the same value, and the loop goes through the single-node overload.
            foreach (var v2BitmapTextNode in nodes)
            {
                v2BitmapTextNode.ChangeText(value);
            }
        }

        public static void ChangeText(this IEnumerable<MultilineBitmapTextNode> nodes, string value)
        {
            foreach (var v2BitmapTextNode in nodes)
            {
                v2BitmapTextNode.ChangeText(value);
            }
        }

        public static void ChangeText(this BitmapTextNode node, long value)
        {
            node.ChangeText(value.ToCommaSeparatedString());
        }

        public static void ChangeText(this MultilineBitmapTextNode node, long value)
        {
            node.ChangeText(value.ToCommaSeparatedString());
        }

        public static void ChangeText(this IEnumerable<BitmapTextNode> nodes, long value)
        {
            // Formatting happens once, before the loop in the string overload runs.
            nodes.ChangeText(value.ToCommaSeparatedString());
        }

        public static void ChangeText(this IEnumerable<MultilineBitmapTextNode> nodes, long value)
        {
            nodes.ChangeText(value.ToCommaSeparatedString());
        }
    }
}
