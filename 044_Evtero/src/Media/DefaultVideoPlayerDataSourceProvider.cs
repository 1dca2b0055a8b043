/*
 * Returns no data source for any description, so callers must handle null.
 */
using Evtero.Video;

namespace Evtero.Media {
    public class DefaultVideoPlayerDataSourceProvider : IVideoPlayerDataSourceProvider {
        public virtual VideoPlayerDataSource GetDataSource(in VideoDataSourceDescription description)
        => null;
    }
}
