/*
 * Turns an LF at start into a line-break token and returns start + 1; otherwise it returns start
 * and a null token.
 */
namespace Evtero.Text;

public class LfRecognizer : ITokenRecognizer
{
    public int TryRecognize(string text, int start, out Token token)
    {
        token = null;
        if (start < text.Length && text[start] == '\n') 
        {
            start++;
            token = new Token(TokenType.ReturnCarret);
        }
        return start;
    }
}
