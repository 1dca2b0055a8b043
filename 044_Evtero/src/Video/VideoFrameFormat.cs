/*
 * The pixel layouts a video frame can have: RGB, YUV, external RGB or bi-planar YUV 4:2:0.
 */
namespace Evtero.Video
{
    public enum VideoFrameFormat
    {
        Rgb,
        Yuv,
        ExternalRgb,
        Yuv420BiPlanar
    }
}
