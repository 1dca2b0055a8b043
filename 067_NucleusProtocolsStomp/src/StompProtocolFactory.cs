/*
 * Builds the STOMP protocol stack for one channel connection. Create validates the client's
 * heartbeat tolerance, maps the client delivery strategy to a STOMP acknowledge mode and collects
 * these, plus the request's host, destination and handshake timeout, into one settings object.
 * That object is shared by a StompToBinaryProtocol built on the channel with the shared message
 * history, and by the MessageToStompSubProtocol wrapped around it, which is returned.
 */
using System;
using Nucleus.Delivery;
using Nucleus.Logging;
using Stomp;

namespace Nucleus.Protocols.Stomp
{
	public class StompProtocolFactory : IProtocolFactory<Message<string>, ConnectionRequest>
	{
		private readonly NucleusClientSettings _clientSettings;
		private readonly StompMessageHistory _messageHistory;
		private readonly LogContext _logContext;

		public StompProtocolFactory(NucleusClientSettings clientSettings, StompMessageHistory messageHistory, LogContext logContext)
		{
			_clientSettings = clientSettings;
			_messageHistory = messageHistory;
			_logContext = logContext;
		}

		public IProtocol<Message<string>> Create(ChannelConnection<byte[], Job<byte[]>> channel, ConnectionRequest request)
		{
			float tolerance = _clientSettings.HeartbeatTolerance;
			// Tolerance must lie strictly between 0 and 1; e.g. 0 or 1.0 is logged and replaced by
			// the default of 0.75.
			if (tolerance <= 0f || tolerance >= 1)
			{
				Log.Warn(_logContext, $"Invalid heartbeat tolerance value {tolerance}. Value should be in (0, 1) range. Defaulting value to {StompProtocolSettings.DefaultHeartbeatTolerance}");
				tolerance = StompProtocolSettings.DefaultHeartbeatTolerance;
			}

			StompProtocolSettings settings = new StompProtocolSettings(
				request.Endpoint.Host,
				request.Endpoint.Destination,
				GetAcknowledgeMode(_clientSettings.DeliveryStrategyType),
				_clientSettings.SendHeartbeatInterval,
				_clientSettings.ReceiveHeartbeatInterval,
				_clientSettings.HeartbeatCheckInterval,
				tolerance,
				request.HandshakeFrameTimeout);

			StompToBinaryProtocol binaryProtocol = new StompToBinaryProtocol(channel, _logContext, settings, _messageHistory);
			return new MessageToStompSubProtocol(binaryProtocol, _logContext, settings);
		}

		private StompAcknowledgeMode GetAcknowledgeMode(DeliveryStrategyType clientAcknowledgeStrategyType)
		{
			// At most once maps to Auto (no client ACKs), at least once to ClientIndividual,
			// exactly once to ClientSingle; any other strategy throws.
			switch (clientAcknowledgeStrategyType)
			{
				case DeliveryStrategyType.M00_AtMostOnce:
					return StompAcknowledgeMode.Auto;

				case DeliveryStrategyType.M01_AtLeastOnce:
					return StompAcknowledgeMode.ClientIndividual;

				case DeliveryStrategyType.M02_ExactlyOnce:
					return StompAcknowledgeMode.ClientSingle;

				default:
					throw new ArgumentOutOfRangeException("clientAcknowledgeStrategyType", clientAcknowledgeStrategyType, "Delivery strategy type not supported");
			}
		}

		private static readonly Logger Log = LogManager.GetLogger("StompProtocolFactory");
	}
}
