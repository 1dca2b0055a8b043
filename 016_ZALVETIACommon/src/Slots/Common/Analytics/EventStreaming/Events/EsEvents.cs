using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    /// <summary>
    /// The game's analytics events.
    /// </summary>
    public static class EsEvents
    {
        /// <summary>
        /// A video could not be played.
        /// </summary>
        public static ESEventBase VideoFail(string url, string description)
        {
            return new VideoFailEvent(url, description);
        }

        private sealed class VideoFailEvent : ESEventBase
        {
            public readonly string url;
            public readonly string description;

            public VideoFailEvent(string url, string description)
                : base("video_fail")
            {
                this.url = url;
                this.description = description;
            }
        }
    }
}
