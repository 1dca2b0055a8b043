namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    /// <summary>
    /// Whether a video plays with its sound.
    /// </summary>
    public enum VideoSoundState
    {
        Enabled,
        Muted
    }
}
