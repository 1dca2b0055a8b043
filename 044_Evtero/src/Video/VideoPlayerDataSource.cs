/*
 * Base for player inputs: it keeps the description given at construction, and subclasses report
 * through HasPayload whether they carry data.
 */
namespace Evtero.Video {
    public abstract class VideoPlayerDataSource : Disposable {
        public readonly VideoDataSourceDescription SourceDescription;

        protected VideoPlayerDataSource(in VideoDataSourceDescription description) {
            SourceDescription = description;
        }
        
        public abstract bool HasPayload {
            get;
        }
    }    
}
