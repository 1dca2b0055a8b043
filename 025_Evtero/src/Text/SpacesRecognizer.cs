/*
 * Consumes the run of spaces at start as one TextToken, returning the index past it, or start and
 * a null token when there is none.
 */
namespace Evtero.Text
{
    public class SpacesRecognizer : ITokenRecognizer
    {
        public int TryRecognize(string text, int start, out Token token)
        {
            token = null;
            int index = start;
            while (index < text.Length && text[index] == ' ') ++index;
            if (index > start)
                token = new TextToken(text.Substring(start, index - start));
            return index;
        }
    }
}
