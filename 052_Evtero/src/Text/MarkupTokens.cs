namespace Evtero.Text
{
    /// <summary> Switches the glyph map of the text that follows, by font name. </summary>
    public class FontToken : Token
    {
        public readonly string FontName;

        public FontToken(string fontName) : base(TokenType.Font) => FontName = fontName;
    }

    /// <summary> Sets the font size of the text that follows. </summary>
    public class SizeToken : Token
    {
        public readonly int FontSize;

        public SizeToken(int fontSize) : base(TokenType.Size) => FontSize = fontSize;
    }

    /// <summary> Sets the outline of the text that follows. </summary>
    public class StrokeToken : Token
    {
        public readonly Stroke StrokeType;

        public StrokeToken(Stroke strokeType) : base(TokenType.Stroke) => StrokeType = strokeType;
    }
}
