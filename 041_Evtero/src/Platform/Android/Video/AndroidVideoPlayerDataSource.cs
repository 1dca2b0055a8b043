using Com.Google.Android.Exoplayer2.Source;
using Evtero.Video;

namespace Evtero.Platform.Android.Video
{
    /// <summary>
    /// Represents a data source from an Android system.
    /// Contains an ExoPlayer source to utilize.
    /// </summary>
    public class AndroidVideoPlayerDataSource : VideoPlayerDataSource
    {
        /// <summary>
        /// Contains the ExoPlayer source.
        /// </summary>
        public IMediaSource MediaSource;

        /// <summary>
        /// Creates the data source with the description of the video and an underlying ExoPlayer source.
        /// </summary>
        /// <param name="mediaSource">The ExoPlayer source this object has.</param>
        /// <param name="description">The user-intended description of the video.</param>
        public AndroidVideoPlayerDataSource(
            IMediaSource mediaSource,
            in VideoDataSourceDescription description) : base(in description)
        {
            // Null is accepted here; HasPayload then reports false and Dispose skips the source.
            MediaSource = mediaSource;
        }

        /// <inheritdoc/>
        public override bool HasPayload => MediaSource != null;

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Disposes only on an explicit Dispose, not from a finalizer, because MediaSource is a
            // managed wrapper that may already be collected then.
            if (disposing && HasPayload)
            {
                MediaSource.Dispose();
            }
        }
    }
}
