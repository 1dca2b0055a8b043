using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    /// <summary>
    /// The video player's settings, as the server configures them.
    /// </summary>
    public interface IVideoPlayerAssetsProvider
    {
        Task<VideoPlayerSettingsDto> GetVideoSettingsAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// The video player's analytics events.
    /// </summary>
    public interface IVideoPlayerEventStream
    {
        void VideoFail(string url, string description);
    }
}
