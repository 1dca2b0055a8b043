/*
 * Holds the settings one STOMP connection is built from, all read-only once constructed. The
 * constructor derives ServerAckEnabled from the acknowledge mode, while the stop handshake timeout
 * is fixed rather than passed in.
 */
using System;
using Nucleus.Delivery;
using Stomp;

namespace Nucleus.Protocols.Stomp
{
	public class StompProtocolSettings
	{
		/// <summary>
		/// Fallback the factory uses when the configured heartbeat tolerance is outside (0, 1).
		/// </summary>
		public static readonly float DefaultHeartbeatTolerance = 0.75f;

		public readonly string Host;
		public readonly string Destination;
		public readonly bool ServerAckEnabled;
		public readonly StompAcknowledgeMode ClientAckMode;

		public readonly TimeSpan SendHeartbeatInterval;
		public readonly TimeSpan ReceiveHeartbeatInterval;
		public readonly TimeSpan HeartbeatCheckInterval;
		public readonly float HeartbeatTolerance;
		public readonly TimeSpan HandshakeFrameTimeout;
		/// <summary>
		/// Fixed at five seconds for every instance; the sub-protocol passes it to its base
		/// constructor.
		/// </summary>
		public readonly TimeSpan StopHandshakeTimeout = TimeSpan.FromSeconds(5);

		public StompProtocolSettings(
			string host,
			string destination,
			StompAcknowledgeMode clientAckMode,
			TimeSpan sendHeartbeatInterval,
			TimeSpan receiveHeartbeatInterval,
			TimeSpan heartbeatCheckInterval,
			float heartbeatTolerance,
			TimeSpan handshakeFrameTimeout)
		{
			Host = host;
			Destination = destination;
			// Server receipts are requested for ClientIndividual and ClientSingle, never for Auto.
			ServerAckEnabled = clientAckMode != StompAcknowledgeMode.Auto;
			ClientAckMode = clientAckMode;

			SendHeartbeatInterval = sendHeartbeatInterval;
			ReceiveHeartbeatInterval = receiveHeartbeatInterval;
			HeartbeatCheckInterval = heartbeatCheckInterval;
			HeartbeatTolerance = heartbeatTolerance;
			HandshakeFrameTimeout = handshakeFrameTimeout;
		}
	}
}
