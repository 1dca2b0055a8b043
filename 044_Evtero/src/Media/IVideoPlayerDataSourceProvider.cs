/*
 * Returns a data source for a description passed by in, which makes it read-only.
 */
using Evtero.Video;

namespace Evtero.Media
{
    public interface IVideoPlayerDataSourceProvider
    {
        VideoPlayerDataSource GetDataSource(in VideoDataSourceDescription description);
    }
}
