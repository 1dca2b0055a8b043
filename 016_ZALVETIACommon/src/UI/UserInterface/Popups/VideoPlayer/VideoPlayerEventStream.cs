/*
 * Sends a video failure, with its URL and description, as an event to the analytics event stream.
 */
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;

namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    public class VideoPlayerEventStream : IVideoPlayerEventStream
    {
        private readonly IEventStream _eventStream;

        public VideoPlayerEventStream(IEventStream eventStream)
        {
            _eventStream = eventStream;
        }
            
        public void VideoFail(string url, string description)
        {
            _eventStream.Write(EsEvents.VideoFail(url, description));
        }
    }
}
