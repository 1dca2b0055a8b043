/*
 * Where a video comes from: an HLS or DASH stream, a URI or an asset file.
 */
namespace Evtero.Video
{
    public enum VideoSourceProtocol
    {
        Hls,
        Dash,
        Uri,
        AssetFile
    }
}
