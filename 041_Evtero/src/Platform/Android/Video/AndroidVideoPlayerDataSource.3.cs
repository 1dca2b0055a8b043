/*
 * Android video data source that defers building the ExoPlayer media source to a factory delegate.
 * The delegate is called with the transfer listener and this source's description. Its result is
 * unpacked into out parameters, and success depends only on whether a media source came back.
 */
using System;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Source;
using Evtero.Video;

namespace Evtero.Platform.Android.Video {
    public partial class AndroidVideoPlayerDataSource : VideoPlayerDataSource {
        /// <summary>
        /// The factory is stored but not called here; it is called again on each
        /// TryCreateMediaSource.
        /// </summary>
        public AndroidVideoPlayerDataSource(
            Func<ITransferListener, VideoDataSourceDescription, VideoPlayerMediaSourceContext> mediaSourceFactory,
            in VideoDataSourceDescription description
        ) : base(in description) =>
            _mediaSourceFactory = mediaSourceFactory;

        public bool TryCreateMediaSource(
            ITransferListener transferListener,
            out IMediaSource mediaSource,
            out IVideoFormatProvider formatProvider
        ) {
            var context = _mediaSourceFactory(transferListener, SourceDescription);

            // The format provider is passed through as returned, even when it is null.
            if (context.MediaSource != null) {
                mediaSource = context.MediaSource;
                formatProvider = context.FormatProvider;

                return true;
            }

            mediaSource = null;
            formatProvider = null;

            return false;
        }

        /// <summary>
        /// Presence of the factory is what counts as having a payload.
        /// </summary>
        public override bool HasPayload => _mediaSourceFactory != null;

        protected override void Dispose(bool disposing) {
        }
    }
}
