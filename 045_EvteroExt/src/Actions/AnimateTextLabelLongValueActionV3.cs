/*
 * Animates a whole number shown in one or more text renderers, counting from the number the first
 * node currently displays to a fixed end value. Begin reads and parses that start value, fixes the
 * delta and direction, and then hands over to the base animation. The overridden hooks then supply
 * interpolated values and write the same formatted text to every node.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Ext.Utils;
using Evtero.Scene.V3;
using TypeExtensions = Evtero.Utils.TypeExtensions;

namespace Evtero.Ext.Actions
{
    public class AnimateTextLabelLongValueActionV3: AnimatePropertyAction<long>
    {
        private readonly List<TextRendererNode> _textNodes;
        private readonly bool _useTemplate;
        protected readonly string Template;

        public AnimateTextLabelLongValueActionV3(IEnumerable<TextRendererNode> texts, long end, int duration, string template = null)
        {
            // This is recorded before the template is defaulted, because Begin parses the raw text
            // only when no template was given.
            _useTemplate = template != null;
            Template = template ?? "{0}";
            EndValue = end;
            DurationInMilliseconds = duration;
            _textNodes = new List<TextRendererNode>(texts);
        }

        public override void Begin()
        {
            var first = _textNodes.First();
            long start;
            // The parse result is ignored, so text that does not parse leaves start at 0. The
            // invariant culture with AllowThousands accepts text such as "1,234", which is the
            // form GetFormattedText writes.
            long.TryParse(_useTemplate ? first.TextRenderer.Text.GetSubstringFromSingleTemplate(Template) : first.TextRenderer.Text, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out start);
            UpdateStartValue(start, EndValue);
            IsDecrementing = start > EndValue;
            base.Begin();
        }

        private void UpdateStartValue(long start, long end)
        {
            StartValue = start;
            EndValue = end;
            Delta = (EndValue - StartValue);
        }

        protected override long GetNewValue(float elapsedtime)
        {
            // For example, with start 100, Delta 100, duration 1000 and elapsed 250, this gives
            // 100 + 25 = 125. Convert.ToInt64 rounds the float product to the nearest whole
            // number.
            return StartValue + (System.Convert.ToInt64(Delta * elapsedtime / DurationInMilliseconds));
        }

        protected override int Compare(long v1, long v2)
        {
            return Comparer<long>.Default.Compare(v1, v2);
        }

        protected override void SetValue(long value)
        {
            foreach (var textNode in _textNodes)
            {
                textNode.TextRenderer.Text = GetFormattedText(value);
            }
        }

        protected virtual string GetFormattedText(long value)
        {
            // The number is comma-separated before it is put into the template, which matches what
            // Begin parses back.
            return string.Format(Template, TypeExtensions.ToCommaSeparatedString(value));
        }
    }
}
