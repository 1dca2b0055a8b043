namespace Evtero.Components.Fade
{
    /// <summary>
    /// Where a fade is: fully out, on its way in, fully in, or on its way out.
    /// </summary>
    public enum FadeStatus
    {
        FadedOut,
        FadingIn,
        FadedIn,
        FadingOut
    }
}
