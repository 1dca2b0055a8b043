using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    /// <summary>
    /// A video shown in the scene: its node, playing controls, and news of its end, its failures
    /// and its time left (milliseconds).
    /// </summary>
    public interface IVideoView
    {
        AbstractNode Node { get; }

        /// <summary>
        /// The video's length in seconds.
        /// </summary>
        float VideoDuration { get; }

        /// <summary>
        /// How long (seconds) the video plays, and plays again when replayed.
        /// </summary>
        int PlayLengthSeconds { get; }

        int ReplayLengthSeconds { get; }

        bool IsVideoPlaying { get; }

        /// <summary>
        /// The video is loaded and ready to play.
        /// </summary>
        bool Initialized { get; }

        event Action<string> OnVideoFailed;

        event Action OnVideoEnded;

        event Action OnVideoCorrupted;

        event Action<long> OnTimerUpdated;

        void PlayVideo();

        void PauseVideo();

        void StopVideo();

        Task ReplayVideoAsync();

        void EnableVideoSound(bool enabled);

        /// <summary>
        /// Fits the video's frame to the node's bounds again (after they changed).
        /// </summary>
        void SetFrameBounds();
    }

    /// <summary>
    /// Makes the view of a video: loads it from its address (through the web loader), waits the
    /// delay given (milliseconds) and applies the sound options.
    /// </summary>
    public interface IVideoViewFactory
    {
        Task<IVideoView> CreateAsync(Game game, VideoUrl url, int initDelay, VideoSoundOptions soundOptions, IWebLoader webLoader,
            CancellationToken cancellationToken);
    }

    /// <summary>
    /// Loads what the videos need from the web.
    /// </summary>
    public interface IWebLoader
    {
    }

    /// <summary>
    /// The address of a video to show.
    /// </summary>
    public class VideoUrl
    {
        public VideoUrl(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }
}
