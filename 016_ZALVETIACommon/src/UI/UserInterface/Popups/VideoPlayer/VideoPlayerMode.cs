namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    /// <summary>
    /// How the video player plays: once, in a loop, on the user's action.
    /// </summary>
    public enum VideoPlayerMode
    {
        Default,
        Autoloop,
        UserAction,
        HideReplayBtn
    }
}
