namespace Evtero.Text
{
    /// <summary>
    /// What a markup token carries: plain text, a line end, or a change of colour, font, size or
    /// stroke. The line-break recognizers give ReturnCarret, which the glyph block provider reads as Line.
    /// </summary>
    public enum TokenType
    {
        Text,
        ReturnCarret,
        Line = ReturnCarret,
        Color,
        Font,
        Size,
        Stroke
    }
}
