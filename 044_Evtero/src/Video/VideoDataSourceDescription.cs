using Evtero.Utils;

namespace Evtero.Video {
    /// <summary>
    /// Determines parameters for establishing video connection.
    /// </summary>
    public struct VideoDataSourceDescription {
        /// <summary>
        /// URL.
        /// </summary>
        public readonly string Url;

        /// <summary>
        /// Underlying protocol for receiving video.
        /// </summary>
        public readonly VideoSourceProtocol Protocol;

        /// <summary>
        /// A initial video bitrate to start streaming with. 
        /// </summary>
        public static uint DefaultInitialBitrate;

        /// <summary>
        /// DefaultInitialBitrate is static and is not set by this constructor.
        /// </summary>
        public VideoDataSourceDescription(string url, VideoSourceProtocol protocol) {
            Url = url;
            Protocol = protocol;
        }
    }
}
