namespace Evtero.Platform.Android.Video.ExoPlayer
{
    /// <summary>
    /// The state of the ExoPlayer.
    /// </summary>
    public enum ExoPlayerState
    {
        /// <summary>
        /// The player is idle.
        /// </summary>
        Idle = 0,
        /// <summary>
        /// The player is preparing.
        /// </summary>
        Preparing = 1,
        /// <summary>
        /// The player is buffering.
        /// </summary>
        Buffering = 2,
        /// <summary>
        /// The player is ready.
        /// </summary>
        Ready = 3,
        /// <summary>
        /// The player has ended.
        /// </summary>
        Ended = 4
    }
}
