/*
 * Immutable set of timeouts and switches for a WebSocket message client, with its defaults exposed
 * as constants, static fields and a ready-made DefaultSettings instance. Each timeout is nullable
 * and stored exactly as given; what null means is up to whatever reads the settings.
 */
using System;

namespace WebSockets
{
    public class WebSocketMessageClientSettings : IWebSocketMessageClientSettings
    {
        /// <summary>
        /// These are compile-time constants, so code compiled against them keeps the values it was
        /// built with.
        /// </summary>
        public const bool DefaultAnswerPings = true;
        public const bool DefaultGracefulClose = true;

        private readonly TimeSpan? _connectTimeout;
        private readonly TimeSpan? _sendTimeout;
        private readonly TimeSpan? _disconnectTimeout;
        private readonly TimeSpan? _pingInterval;
        private readonly TimeSpan? _pingSendTimeout;
        private readonly TimeSpan? _unansweredPingTimeout;
        private readonly bool _answerPings;
        private readonly bool _gracefulClose;

        /// <summary>
        /// The parameters come in a different order from the fields and properties: pingInterval
        /// and pingSendTimeout come before disconnectTimeout, and unansweredPingTimeout follows it.
        /// Positional callers must keep to this order, as DefaultSettings does.
        /// </summary>
        public WebSocketMessageClientSettings(TimeSpan? connectTimeout, TimeSpan? sendTimeout, TimeSpan? pingInterval,
            TimeSpan? pingSendTimeout, TimeSpan? disconnectTimeout, TimeSpan? unansweredPingTimeout, bool answerPings, bool gracefulClose)
        {
            _connectTimeout = connectTimeout;
            _sendTimeout = sendTimeout;
            _pingInterval = pingInterval;
            _pingSendTimeout = pingSendTimeout;
            _disconnectTimeout = disconnectTimeout;
            _unansweredPingTimeout = unansweredPingTimeout;
            _answerPings = answerPings;
            _gracefulClose = gracefulClose;
        }

        public TimeSpan? ConnectTimeout
        {
            get { return _connectTimeout; }
        }

        public TimeSpan? SendTimeout
        {
            get { return _sendTimeout; }
        }

        public TimeSpan? DisconnectTimeout
        {
            get { return _disconnectTimeout; }
        }

        public TimeSpan? PingInterval
        {
            get { return _pingInterval; }
        }

        public TimeSpan? PingSendTimeout
        {
            get { return _pingSendTimeout; }
        }

        public TimeSpan? UnansweredPingTimeout
        {
            get { return _unansweredPingTimeout; }
        }

        public bool AnswerPings
        {
            get { return _answerPings; }
        }

        public bool GracefulClose
        {
            get { return _gracefulClose; }
        }

        /// <summary>
        /// Defaults: 30 s to connect, 15 s per send, 15 s to disconnect, a ping every minute, 5 s
        /// to send a ping, and 15 s for the unanswered-ping timeout.
        /// </summary>
        public static readonly TimeSpan DefaultConnectTimeout = TimeSpan.FromSeconds(30);
        public static readonly TimeSpan DefaultSendTimeout = TimeSpan.FromSeconds(15);
        public static readonly TimeSpan DefaultDisconnectTimeout = TimeSpan.FromSeconds(15);
        public static readonly TimeSpan DefaultPingInterval = TimeSpan.FromMinutes(1);
        public static readonly TimeSpan DefaultPingSendTimeout = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan DefaultUnansweredPingTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Static field initializers run in textual order, so this field must stay below the
        /// TimeSpan defaults; placed above them, it would capture zero-length TimeSpans.
        /// </summary>
        public static readonly WebSocketMessageClientSettings DefaultSettings = new WebSocketMessageClientSettings(
            DefaultConnectTimeout, DefaultSendTimeout, DefaultPingInterval, DefaultPingSendTimeout, DefaultDisconnectTimeout,
            DefaultUnansweredPingTimeout, DefaultAnswerPings, DefaultGracefulClose);
    }
}
