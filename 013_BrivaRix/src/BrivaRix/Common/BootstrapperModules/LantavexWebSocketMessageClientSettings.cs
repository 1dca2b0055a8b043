using System;
using Slots.Common.Config;
using WebSockets;

namespace BrivaRix.Common.BootstrapperModules
{
    /// <summary>
    /// WebSocket message client settings.
    /// </summary>
    public sealed class LantavexWebSocketMessageClientSettings : IWebSocketMessageClientSettings
    {
        /// <summary>
        /// The time span format.
        /// </summary>
        private const string TimeSpanFormat = @"mm\:ss\.fff";

        public LantavexWebSocketMessageClientSettings(DynamicConfig dynamicConfig)
        {
            ConnectTimeout = dynamicConfig.TryGetTimeSpan("websockets:connect_timeout", TimeSpanFormat);
            SendTimeout = dynamicConfig.TryGetTimeSpan("websockets:send_timeout", TimeSpanFormat);
            DisconnectTimeout = dynamicConfig.TryGetTimeSpan("websockets:disconnect_timeout", TimeSpanFormat);

            PingInterval = dynamicConfig.TryGetTimeSpan("websockets:ping_interval", TimeSpanFormat);
            PingSendTimeout = dynamicConfig.TryGetTimeSpan("websockets:ping_timeout", TimeSpanFormat);
            UnansweredPingTimeout = dynamicConfig.TryGetTimeSpan("websockets:unanswered_ping_timeout", TimeSpanFormat);

            AnswerPings = dynamicConfig.GetValue<bool>("websockets:answer_pings");
            GracefulClose = dynamicConfig.GetValue<bool>("websockets:graceful_close");
        }

        /// <summary>
        /// Gets the connect timeout.
        /// </summary>
        public TimeSpan? ConnectTimeout { get; }

        /// <summary>
        /// Gets the send timeout.
        /// </summary>
        public TimeSpan? SendTimeout { get; }

        /// <summary>
        /// Gets the disconnect timeout.
        /// </summary>
        public TimeSpan? DisconnectTimeout { get; }

        /// <summary>
        /// Gets the ping interval.
        /// </summary>
        public TimeSpan? PingInterval { get; }

        /// <summary>
        /// Gets the ping send timeout.
        /// </summary>
        public TimeSpan? PingSendTimeout { get; }

        /// <summary>
        /// Gets the unanswered ping timeout.
        /// </summary>
        public TimeSpan? UnansweredPingTimeout { get; }

        /// <summary>
        /// Gets a value indicating whether the client answer pings.
        /// </summary>
        public bool AnswerPings { get; }

        public bool GracefulClose { get; }
    }
}
