namespace Slots.Common.Screen
{
    /// <summary>The screen orientation a game asks for; Default gives the lobby's own back.</summary>
    public enum GameOrientation
    {
        Default,
        Horizontal,
        Vertical,

        // The names other versions of the machines use.
        Landscape = Horizontal,
        Portrait = Vertical,
        HORIZONTAL = Horizontal,
        LANDSCAPE = Horizontal,
        PORTRAIT = Vertical
    }
}
