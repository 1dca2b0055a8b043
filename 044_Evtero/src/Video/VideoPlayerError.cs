/*
 * The failure categories passed with MediaFailed; Unknown is the default value 0.
 */
namespace Evtero.Video
{
    public enum VideoPlayerError
    {
        Unknown,
        SourceError,
        NetworkError,
        RendererError
    }
}
