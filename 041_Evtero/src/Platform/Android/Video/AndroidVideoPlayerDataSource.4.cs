/*
 * Supplies video data to the Android player by wrapping a caller-supplied factory that turns a
 * transfer listener and a video data source description into a media source context.
 * TryCreateMediaSource runs that factory with the base class's SourceDescription. It reports
 * success only when the context carries a media source. HasPayload depends solely on whether a
 * factory was given.
 */
using System;
using Evtero.Platform.Android.Internal.Video;
using Evtero.Utils;
using Evtero.Video;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Upstream;

namespace Evtero.Platform.Android.Video;

public partial class AndroidVideoPlayerDataSource : VideoPlayerDataSource 
{
    // ******************************** Public *********************************

    public AndroidVideoPlayerDataSource (
            Func<ITransferListener, VideoDataSourceDescription, VideoPlayerMediaSourceContext> mediaSourceFactory,
            in VideoDataSourceDescription description)
            : base (in description)
    {
        // A null factory is stored as given, and HasPayload then reports false.
        _mediaSourceFactory   = mediaSourceFactory;
    }

    /// <summary>
    /// Each call invokes the factory again rather than reusing an earlier result.
    /// </summary>
    public bool TryCreateMediaSource (
            ITransferListener transferListener,
            out IMediaSource mediaSource,
            out IVideoFormatProvider formatProvider)
    {
        var mediaSourceContext = _mediaSourceFactory.Invoke (transferListener, SourceDescription);

        // Only MediaSource decides success, and FormatProvider is passed through unchecked, so it
        // may be null on success.
        if (mediaSourceContext.MediaSource != null) {
            mediaSource    = mediaSourceContext.MediaSource;
            formatProvider = mediaSourceContext.FormatProvider;
            return true;
        }

        mediaSource    = null;
        formatProvider = null;
        return false;
    }

    // ******************************** Properties *********************************

    public override bool HasPayload => _mediaSourceFactory != null;

    // ******************************** Protected *********************************

    protected override void Dispose (bool disposing)
    {
    }
}
