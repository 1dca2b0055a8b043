/*
 * Wraps an ExoPlayer media source as the payload of a video data source. The constructor passes
 * the description to the base class and stores the source. HasPayload reports whether a source is
 * present, and disposal releases it.
 */
using Com.Google.Android.Exoplayer2.Source;
using Evtero.Video;
using System.Diagnostics.CodeAnalysis;

namespace Evtero.Platform.Android.Video;


public partial class AndroidVideoPlayerDataSource : VideoPlayerDataSource
{
    public AndroidVideoPlayerDataSource(IMediaSource mediaSource, in VideoDataSourceDescription description)
        : base(in description)
    {
        MediaSource = mediaSource;
    }

    [MemberNotNullWhen(true, nameof(MediaSource))]
    public override bool HasPayload => MediaSource is not null;

    protected override void Dispose(bool disposing)
    {
        // The source is released only on an explicit dispose, not when disposing is false, and
        // nothing is released when MediaSource is null.
        if (disposing && HasPayload)
            MediaSource.Dispose();
    }
}
