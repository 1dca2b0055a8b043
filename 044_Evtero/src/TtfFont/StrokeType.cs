namespace Evtero.TtfFont
{
    /// <summary>
    /// Which side of the outline the stroke is drawn on.
    /// </summary>
    public enum StrokeType
    {
        OutLine,
        Inside,
        OutSide
    }
}
