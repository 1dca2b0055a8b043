using System.Globalization;

namespace Evtero.Text
{
    /// <summary>
    /// Recognizes a colour change written as {#RRGGBB} or {#AARRGGBB} in hexadecimal; the six-digit
    /// form is opaque. Anything else is left to the other recognizers.
    /// </summary>
    public class ColorRecognizer : ITokenRecognizer
    {
        public int TryRecognize(string text, int start, out Token token)
        {
            token = null;
            if (start + 2 >= text.Length || text[start] != '{' || text[start + 1] != '#')
                return start;
            int end = text.IndexOf('}', start + 2);
            int digits = end - start - 2;
            if (end < 0 || (digits != 6 && digits != 8))
                return start;
            if (!uint.TryParse(text.Substring(start + 2, digits), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
                return start;
            if (digits == 6)
                value |= 0xFF000000u;
            token = new ColorToken(new Color(value));
            return end + 1;
        }
    }
}
