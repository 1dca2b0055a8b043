namespace Evtero.TtfFont
{
    /// <summary>
    /// Which side of the outline the stroke is drawn on.
    /// </summary>
    public enum StrokeType
    {
        OutLine,
        Inside,
        OutSide,
        // The names markup strokes use: all around is the outline.
        Horizontal,
        Vertical,
        Ubiquitous = OutLine
    }
}
