/*
 * Wraps an ExoPlayer media source as a video data source's payload, reporting a payload only when
 * one was given and disposing it on explicit disposal.
 */
using Com.Google.Android.Exoplayer2.Source;
using Evtero.Video;

namespace Evtero.Platform.Android.Video
{
    /// <summary>
    /// Android native data source wrapping an ExoPlayer media source
    /// </summary>
    public partial class AndroidVideoPlayerDataSource : VideoPlayerDataSource
    {
        public AndroidVideoPlayerDataSource(IMediaSource mediaSource, in VideoDataSourceDescription description) : base(in description)
        {
            MediaSource = mediaSource;
        }

        /// <summary>
        /// A null media source counts as no payload.
        /// </summary>
        public override bool HasPayload => MediaSource != null;

        protected override void Dispose(bool disposing)
        {
            // The media source is released only on explicit disposal, never from a finalizer.
            if (disposing && HasPayload)
            {
                MediaSource.Dispose();
            }
        }
    }
}
