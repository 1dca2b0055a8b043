namespace Messaging {
    /// <summary>Messaging client internal state</summary>
    public enum MessagingClientState {
        /// <summary>Just created</summary>
        Created = 0,

        /// <summary>Connecting</summary>
        Connecting = 1,

        /// <summary>Connected</summary>
        Connected = 2,

        /// <summary>Internal stomp connection lost (or connect try failed) - no reconnect yet delayed</summary>
        ConnectionInterrupted = 3,

        /// <summary>Trying to reconnect</summary>
        Reconnecting = 4,

        /// <summary>Successfully reconnected to "dynamic" endpoint, after previous connection was failed</summary>
        /// <remarks>
        /// To send reconnected event messaging client should have two unwanted events, that reconnect is that simple
        /// The first (and main) is <see cref="MessagingClient.DynamicEndpointUrlGetter" />  returns different URL ("dynamic" endpoint) on every access
        /// It means that every reconnect means "successful" connect
        /// The second is <see cref="MatchingApiUrl" />, which reconnect success was already processed in matching api layer
        /// </remarks>
        Reconnected = 5,

        /// <summary>
        /// Disconnecting (from server or after error has happened)<br />
        /// Is set on client dispose or when <see cref="MessagingClient.ConnectionState"/> is set to <see cref="NucleusConnectionState.Disconnected"/>
        /// </summary>
        Disconnecting = 6,

        /// <summary>Disconnected</summary>
        Disconnected = 7,

        /// <summary>Paused</summary>
        Paused = 8
    }
}
