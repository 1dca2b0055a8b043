/*
 * Immutable pair returned by the media source factory. A null MediaSource makes
 * TryCreateMediaSource report failure, and FormatProvider is then ignored.
 */
using Com.Google.Android.Exoplayer2.Source;

namespace Evtero.Platform.Android.Video {
    public readonly struct VideoPlayerMediaSourceContext {
        public readonly IMediaSource MediaSource;
        public readonly IVideoFormatProvider FormatProvider;

        public VideoPlayerMediaSourceContext(
            IMediaSource mediaSource,
            IVideoFormatProvider formatProvider
        ) {
            MediaSource = mediaSource;
            FormatProvider = formatProvider;
        }
    }
}
