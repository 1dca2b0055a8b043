namespace Evtero.Scene
{
    /// <summary>
    /// How scroll bars are shown.
    /// </summary>
    public enum ScrollBarStyle
    {
        Auto, DependsContent, AlwaysVisible, Hidden
    }

    public enum SizeMode
    {
        Keep, Fit
    }

    public enum ComponentLifeMode
    {
        Auto,
        Manual
    }
}
