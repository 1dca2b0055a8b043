using Evtero.Video;
using Com.Google.Android.Exoplayer2.Source;

namespace Evtero.Platform.Android.Video
{
    /// <summary>
    /// Android ExoPlayer video player data source.
    /// </summary>
    public class AndroidVideoPlayerDataSource : VideoPlayerDataSource
    {
        /// <summary>
        /// MediaSource implementation for this specific data source (e.g. DashMediaSource).
        /// </summary>
        public IMediaSource MediaSource { get; }
        
        /// <inheritdoc />
        public AndroidVideoPlayerDataSource(IMediaSource mediaSource, in VideoDataSourceDescription description)
            : base(in description)
        {
            // Null is accepted; HasPayload then reports false.
            MediaSource = mediaSource;
        }

        /// <inheritdoc/>
        public override bool HasPayload => MediaSource is not null;
        
        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Releases the media source only on an explicit Dispose, not from a finalizer, and
            // skips it when none was given.
            if (disposing && HasPayload)
                MediaSource.Dispose();
        }
    }
}
