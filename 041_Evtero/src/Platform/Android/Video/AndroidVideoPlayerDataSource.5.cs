/*
 * Holds a factory delegate that builds an ExoPlayer media source for the stored description,
 * calling it afresh on each TryCreateMediaSource with the caller's transfer listener.
 */
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Upstream;
using Evtero.Video;
using System;

namespace Evtero.Platform.Android.Video
{
    public partial class AndroidVideoPlayerDataSource: VideoPlayerDataSource
    {
        public AndroidVideoPlayerDataSource(Func<ITransferListener,VideoDataSourceDescription, VideoPlayerMediaSourceContext> mediaSourceFactory, in VideoDataSourceDescription description): base(in description)
        {
            _mediaSourceFactory = mediaSourceFactory;
        }

        public bool TryCreateMediaSource(ITransferListener transferListener, out IMediaSource mediaSource, out IVideoFormatProvider formatProvider)
        {
           var context = _mediaSourceFactory(transferListener, SourceDescription);

            // Success depends only on the media source; the format provider is passed out as
            // returned, even if null.
            if (context.MediaSource != null)
            {
                mediaSource = context.MediaSource;
                formatProvider = context.FormatProvider;
                return true;
            }

            mediaSource = null;
            formatProvider = null;
            return false;
        }

        /// <summary>
        /// A payload is reported whenever a factory was supplied, without checking that it yields a
        /// media source.
        /// </summary>
        public override bool HasPayload => _mediaSourceFactory != null;

        protected override void Dispose(bool disposing)
        {

        }
    }
}
