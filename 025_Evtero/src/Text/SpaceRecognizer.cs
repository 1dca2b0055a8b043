/*
 * Matches at most one space at start: returns start + 1 with a single-space TextToken, or start
 * unchanged with a null token.
 */
namespace Evtero.Text
{
    public class SpaceRecognizer : ITokenRecognizer
    {
        public int TryRecognize(string text, int start, out Token token)
        {
            token = null;
            if (start < text.Length && text[start] == ' ')
            {
                ++start;
                token = new TextToken(" ");
            }
            return start;
        }
    }
}
