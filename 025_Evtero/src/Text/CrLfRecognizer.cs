/*
 * Turns a CR LF pair at start into one line-break token and returns start + 2; otherwise it
 * returns start and a null token.
 */
namespace Evtero.Text;

public class CrLfRecognizer : ITokenRecognizer
{
    public int TryRecognize(string text, int start, out Token token)
    {
        token = null;
        if (start + 1 < text.Length && text[start] == '\r' && text[start + 1] == '\n') 
        {
            start += 2;
            token = new Token(TokenType.ReturnCarret);
        }
        return start;
    }
}
