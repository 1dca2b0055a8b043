/*
 * Adds a reconnect delay to the base client settings and passes every other option unchanged to
 * the base constructor.
 */
using System;
using Nucleus;
using Nucleus.WebSockets;
using Nucleus.Delivery;
using Nucleus.Dto;

namespace Messaging {
    ///<summary>Client settings (also see WebSocketStompClientSettings and WebSocketClientSettings)</summary>
    public class MessagingClientSettings : NucleusClientSettings {
        ///<summary>How long client should wait before reconnect attempt is made</summary>
        public readonly TimeSpan ReconnectRetryDelay;

        /// <summary>
        /// Only reconnectRetryDelayMs is kept here. Delivery strategy, the no-internet reconnect
        /// rule and both heartbeat intervals go to the base.
        /// </summary>
        public MessagingClientSettings(ClientInfo clientInfo, int reconnectRetryDelayMs,
            DeliveryStrategyType deliveryStrategyType = DeliveryStrategyType.Multiple,
            bool reconnectRetryOnlyWhenNoInternet = false,
            int sendHeartbeatIntervalMs = 0,
            int receiveHeartbeatIntervalMs = 0)
            : base(clientInfo, deliveryStrategyType: deliveryStrategyType,
                reconnectRetryOnlyWhenNoInternet: reconnectRetryOnlyWhenNoInternet,
                sendHeartbeatIntervalMs: sendHeartbeatIntervalMs,
                receiveHeartbeatIntervalMs: receiveHeartbeatIntervalMs)
        {
            // For example, 1500 becomes 1.5 seconds; a negative input gives a negative TimeSpan.
            ReconnectRetryDelay = TimeSpan.FromMilliseconds(reconnectRetryDelayMs);
        }
    }
}
