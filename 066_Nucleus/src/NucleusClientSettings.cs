/*
 * Holds the client's connection, transport, reconnect and heartbeat options as readonly fields
 * that are set only by the constructor, whose optional parameters supply every default except the
 * client info. The constructor fills in null reference arguments: compression becomes a disabled
 * CompressionSettings and the no-internet delays fall back to three one-second entries. Most
 * millisecond integers are converted to TimeSpan values so that consumers read durations directly.
 * The one exception is the connect retry delay, which is kept as a raw integer. Values are stored
 * as given, with no range checks, so zero or negative numbers pass through unchanged.
 */
using System;
using System.Linq;
using Nucleus.Delivery;
using Nucleus.Dto;
using Nucleus.Transports;

namespace Nucleus
{
    public class NucleusClientSettings
    {
        /// <summary>
        /// Used only when noInternetCheckDelaysMs is null, and it becomes three one-second TimeSpan
        /// entries in NoInternetCheckDelays.
        /// </summary>
        private static readonly int[] DefaultNoInternetCheckDelaysMs = {1000, 1000, 1000};
        public readonly CompressionSettings CompressionSettings;
        public readonly TransportType PreferredTransportType;
        public readonly int TransportConnectRetryCount;
        /// <summary>
        /// Unlike the other durations, this is kept as a raw millisecond integer rather than a
        /// TimeSpan.
        /// </summary>
        public readonly int ConnectRetryDelayMilliseconds;
        public readonly TransportType FallbackTransportType;
        public readonly TransferMode PreferredTransferMode;
        /// <summary>
        /// Has one entry per element of the supplied or default millisecond array, in the same
        /// order.
        /// </summary>
        public readonly TimeSpan[] NoInternetCheckDelays;
        public readonly bool ReconnectRetryOnlyWhenNoInternet;
        public readonly DeliveryStrategyType DeliveryStrategyType;
        public readonly bool TransparentPauseResumeHandling;
        public readonly TimeSpan TransparentPauseResumeHandlingTimeout;
        /// <summary>
        /// Built from sendHeartbeatIntervalMs, so the default of 0 yields TimeSpan.Zero.
        /// </summary>
        public readonly TimeSpan SendHeartbeatInterval;
        public readonly TimeSpan ReceiveHeartbeatInterval;
        public readonly TimeSpan HeartbeatCheckInterval;
        /// <summary>
        /// Stored exactly as passed, with a default of 0.75f.
        /// </summary>
        public readonly float HeartbeatTolerance;
        public readonly int HeartbeatLossToleranceCount;
        /// <summary>
        /// This is the only parameter without a default, and it is stored as given without a null
        /// check.
        /// </summary>
        public readonly ClientInfo ClientInfo;

        /// <param name="clientInfo">Аутентификация клиента</param>
        /// <param name="preferredTransportType">Предпочитаемый провайдер сети по умолчанию</param>
        /// <param name="fallbackTransportType">Если недоступен предпочитаемый сетевой провайдер будет использован данный провайдер</param>
        /// <param name="deliveryStrategyType">Один/много соединений для отправки/получения</param>
        /// <param name="preferredTransferMode">Предпочитаемый режим передачи данных по сети по умолчанию</param>
        /// <param name="compressionSettings">Предпочитаемый режим сжатия</param>
        /// <param name="transportConnectRetryCount">Количество попыток установления соединения</param>
        /// <param name="noInternetCheckDelaysMs">Задержки в миллисекундах перед следующей попыткой переподключения, если отсутствует подключение к Интернету</param>
        /// <param name="reconnectRetryOnlyWhenNoInternet">Подключаться если нет соединения с Интернетом</param>
        /// <param name="sendHeartbeatIntervalMs">Интервал времени для посылки и контроля heartbeat, 0 - режим бездействия</param>
        /// <param name="receiveHeartbeatIntervalMs">Интервал времени для приема и контроля heartbeat, 0 - режим бездействия</param>
        /// <param name="heartbeatCheckMs">Как часто проверять состояние соединения.</param>
        public NucleusClientSettings
        (
            ClientInfo clientInfo,
            TransportType preferredTransportType = TransportType.WebSocket,
            TransportType fallbackTransportType = TransportType.HttpLongPolling,
            int transportConnectRetryCount = 3,
            int connectRetryDelayMilliseconds = 500,
            TransferMode preferredTransferMode = TransferMode.Binary,
            CompressionSettings compressionSettings = null,
            int[] noInternetCheckDelaysMs = null,
            bool reconnectRetryOnlyWhenNoInternet = false,
            DeliveryStrategyType deliveryStrategyType = DeliveryStrategyType.Multiple,
            bool transparentPauseResumeHandling = false,
            int transparentPauseResumeTimeout = 30000,
            int sendHeartbeatIntervalMs = 0,
            int receiveHeartbeatIntervalMs = 0,
            int heartbeatCheckMs = 100,
            float heartbeatTolerance = 0.75f,
            int heartbeatLossToleranceCount = 0
        )
        {
            // Guarantees that CompressionSettings is never null after construction: a null
            // argument becomes new CompressionSettings(false, null).
            CompressionSettings = compressionSettings ?? new CompressionSettings(false, null);
            PreferredTransportType = preferredTransportType;
            FallbackTransportType = fallbackTransportType;
            TransportConnectRetryCount = transportConnectRetryCount;
            PreferredTransferMode = preferredTransferMode;
            ConnectRetryDelayMilliseconds = connectRetryDelayMilliseconds;
            // Select and ToArray build a new array, so later edits to the caller's array don't
            // affect this one. For example, {500, 2000} gives 0.5 s and 2 s entries, while an
            // empty array gives an empty result rather than the defaults.
            NoInternetCheckDelays = (noInternetCheckDelaysMs ?? DefaultNoInternetCheckDelaysMs).Select(x => TimeSpan.FromMilliseconds(x)).ToArray();
            ReconnectRetryOnlyWhenNoInternet = reconnectRetryOnlyWhenNoInternet;
            DeliveryStrategyType = deliveryStrategyType;
            TransparentPauseResumeHandling = transparentPauseResumeHandling;
            // The default of 30000 gives a 30-second timeout, which is stored even when
            // transparentPauseResumeHandling is false.
            TransparentPauseResumeHandlingTimeout = TimeSpan.FromMilliseconds(transparentPauseResumeTimeout);
            SendHeartbeatInterval = TimeSpan.FromMilliseconds(sendHeartbeatIntervalMs);
            ReceiveHeartbeatInterval = TimeSpan.FromMilliseconds(receiveHeartbeatIntervalMs);
            HeartbeatCheckInterval = TimeSpan.FromMilliseconds(heartbeatCheckMs);
            HeartbeatTolerance = heartbeatTolerance;
            HeartbeatLossToleranceCount = heartbeatLossToleranceCount;
            ClientInfo = clientInfo;
        }
    }
}
