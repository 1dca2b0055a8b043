/*
 * Immutable settings record carrying the default init delay, in seconds, read from the dynamic
 * config.
 */
namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    public class VideoPlayerSettingsDto
    {
        public int HlsVideoDefaultInitDelaySeconds { get; }
    
        public VideoPlayerSettingsDto(int hlsVideoDefaultInitDelaySeconds)
        {
            HlsVideoDefaultInitDelaySeconds = hlsVideoDefaultInitDelaySeconds;
        }
    }
}
