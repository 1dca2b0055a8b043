namespace Evtero.Text
{
    /// <summary>
    /// What a markup token carries: plain text, a line end, or a change of colour, font, size,
    /// stroke or line style.
    /// </summary>
    public enum TokenType
    {
        Text,
        ReturnCarret,
        Line,
        Color,
        Font,
        Size,
        Stroke
    }
}
