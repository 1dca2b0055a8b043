/*
 * A base Token records its TokenType; TextToken carries a string tagged Text, and ColorToken
 * carries a Color tagged Color.
 */
namespace Evtero.Text
{
    public class Token
    {
        public readonly TokenType Type;

        public Token(TokenType type) => Type = type;
    }

    public class TextToken : Token
    {
        public readonly string Text;

        public TextToken(string text) : base(TokenType.Text) => this.Text = text;
    }

    public class ColorToken : Token
    {
        public readonly Color Color;

        public ColorToken(Color color) : base(TokenType.Color) => this.Color = color;
    }
}
