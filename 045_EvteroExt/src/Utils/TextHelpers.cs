/*
 * Sets displayed text on bitmap text components found under a node or scene object. Numeric
 * overloads format values with ToCommaSeparatedString or a template before delegating to the
 * string overloads. Collection overloads apply values by position. GetSubstringFromSingleTemplate
 * extracts the part of a string that fills a template's braced slot.
 */
using Evtero.Utils;
using System;
using System.Collections.Generic;
using Evtero.Scene.V3;
using Evtero.Scene.V2;
using System.Linq;

namespace Evtero.Ext.Utils
{
    /// <summary>
    /// Provides util methods for manipulating text in info components.
    /// </summary>
    public static class TextHelpers
    {
        /// <summary>
        /// Every BitmapTextNode and MultilineBitmapTextNode returned by FindByType receives the
        /// same string.
        /// </summary>
        public static void ChangeText(this AbstractNode node, string value)
        {
            foreach (var component in node.FindByType<BitmapTextNode>())
            {
                component.TextRenderer.Text = value;
            }
            foreach (var component in node.FindByType<MultilineBitmapTextNode>())
            {
                component.TextRenderer.Text = value;
            }
        }

        /// <summary>
        /// Scene-object counterpart: sets Text on every bitmap and multiline bitmap text scene
        /// object found.
        /// </summary>
        public static void ChangeText(this SceneObject sceneObject, string value)
        {
            foreach (var component in sceneObject.FindByType<BitmapTextSceneObject>())
            {
                component.Text = value;
            }
            foreach (var component in sceneObject.FindByType<MultilineBitmapTextSceneObject>())
            {
                component.Text = value;
            }
        }

        /// <summary>
        /// Plain string.Format, for example "Score: {0}" with 1500 gives "Score: 1500", without
        /// comma grouping.
        /// </summary>
        public static void ChangeText(this SceneObject sceneObject, string template, long value)
        {
            ChangeText(sceneObject, string.Format(template, value));
        }

        public static void ChangeText(this AbstractNode node, long value)
        {
            ChangeText(node, value.ToCommaSeparatedString());
        }

        public static void ChangeText(this SceneObject sceneObject, int value)
        {
            ChangeText(sceneObject, value.ToCommaSeparatedString());
        }

        public static void ChangeText(this SceneObject sceneObject, long value)
        {
            ChangeText(sceneObject, value.ToCommaSeparatedString());
        }

        public static void ChangeText(this SceneObject sceneObject, double value)
        {
            ChangeText(sceneObject, value.ToCommaSeparatedString());
        }

        public static void ChangeText(this IEnumerable<SceneObject> sceneObjects, string value)
        {
            foreach (var sceneObject in sceneObjects)
            {
                sceneObject.ChangeText(value);
            }
        }

        /// <summary>
        /// Pairs objects and values by position up to the shorter count. A null or empty prefix
        /// adds nothing, and for example prefix "x" is joined to the formatted 1000 as "x" plus the
        /// comma-separated string.
        /// </summary>
        public static void ChangeText(this IEnumerable<SceneObject> sceneObjects, IEnumerable<long> values, string prefix = null)
        {         
            var sceneObjectsCount = sceneObjects.Count();
            var valuesCount = values.Count();
            var preffixPresent = !string.IsNullOrEmpty(prefix) ? prefix : null;

            var length = Math.Min(sceneObjectsCount, valuesCount);
            for (int i = 0; i < length; i++)
            {
                var value = values.ElementAt(i).ToCommaSeparatedString();
                var newValue = preffixPresent != null ? preffixPresent + value : value;
                sceneObjects.ElementAt(i).ChangeText(newValue);
            }
        }

        /// <summary>
        /// Get string that represented by template in brackets in other string
        /// for example:
        /// for "Time100" input parameters like ("Time100", "Time{00}") output will be "100" 
        /// for "START PLAY" input parameters like ("START PLAY", "START{ }PLAY") output will be " "
        /// </summary>
        /// <param name="template"> template in brackets</param>
        public static string GetSubstringFromSingleTemplate(this string str, string template)
        {
            // A null or empty input or template returns an empty string.
            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(template))
                return string.Empty;

            var openBrackerIndex = template.IndexOf('{');
            var closeBrackerIndex = template.IndexOf('}');

            // Only the first '{' and the first '}' are used, and a template lacking either yields
            // an empty string.
            if (openBrackerIndex < 0 || closeBrackerIndex < 0)
                return string.Empty;

            var lastCharactersFromTemplate = closeBrackerIndex == template.Length - 1 
                ? string.Empty 
                : template.Substring(closeBrackerIndex + 1);
            var startingCharactersFromTemplate = template.Substring(0, openBrackerIndex);

            // The string length minus the prefix length minus the suffix length. For "Time100" and
            // "Time{00}": 7 - 4 - 8 + 7 + 1 = 3.
            var parameterLength = str.Length - openBrackerIndex - template.Length + closeBrackerIndex + 1;

            var isSubstringContainsStartingCharactersFromTemplate = str.StartsWith(startingCharactersFromTemplate, StringComparison.Ordinal);
            var isSubstringContainsLastCharactersFromTemplate = str.EndsWith(lastCharactersFromTemplate, StringComparison.Ordinal);

            // The prefix and suffix must match and the computed slot must fit inside the string,
            // or no substring is taken.
            var isTemplatePresentInSubstring = isSubstringContainsStartingCharactersFromTemplate
                && isSubstringContainsLastCharactersFromTemplate
                && openBrackerIndex < str.Length
                && parameterLength >= 0
                && (openBrackerIndex + parameterLength) <= str.Length;

            // An empty result can mean either no match or an empty slot, because both cases return
            // an empty string.
            return isTemplatePresentInSubstring ? str.Substring(openBrackerIndex, parameterLength) : string.Empty;
        }
    }
}
