/*
 * Adapts a factory delegate into a video player data source: given a transfer listener and this
 * source's description, the factory yields an ExoPlayer media source and a format provider.
 * TryCreateMediaSource runs the factory on every call, and HasPayload reports whether a factory
 * was supplied.
 */
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Upstream;
using Evtero.Video;
using System;

namespace Evtero.Platform.Android.Video
{
    public partial class AndroidVideoPlayerDataSource : VideoPlayerDataSource
    {
        public AndroidVideoPlayerDataSource(Func<ITransferListener, VideoDataSourceDescription, VideoPlayerMediaSourceContext> mediaSourceFactory, in VideoDataSourceDescription description)
            : base(in description)
        {
            _mediaSourceFactory = mediaSourceFactory;
        }

        public bool TryCreateMediaSource(ITransferListener transferListener, out IMediaSource mediaSource, out IVideoFormatProvider formatProvider)
        {
            var context = _mediaSourceFactory(transferListener, SourceDescription);

            // Success depends only on the media source; the format provider is passed through as
            // returned, even if null.
            if (context.MediaSource != null)
            {
                mediaSource = context.MediaSource;
                formatProvider = context.FormatProvider;
                return true;
            }

            // On failure both outputs are set to null and no partial result is returned.
            mediaSource = null;
            formatProvider = null;
            return false;
        }

        /// <summary>
        /// True only when a factory was supplied, since TryCreateMediaSource invokes it without a
        /// null check.
        /// </summary>
        public override bool HasPayload => _mediaSourceFactory != null;

        protected override void Dispose(bool disposing)
        {

        }
    }
}
