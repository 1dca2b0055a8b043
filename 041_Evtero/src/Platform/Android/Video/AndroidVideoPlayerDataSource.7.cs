/*
 * An Android video data source that hands the building of an ExoPlayer media source to a factory
 * supplied at construction. The factory is called with a transfer listener and this source's
 * description.
 */
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Upstream;
using Evtero.Video;
using System;

namespace Evtero.Platform.Android.Video
{
    public partial class AndroidVideoPlayerDataSource : VideoPlayerDataSource
    {
        #region VideoPlayerDataSource

        public AndroidVideoPlayerDataSource(Func<ITransferListener, VideoDataSourceDescription, VideoPlayerMediaSourceContext> mediaSourceFactory,
                                            in VideoDataSourceDescription description)
            :base(in description)
        {
            _mediaSourceFactory = mediaSourceFactory;
        }

        public bool TryCreateMediaSource(ITransferListener transferListener, out IMediaSource mediaSource, out IVideoFormatProvider formatProvider)
        {
            // The factory runs on every call, so each success returns a fresh context.
            VideoPlayerMediaSourceContext context = _mediaSourceFactory(transferListener, SourceDescription);

            // Success depends only on MediaSource, so formatProvider may still be null when this
            // returns true.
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

        #endregion

        #region DataSource

        public override Boolean HasPayload
        {
            // This is true only when a factory was supplied.
            get { return _mediaSourceFactory != null; }
        }

        protected override void Dispose(Boolean disposing) { }

        #endregion
    }
}
