namespace Evtero.Scene
{
    /// <summary>
    /// How scroll bars are shown.
    /// </summary>
    public enum ScrollBarStyle
    {
        Auto, DependsContent, AlwaysVisible, Hidden,
        // The name the V2 scroll bar uses.
        Always = AlwaysVisible,
        // The names the V3 scroll bar nodes use: shown while there is content to scroll, or always.
        AutoHide = DependsContent,
        Permanent = AlwaysVisible,
        // The name the lobby's reward popups use.
        Show = AlwaysVisible
    }

    public enum SizeMode
    {
        Keep, Fit,
        // Sized by the content; V2 scroll views name it AutoFitContent.
        Auto,
        AutoFitContent = Auto
    }

    public enum ComponentLifeMode
    {
        Auto,
        Manual,
        // The names the V2 and V3 sound objects and builders use: Default and Single follow the
        // node (Auto), Game plays on regardless of it (Manual).
        Default = Auto,
        Single = Auto,
        Game = Manual
    }
}
