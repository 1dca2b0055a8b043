namespace Slots.Common.Analytics.SoundVolume
{
    /// <summary>
    /// The device's media volume, and its changes reported while the game runs.
    /// </summary>
    public interface IPlatformAudioVolumeTracker
    {
        /// <summary>
        /// The media stream's volume, or -1 when it can't be read.
        /// </summary>
        float GetCurrentVolumeLevel();
    }
}
