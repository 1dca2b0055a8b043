using System;
using System.Globalization;

namespace Evtero.Text
{
    /// <summary>
    /// Recognizes a markup tag written as {name:value}; the value goes to Create, which gives the
    /// token or null when the value is not one it knows. Anything else is left to the other recognizers.
    /// </summary>
    public abstract class MarkupTagRecognizer : ITokenRecognizer
    {
        private readonly string _prefix;

        protected MarkupTagRecognizer(string name) => _prefix = "{" + name + ":";

        public int TryRecognize(string text, int start, out Token token)
        {
            token = null;
            if (string.CompareOrdinal(text, start, _prefix, 0, _prefix.Length) != 0)
                return start;
            int end = text.IndexOf('}', start + _prefix.Length);
            if (end < 0)
                return start;
            token = Create(text.Substring(start + _prefix.Length, end - start - _prefix.Length).Trim());
            return token == null ? start : end + 1;
        }

        protected abstract Token Create(string value);
    }

    /// <summary> {font:Name}: the text that follows uses the glyph map of that font. </summary>
    public class FontRecognizer : MarkupTagRecognizer
    {
        public FontRecognizer() : base("font") { }

        protected override Token Create(string value) => value.Length == 0 ? null : new FontToken(value);
    }

    /// <summary> {size:N}: the text that follows has that font size. </summary>
    public class SizeRecognizer : MarkupTagRecognizer
    {
        public SizeRecognizer() : base("size") { }

        protected override Token Create(string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int size) && size > 0 ? new SizeToken(size) : null;
    }

    /// <summary> {stroke:None|Horizontal|Vertical|Ubiquitous}: the outline of the text that follows. </summary>
    public class StrokeRecognizer : MarkupTagRecognizer
    {
        public StrokeRecognizer() : base("stroke") { }

        protected override Token Create(string value) =>
            Enum.TryParse(value, true, out Stroke stroke) && Enum.IsDefined(stroke) ? new StrokeToken(stroke) : null;
    }
}
